/*
 * Entry point of the installer. It takes a named mutex so that only one instance runs, then reads
 * the /s, /d, /u and /r switches. Without /s it shows the welcome dialog and then the GUI flow;
 * with /s it runs the whole install or uninstall with no UI and returns the result code as the
 * process exit code. In the silent path each stage's code is checked by InstallationResponse, and
 * the first failing code ends the run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using Microsoft.Win32;

namespace SynoFen
{
    static class Program
    {
        /// <summary>
        /// Created in CuiRun and passed to InstallPrepare.Start.
        /// </summary>
        static SerialPort _serialPort;

        [STAThread]
        static int Main()
        {
            bool silentFlag = false;
            bool debugFlag = false;
            bool uninstallFlag = false;
            bool rebootFlag = false;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // 多重起動チェック
            Mutex mt = new Mutex(false, Application.ProductName);
            // 引数の解析
            AnalysisCommandLine(ref silentFlag, ref debugFlag, ref uninstallFlag, ref rebootFlag);
            if (mt.WaitOne(0, false))
            {
                if (!silentFlag)
                {
                    DialogResult ret0 = DialogResult.Cancel;
                    Form_Welcome frmWelcome = new Form_Welcome();
                    ret0 = frmWelcome.ShowDialog();
                    frmWelcome.Dispose();
                    if (ret0 == DialogResult.OK)
                    {
                        Application.Run(new Form_Branch(silentFlag, debugFlag, uninstallFlag, rebootFlag));
                    }
                }
                else
                {
                    Environment.ExitCode = CuiRun(silentFlag, debugFlag, uninstallFlag, rebootFlag);
                }
            }
            // Keeps the mutex object reachable up to this point, so it is not collected, and
            // ownership lost, while the installer runs.
            GC.KeepAlive(mt);
            mt.Close();
            return Environment.ExitCode;
        }

        /// <summary>
        /// Matching is exact and accepts only the two listed forms, e.g. /S sets silent but -s or
        /// /silent are ignored; the first element, the program path, never matches. Switches can
        /// only turn flags on.
        /// </summary>
        private static void AnalysisCommandLine(ref bool silentFlag, ref bool debugFlag, ref bool uninstallFlag, ref bool rebootFlag)
        {
            string[] arguments = Environment.GetCommandLineArgs();
            foreach (string arg in arguments)
            {
                switch (arg)
                {
                    case "/s":
                    case "/S":
                        silentFlag = true;
                        break;
                    case "/d":
                    case "/D":
                        debugFlag = true;
                        break;
                    case "/u":
                    case "/U":
                        uninstallFlag = true;
                        break;
                    case "/r":
                    case "/R":
                        rebootFlag = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns 0 on success or the first failing code; install and uninstall both begin by
        /// removing existing driver packages.
        /// </summary>
        private static int CuiRun(bool silentFlag, bool debugFlag, bool uninstallFlag, bool rebootFlag)
        {
            int error = 0;
            InstallPrepare setUp = new InstallPrepare(silentFlag, debugFlag, uninstallFlag);
            _serialPort = new SerialPort();
            String output = "";
            String verInfo = "";
            bool bit64 = false;
            if (uninstallFlag == false)
            {
                // The license step runs only for install, and a non-zero result ends the run with
                // that code.
                error = setUp.AcceptLicense(IntPtr.Zero);
                if (0 != error)
                {
                    return error;
                }
            }
            // Start fills verInfo and bit64 by reference; any non-zero result skips the switch and
            // is returned unchanged.
            error = setUp.Start(_serialPort, ref output, ref verInfo, ref bit64);

            switch (error)
            {
                case 0: //  SUCCESS
                    // Constructing InstallProc writes the driver files into setUp.RootDir(), and
                    // an IOException from it is not caught here.
                    InstallProc install = new InstallProc(silentFlag, debugFlag, uninstallFlag, rebootFlag, bit64, setUp.RootDir());
                    // Old packages are removed on every run; a reboot code such as 3010 still
                    // counts as success, and the run continues.
                    error = install.DeleteInfFile(verInfo);
                    if (install.InstallationResponse(error))   // アンインストール ノーエラーか
                    {
                        LogWriter.WriteLine("Uninstall OK!! Error code: 0x" + error.ToString("X"), silentFlag, debugFlag);
                    }
                    else        // アンインストールでエラー発生
                    {
                        LogWriter.WriteLine("Uninstall NG!! Error code: 0x" + error.ToString("X"), silentFlag, debugFlag);
                        return error;
                    }

                    if (uninstallFlag == false) // 非アンインストール
                    {
                        error = install.DriverInstall(verInfo);
                        if (install.InstallationResponse(error))    // インストール ノーエラーか
                        {
                            LogWriter.WriteLine("Install OK!! Error code: 0x" + error.ToString("X"), silentFlag, debugFlag);
                        }
                        else        // インストールでエラー発生
                        {
                            LogWriter.WriteLine("Install NG!! Error code: 0x" + error.ToString("X"), silentFlag, debugFlag);
                            return error;
                        }
                        // 削除
                        List<string> deviceNames = install.GetConnectDeviceNames();
                        install.DeleteConnectDeviceHistory(deviceNames);
                    }
                    else // アンインストール時
                    {
                        // 削除
                        install.DeleteConnectDeviceHistory(new List<string>());
                        // 削除
                        install.DeleteAllRegistry();
                        install.DeleteAllOldRegistry();

                        install.DeleteUninstallRegistry();
                    }

                    // A reboot happens only at the end of a successful path, because every earlier
                    // failure has already returned.
                    if (rebootFlag)
                    {
                        install.RebootPc();
                    }
                    break;
            }
            return error;
        }
    }
}
