/*
 * Runs the installer end to end, either as a child process through run.sh with switches or as
 * Form_Branch inside the test process. Each test builds a fresh temp root holding a windows folder
 * and an appdata folder, then seeds inf files and registry keys. It runs the installer once or
 * more and checks the files, keys, log and console output. Dispose deletes the root afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace SynoFen.Tests
{
    /// <summary>
    /// Each test runs on its own copy of the stand-in Windows folder (stubs/windows), which holds
    /// its registry, and with its own %APPDATA%.
    /// </summary>
    public class InstallerTests : IDisposable
    {
        /// <summary>
        /// Four folders above the test binaries' folder, then stubs; run.sh and the windows
        /// template are read from here.
        /// </summary>
        static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        /// <summary>
        /// The install test expects Plugged's entry to survive and Unplugged's to go; the uninstall
        /// test expects Plugged's to go too.
        /// </summary>
        const string Plugged = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_0009\5&2C1F3A7&0&2";
        const string Unplugged = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_A002\7&11&0&1";
        const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// xUnit creates a new instance for each test, so the GUID gives every test its own root.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "installer-tests-" + Guid.NewGuid().ToString("N"));
        readonly string win;
        readonly string appData;

        public InstallerTests()
        {
            win = Path.Combine(root, "windows");
            appData = Path.Combine(root, "appdata");
            // Inf builds the same path, so the packages the tests seed and check all meet in this
            // folder.
            Directory.CreateDirectory(Path.Combine(win, @"\inf"));
            Directory.CreateDirectory(appData);
            // Copies only top-level files; tests change the copies, never the template.
            foreach (string file in Directory.GetFiles(Path.Combine(Stubs, "windows")))
            {
                File.Copy(file, Path.Combine(win, Path.GetFileName(file)));
            }
        }

        public void Dispose()
        {
            // RunWindow moves the current folder into win, so it is moved back to Stubs before the
            // root is deleted.
            Environment.CurrentDirectory = Stubs;
            Directory.Delete(root, true);
        }

        // Mono keeps each registry key as a folder, its values in values.xml.
        string Key(string name)
        {
            // For example, Uninstall + "D" maps to
            // registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/d under
            // win, which is why the uninstall test expects "d".
            return Path.Combine(win, "registry", "LocalMachine", name.ToLowerInvariant().Replace('\\', '/'));
        }

        void Seed(string key, string publisher = null)
        {
            Directory.CreateDirectory(Key(key));
            if (publisher != null)
            {
                // Writes a single Publisher string value, overwriting any values.xml the key
                // already had.
                File.WriteAllText(Path.Combine(Key(key), "values.xml"), "<values><value name=\"Publisher\" type=\"string\">" + publisher + "</value></values>");
            }
        }

        string Inf(string name)
        {
            return Path.Combine(win, @"\inf", name);
        }

        string Log()
        {
            return File.ReadAllText(appData + @"\OptoInstaller\USBDriverInstallLog.txt", Encoding.GetEncoding("Shift_JIS"));
        }

        // Runs the installer as the start command does: stubs/run.sh with these switches.
        int Run(string switches, out string output)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Stubs, "run.sh"), switches);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // These point the child run at this test's windows folder and, through
            // XDG_CONFIG_HOME, at its appdata, where Log looks for the log file.
            start.EnvironmentVariables["WINDOWS_DIR"] = win;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            using (Process process = Process.Start(start))
            {
                // The output is read to its end before waiting, so a full pipe cannot stall the
                // child while the test waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        // Runs Form_Branch in this process as Program.Main does, and closes it once its run ends.
        int RunWindow(bool uninstall)
        {
            // WMI instance files are read from the current folder, so it must be win before the
            // form runs.
            Environment.CurrentDirectory = win;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(win, "registry"));
            // Form_Branch_Shown sets ExitCode, so it is reset first; otherwise a code left from an
            // earlier run could be read back.
            Environment.ExitCode = 0;
            Form_Branch branch = new Form_Branch(false, false, uninstall, false);
            // This is subscribed after the designer's Shown handler, so it runs once
            // Form_Branch_Shown has finished DoInstall. It then closes the window, which ends
            // Application.Run.
            branch.Shown += delegate { branch.Close(); };
            Application.Run(branch);
            return Environment.ExitCode;
        }

        [Fact]
        public void SilentInstallReplacesOldPackagesAndForgetsUnpluggedScanners()
        {
            // Only oem4 names vendor 065A, so it and its .PNF go while oem5 stays. The new package
            // is published as oem0, the first free number.
            File.WriteAllText(Inf("oem4.inf"), "[Models]\n%Old%=Old_Install,USB\\VID_065A&PID_0009\n");
            File.Copy(Inf("oem4.inf"), Inf("oem4.PNF"));
            File.WriteAllText(Inf("oem5.inf"), "[Models]\n%Other%=Other_Install,USB\\VID_1234&PID_0001\n");
            Seed(Plugged);
            Seed(Unplugged);

            string output;
            Assert.Equal(0, Run("/s", out output));

            Assert.False(File.Exists(Inf("oem4.inf")));
            Assert.False(File.Exists(Inf("oem4.PNF")));
            Assert.True(File.Exists(Inf("oem5.inf")));
            Assert.Contains("AddService=OptoPortService", File.ReadAllText(Inf("oem0.inf")));
            Assert.True(Directory.Exists(Key(@"SYSTEM\CurrentControlSet\services\OptoPortService")));
            Assert.True(Directory.Exists(Key(Plugged)));
            Assert.False(Directory.Exists(Key(Unplugged)));
            Assert.Contains("Accepted the software license agreement by CUI!!", Log());
            Assert.Contains("Install OK!! Error code: 0x0", Log());
            // No /r switch, so the shutdown program must not have run.
            Assert.DoesNotContain("would restart", output);
        }

        [Fact]
        public void SilentUninstallRemovesEverythingOfTheDriverAndKeepsOtherPublishers()
        {
            File.WriteAllText(Inf("oem2.inf"), "USB\\VID_065A&PID_A002\n");
            Seed(Plugged);
            foreach (string controlSet in new[] { "CurrentControlSet", "ControlSet001", "ControlSet002" })
            {
                foreach (string service in new[] { "OptoPortService", "optousb", "optovcm" })
                {
                    // Three control sets times three services gives nine keys, and the uninstall
                    // must remove every one.
                    Seed(@"SYSTEM\" + controlSet + @"\services\" + service);
                }
            }
            // These publisher spellings differ only in spacing and punctuation; the uninstall must
            // remove A to C and keep D.
            Seed(Uninstall + "A", "OPTO ELECTRONICS");
            Seed(Uninstall + "B", "OPTO ELECTRONICS CO.,LTD");
            Seed(Uninstall + "C", "OPTOELECTRONICS CO.,LTD.");
            Seed(Uninstall + "D", "OPTO ELECTRONICS CO., LTD.");

            string output;
            Assert.Equal(0, Run("/s /u", out output));

            Assert.False(File.Exists(Inf("oem2.inf")));
            Assert.False(Directory.Exists(Key(Plugged)));
            Assert.Empty(Directory.GetDirectories(Key(@"SYSTEM\CurrentControlSet\services")));
            Assert.Empty(Directory.GetDirectories(Key(@"SYSTEM\ControlSet001\services")));
            Assert.Empty(Directory.GetDirectories(Key(@"SYSTEM\ControlSet002\services")));
            Assert.Equal(new[] { "d" }, Directory.GetDirectories(Key(Uninstall)).Select(Path.GetFileName));
            Assert.DoesNotContain("Accepted the software license", Log());
        }

        [Fact]
        public void RestartSwitchRestartsAfterASuccessfulRun()
        {
            string output;
            Assert.Equal(0, Run("/s /r", out output));
            // The shutdown program echoes its arguments, which shows that a restart with -r -t 0
            // was requested.
            Assert.Contains("would restart now (-r -t 0)", output);
        }

        [Fact]
        public void ChecksStopTheRunWithTheirCodes()
        {
            string output;
            // An exit code keeps only its low byte on Linux: 0x50000004 ends as 4.
            File.WriteAllText(Path.Combine(win, "Win32_OperatingSystem.txt"), "Caption=Microsoft Windows Vista\nVersion=6.0.6002\nOSArchitecture=32-bit\nProductType=1\n");
            // The OS check refuses Vista, version 6.0, with 0x50000004, and the run ends before
            // any restart.
            Assert.Equal(0x50000004 & 0xFF, Run("/s /r", out output));
            Assert.Contains("OS Check Error : Invalid OS version!!", Log());
            Assert.DoesNotContain("would restart", output);

            // A version WMI gives that can't be read: no message box, as the run is silent.
            File.WriteAllText(Path.Combine(win, "Win32_OperatingSystem.txt"), "Caption=Microsoft Windows 10 Pro\nVersion=10.x\nOSArchitecture=64-bit\nProductType=1\n");
            Assert.Equal(0x50000004 & 0xFF, Run("/s", out output));
            Assert.Contains("OS Check Error : Exception", Log());

            // The scanner's port held by another program, until its input ends.
            using (Process holder = Process.Start(new ProcessStartInfo("flock", "\"" + Path.Combine(win, "COM3") + "\" -c \"echo held; read line\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true }))
            {
                // flock prints "held" only once it holds the lock, so reading that line means the
                // run starts with the port already taken.
                holder.StandardOutput.ReadLine();
                try
                {
                    // The port check ends the run with 0x50000003, seen here as exit 3.
                    Assert.Equal(0x50000003 & 0xFF, Run("/s", out output));
                    Assert.Contains("IsConnectDevice = Multiple Opened : COM3", Log());
                }
                finally
                {
                    // Closing the input ends the read, so flock exits and frees the port even when
                    // an assertion failed.
                    holder.StandardInput.Close();
                    holder.WaitForExit();
                }
            }
            // None of the three refused runs got as far as creating the driver service.
            Assert.False(Directory.Exists(Key(@"SYSTEM\CurrentControlSet\services\OptoPortService")));
        }

        [Fact]
        public void WindowUninstallRunsWithoutLicenseAndSetsTheExitCode()
        {
            Seed(@"SYSTEM\CurrentControlSet\services\OptoPortService");

            Assert.Equal(0, RunWindow(true));

            Assert.False(Directory.Exists(Key(@"SYSTEM\CurrentControlSet\services\OptoPortService")));
            Assert.Contains("DeleteDirectryFiles OK after DoInstall!!", Log());
            // Both license log lines contain "license", so its absence shows that the license step
            // never ran.
            Assert.DoesNotContain("license", Log());
        }

        [Fact]
        public void WindowInstallEndsWhenTheLicenseIsDeclined()
        {
            // Application.Idle also fires inside the license dialog's modal loop, so this handler
            // finds the open Form_License and presses its Disagree button.
            EventHandler disagree = delegate
            {
                Form license = Application.OpenForms.OfType<Form_License>().FirstOrDefault();
                if (license != null)
                {
                    license.CancelButton.PerformClick();
                }
            };
            Application.Idle += disagree;
            try
            {
                // In-process, the whole 0x50000001 is read back, not just its low byte as with
                // child runs.
                Assert.Equal(0x50000001, RunWindow(false));
            }
            finally
            {
                // Removed so that the handler cannot fire in later tests.
                Application.Idle -= disagree;
            }
            Assert.Contains("No software license agreement by GUI!!", Log());
            // Declining ends the run before anything is published, so the inf folder stays empty.
            Assert.Empty(Directory.GetFiles(Inf("")));
        }
    }
}
