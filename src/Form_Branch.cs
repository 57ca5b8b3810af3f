/*
 * DoInstall runs when the window is first shown. InstallPrepare does the checks and fills in the
 * output, the version info and the bitness, and InstallProc then carries those through RunSteps.
 * Respond logs each step and decides whether the run goes on; the first refused code ends the run
 * and becomes the exit code.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;

namespace SynoFen
{
    /// <summary>
    /// The window run. When first shown it installs or uninstalls, by the flags it was given, with
    /// the steps of Program.CuiRun, shows the check output and the result, and sets the exit code.
    /// </summary>
    public partial class Form_Branch : Form
    {
        /// <summary>
        /// Set once by the constructor and read by DoInstall, RunSteps and Respond.
        /// </summary>
        private bool silentFlag;
        private bool debugFlag;
        private bool uninstallFlag;
        private bool rebootFlag;

        public Form_Branch(bool silent, bool debug, bool uninstall, bool reboot)
        {
            InitializeComponent();
            silentFlag = silent;
            debugFlag = debug;
            uninstallFlag = uninstall;
            rebootFlag = reboot;
        }

        private void Form_Branch_Shown(object sender, EventArgs e)
        {
            string output = "";
            int error = DoInstall(ref output);
            // DoInstall runs on the UI thread, so the window shows nothing until it ends. With
            // error 0x50000004 the box ends in "Result: 0x50000004".
            textBoxOutput.Text = output + "Result: 0x" + error.ToString("X") + "\r\n";
            Environment.ExitCode = error;
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private int DoInstall(ref string output)
        {
            InstallPrepare setUp = new InstallPrepare(silentFlag, debugFlag, uninstallFlag);
            string verInfo = "";
            bool bit64 = false;
            int error = 0;
            if (uninstallFlag == false)
            {
                // The license is checked only when installing, in a dialog over this window.
                error = setUp.AcceptLicense(Handle);
                if (0 != error)
                {
                    return error;
                }
            }
            // A nonzero code returns here, before InstallProc is created, so no driver step runs.
            error = setUp.Start(new SerialPort(), ref output, ref verInfo, ref bit64);
            if (0 != error)
            {
                return error;
            }
            InstallProc install = new InstallProc(silentFlag, debugFlag, uninstallFlag, rebootFlag, bit64, setUp.RootDir());
            error = RunSteps(install, verInfo);
            // The root folder is deleted after the steps whatever their result, and the step code
            // is returned unchanged.
            setUp.DeleteDirectory(setUp.RootDir());
            return error;
        }

        private int RunSteps(InstallProc install, string verInfo)
        {
            // The old package is deleted in both modes, so an install replaces a published package
            // rather than adding to it.
            int error = install.DeleteInfFile(verInfo);
            if (!Respond(install, error, "Uninstall"))
            {
                return error;
            }
            if (uninstallFlag == false)
            {
                error = install.DriverInstall(verInfo);
                if (!Respond(install, error, "Install"))
                {
                    return error;
                }
                // The connected devices' names are passed here, and the install test expects their
                // entries to survive while the others go. Uninstall passes an empty list instead.
                install.DeleteConnectDeviceHistory(install.GetConnectDeviceNames());
            }
            else
            {
                install.DeleteConnectDeviceHistory(new List<string>());
                install.DeleteAllRegistry();
                install.DeleteAllOldRegistry();
                install.DeleteUninstallRegistry();
            }
            if (rebootFlag)
            {
                // Reached only when every checked step was accepted; the returned code is that of
                // the last checked step.
                install.RebootPc();
            }
            return error;
        }

        // Logs a step's result as CuiRun does, and tells whether the run goes on.
        private bool Respond(InstallProc install, int error, string step)
        {
            bool noError = install.InstallationResponse(error);
            // An accepted code logs, for example, "Install OK!! Error code: 0x0"; a refused one
            // logs "NG!!" and ends the run.
            LogWriter.WriteLine(step + (noError ? " OK!!" : " NG!!") + " Error code: 0x" + error.ToString("X"), silentFlag, debugFlag);
            return noError;
        }
    }
}
