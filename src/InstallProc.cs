/*
 * Carries out the driver side of installing and uninstalling USB devices whose IDs contain
 * VID_065A. The constructor writes the embedded driver package and the devcon tool, in their
 * 32-bit or 64-bit form, into a directory, and the later calls run those copies. devcon deletes
 * published driver packages, pnputil installs the new .inf, and devcon removes stored device
 * instances found under the USB enum registry key. Registry helpers clear service keys in three
 * control sets and matching uninstall entries. Results come back as process exit codes that
 * InstallationResponse turns into pass or fail, so the object must be constructed before any other
 * call.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Management;
using System.Text.RegularExpressions;
using SynoFen.Properties;
using System.Windows.Forms;

namespace SynoFen
{
    /// <summary>
    /// Every method reads the flags set in the constructor: silentFlag suppresses message boxes,
    /// and both silentFlag and debugFlag are passed on to each LogWriter call.
    /// </summary>
    public class InstallProc
    {
        const string JpnRes = "\\ja-JP\\Installer.resources.dll";
        const string OptoPortInf = "\\OptoPort.inf";
        const string OptoPortSys = "\\OptoPort.sys";
        const string OptoPortCat = "\\optoport.cat";
        const string WdfCoInstDll = "\\WdfCoinstaller01011.dll";
        const string DevconExe = "\\devcon.exe";

        /// <summary>
        /// Indexes into mFileInfo that match the order of fileName, res32/len32 and res64/len64, so
        /// reordering any of those arrays means changing these values too.
        /// </summary>
        const int OPTO_INF = 0;
        const int OPTO_SYS = 3;
        const int OPTO_CAT = 1;
        const int OPTO_DLL = 2;
        const int DEVCON_EXE = 4;
        const int FILE_MAX = 5;

        /// <summary>
        /// Returned in place of a process exit code when an exception is caught;
        /// InstallationResponse has no case for them, so they fall to its default and count as
        /// failures.
        /// </summary>
        const int ERROR_UNINSTALL_EXCEPTION = 0x50000006;
        const int ERROR_INSTALL_EXCEPTION = 0x50000007;

        bool silentFlag = false;
        bool debugFlag = false;
        bool uninstallFlag = false;
        bool rebootFlag = false;
        bool bit64Flag = false;
        string rootDir = "";
        /// <summary>
        /// Hardware ID fragments that DeleteInfFile looks for inside .inf files; the search passes
        /// ignoreCase false, so the text must match exactly.
        /// </summary>
        private readonly string[] vidpid = new string[]{
            "VID_065A&PID_0009",
            "VID_065A&PID_A002",
        };
        /// <summary>
        /// One entry per extracted file, filled by the constructor; DriverInstall uses the .inf
        /// path and both devcon callers use the exe path.
        /// </summary>
        MakeFileInfo[] mFileInfo;

        /// <summary>
        /// Embedded file contents for 32-bit Windows, in the same order as fileName.
        /// </summary>
        byte[][] res32 = new byte[][]{ Resources.OptoPortinf32, 
            Resources.optoportcat32, Resources.WdfCoinstaller01011dll32, 
            Resources.OptoPortsys32, Resources.devcon32
        };
        /// <summary>
        /// Byte counts that MakeFile writes; each is taken from its own resource, so the whole
        /// resource is written.
        /// </summary>
        int[] len32 = new int[] { Resources.OptoPortinf32.Length, 
            Resources.optoportcat32.Length, Resources.WdfCoinstaller01011dll32.Length, 
            Resources.OptoPortsys32.Length, Resources.devcon32.Length
        };
 /// <summary>
 /// 64-bit counterparts of res32, in the same order.
 /// </summary>
 byte[][] res64 = new byte[][]{ Resources.OptoPortinf64, 
            Resources.optoportcat64, Resources.WdfCoinstaller01011dll64, 
            Resources.OptoPortsys64, Resources.devcon64
        };
        int[] len64 = new int[] { Resources.OptoPortinf64.Length, 
            Resources.optoportcat64.Length, Resources.WdfCoinstaller01011dll64.Length, 
            Resources.OptoPortsys64.Length,Resources.devcon64.Length
        };
        /// <summary>
        /// Each name starts with a backslash and is appended to the target directory, e.g.
        /// directory C:\Temp gives C:\Temp\OptoPort.inf.
        /// </summary>
        string[] fileName = new string[] { OptoPortInf, 
            OptoPortCat, WdfCoInstDll, 
            OptoPortSys, DevconExe
        };
        
        /// <summary>
        /// Writes all five files at construction time so later calls can run them, with bit64
        /// choosing the resource set. The first file that fails to write throws IOException, and
        /// files already written stay on disk.
        /// </summary>
        public InstallProc(bool silent, bool debug, bool uninstall, bool reboot, bool bit64, string dir)
        {
            silentFlag = silent;
            debugFlag = debug;
            uninstallFlag = uninstall;
            rebootFlag = reboot;
            bit64Flag = bit64;
            rootDir = dir;
            mFileInfo = new MakeFileInfo[FILE_MAX];
            if (bit64 == false)
            {
                for (int i = 0; i < FILE_MAX; i++)
                {
                    // make struct array
                    mFileInfo[i] = new MakeFileInfo();
                    mFileInfo[i].resource = res32[i];
                    mFileInfo[i].length = len32[i];
                    mFileInfo[i].fPath = dir + fileName[i];
                    // MakeFile returns null on failure, after it has shown or logged the
                    // exception.
                    if (MakeFile(mFileInfo[i]) == null)
                        throw new IOException();
                }
            }
            else
            {
                for (int i = 0; i < FILE_MAX; i++)
                {
                    // make struct array
                    mFileInfo[i] = new MakeFileInfo();
                    mFileInfo[i].resource = res64[i];
                    mFileInfo[i].length = len64[i];
                    mFileInfo[i].fPath = dir + fileName[i];
                    if (MakeFile(mFileInfo[i]) == null)
                        throw new IOException();
                }
            }
        }

        /// <summary>
        /// Removes every driver package in the Windows inf folder whose .inf file contains one of
        /// the scanner VID/PID strings (devcon takes the .inf name, and removes its .PNF with it).
        /// Returns 0, or the first non-zero devcon result.
        /// Later failures are only logged.
        /// </summary>
        public int DeleteInfFile(string strVersion)
        {
            // The search root is the inf folder under the Windows directory, subfolders included.
            string infPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\inf";
            int error;
            int wkError = 0;
            try
            {
                foreach (string id in vidpid)
                {
                    // A file that contains both IDs turns up in both searches, so it is passed to
                    // devcon once per ID.
                    ReadOnlyCollection<string> files = FileSystem.FindInFiles(infPath, id, false, Microsoft.VisualBasic.FileIO.SearchOption.SearchAllSubDirectories, "*.inf");
                    for (int i = 0; i < files.Count; i++)
                    {
                        error = DeleteInfFileProc(strVersion, files[i]);

                        // One log line per file, carrying the code after DeleteInfFileProc has
                        // rewritten it.
                        LogWriter.WriteLine(String.Format("Delete Inf File!! Error code: 0x{0:X} : {1}", error, files[i]), silentFlag, debugFlag);
                        if (wkError == 0 && error != 0)
                        {
                            wkError = error;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine("DeleteInfFilePnputil Error =" + er.ToString(), silentFlag, debugFlag);
                // An exception during the search replaces any code kept so far.
                wkError = ERROR_UNINSTALL_EXCEPTION;
            }

            return wkError;
        }

        public int DriverInstall(string strVersion)
        {
            int error;
            ProcessStartInfo pinfo = new ProcessStartInfo();
            // pnputil is taken from the System folder; -a adds the package to the driver store and
            // -i installs it on matching devices.
            pinfo.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\pnputil.exe";
            pinfo.CreateNoWindow = true;
            pinfo.UseShellExecute = false;
            pinfo.Arguments = " -i -a \"" + mFileInfo[OPTO_INF].fPath + "\"";
            LogWriter.WriteLine("DriverInstall start", silentFlag, debugFlag);
            try
            {
                Process process = Process.Start(pinfo);
                {
                    // Waiting for exit means the install has finished before the code is judged;
                    // the exit code is returned unchanged for InstallationResponse.
                    process.WaitForExit();
                    error = process.ExitCode;
                    process.Dispose();
                    Thread.Sleep(500);
                }
            }
            catch (Exception er)
            {
                // An exception from starting the process, such as pnputil being absent, shows a
                // dialog unless silent and is then logged.
                if (!silentFlag)
                {
                    MessageBox.Show(er.ToString(), "Exception Install", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                LogWriter.WriteLine("DeleteInfFileProc =" + er.ToString(), silentFlag, debugFlag);
                error = ERROR_INSTALL_EXCEPTION;
            }

            return error;
        }

        private int DeleteInfFileProc(string strVersion, string infFile)
        {
            int error;
            ProcessStartInfo pinfo = new ProcessStartInfo();
            pinfo.CreateNoWindow = true;
            pinfo.UseShellExecute = false;

            // Only the bare file name is passed, e.g. C:\Windows\inf\oem12.inf becomes oem12.inf;
            // -f forces the delete.
            pinfo.Arguments = " -f Dp_delete \"" + Path.GetFileName(infFile) + "\"";
            LogWriter.WriteLine("DeleteInfFileProc start", silentFlag, debugFlag);
            pinfo.FileName = mFileInfo[DEVCON_EXE].fPath;
            if (pinfo.FileName == null)
            {
                return ERROR_INSTALL_EXCEPTION;
            }
            LogWriter.WriteLine("MakeDevcon File OK!!", silentFlag, debugFlag);
            try
            {
                Process process = Process.Start(pinfo);
                {
                    process.WaitForExit();
                    error = process.ExitCode;
                    // Only exit code 1 is rewritten: it becomes 0x0BC2, which is 3010, and
                    // InstallationResponse treats that as a reboot request and therefore success.
                    // Code 2 and every other code pass through unchanged, and any non-zero one
                    // counts as a failure there.
                    switch (error)
                    {
                        case 1: //devcon error(restart)
                            error = 0x0BC2; //restart
                            break;
                        case 0:     //SUCCESS
                            break;
                        case 2:     //Target Process not Found
                            break;
                        default:
                            break;
                    }
                    process.Dispose();
                    Thread.Sleep(500);
                }
            }
            catch (Exception er)
            {
                if (!silentFlag)
                {
                    MessageBox.Show(er.ToString(), "Exception Install", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                LogWriter.WriteLine("DeleteInfFileProc =" + er.ToString(), silentFlag, debugFlag);
                error = ERROR_INSTALL_EXCEPTION;
            }

            return error;
        }

        /// <summary>
        /// インストール結果に応じたメッセージボックス表示。
        /// 0, 259 : 正常
        /// 3010, 1641 : リブートが必要です
        /// その他 : インストール失敗
        /// </summary>
        /// <param name="errno"></param>
        /// <returns></returns>
        public bool InstallationResponse(int errno)
        {
            // Codes 0 and 259 pass quietly. 0x0669 is 1641 and, like 3010, passes after a reboot
            // notice unless silent. Any other code, the two exception constants included, fails
            // and shows a message unless silent.
            bool noError = false;
            switch (errno)
            {
                case 0:
                case 259:
                    noError = true;
                    break;

                case 0x0669://reboot(Restart Required)
                case 3010:  //reboot
                    if (!silentFlag)
                    {
                        MessageBox.Show(Resources.String_RebootInformation, "Reboot request", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    noError = true;
                    break;
                default:
                    if (!silentFlag)
                    {
                        MessageBox.Show(Resources.String_InstallationFail, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                    break;
            }

            return noError;
        }


        /// <summary>
        /// Creates or truncates the file and writes info.length bytes of info.resource. It returns
        /// the path on success, or null on any exception, so callers test for null.
        /// </summary>
        private string MakeFile(MakeFileInfo info)
        {
            try
            {
                // The share flags let other handles read, write or delete the file while it is
                // open here.
                FileStream fs = new FileStream(info.fPath,
                                    FileMode.Create,
                                    FileAccess.ReadWrite,
                                    FileShare.Read | FileShare.Write | FileShare.Delete | FileShare.Inheritable);
                BinaryWriter bin = new BinaryWriter(fs);
                bin.Write(info.resource, 0, info.length);
                // Closing the writer flushes its buffer before the stream itself is closed.
                bin.Close();
                fs.Close();
                return info.fPath;
            }
            catch (Exception er)
            {
                if (!silentFlag)
                {
                    MessageBox.Show(er.ToString(), "Exception MakeFile", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                LogWriter.WriteLine("MakeFile Error =" + er.ToString(), silentFlag, debugFlag);
                return null;
            }
        }

        /// <summary>
        /// Removes stored device instances for both product IDs, sparing those whose instance IDs
        /// appear in deviceNames. It returns true whatever DeleteUsbRegistry reports; a failure
        /// shows only as a missing OK line in the log.
        /// </summary>
        public bool DeleteConnectDeviceHistory(List<string> deviceNames)
        {
            // Each subkey under this Enum\USB key is one stored instance of the device.
            string regKeyPrefix100D = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_0009";
            if (DeleteUsbRegistry(regKeyPrefix100D, deviceNames))
            {
                LogWriter.WriteLine("Delete 1D Device OK!!", silentFlag, debugFlag);
            }
            string regKeyPrefix200D = @"SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_A002";
            if (DeleteUsbRegistry(regKeyPrefix200D, deviceNames))
            {
                LogWriter.WriteLine("Delete 2D Device OK!!", silentFlag, debugFlag);
            }
            Thread.Sleep(500);
            LogWriter.WriteLine("DeleteConnectDeviceHistory OK!!", silentFlag, debugFlag);
            return true;
        }

        /// <summary>
        /// Lists the instance subkeys under the given HKLM path and runs devcon remove for each
        /// instance not in devices. It returns false when the key is absent or an exception stops
        /// the loop, and true otherwise, regardless of devcon exit codes.
        /// </summary>
        private bool DeleteUsbRegistry(string regKey, List<string> devices)
        {
            bool noError = false;
            ProcessStartInfo pinfo = new ProcessStartInfo();
            pinfo.FileName = mFileInfo[DEVCON_EXE].fPath;
            pinfo.CreateNoWindow = true;
            pinfo.UseShellExecute = false;
            // Opened read-only, because devcon does the removal and the key is only listed.
            RegistryKey wkRegKey = Registry.LocalMachine;
            wkRegKey = wkRegKey.OpenSubKey(regKey, false);
            // Cuts the path down to the device ID prefix, e.g.
            // SYSTEM\CurrentControlSet\Enum\USB\VID_065A&PID_0009 gives USB\VID_065A&PID_0009;
            // regKey must contain that text, or Substring throws before the try.
            int idIndex = regKey.IndexOf("USB\\VID_065A");
            string deviceIdPrefix = regKey.Substring(idIndex);
            string removeID;
            bool delFlag;
            string logArguments = "";
            if (null == wkRegKey) {
                LogWriter.WriteLine("Error er = DeleteUsbRegistry No exist", silentFlag, debugFlag);
                return noError;
            }

            try
            {
                string[] keyNames = wkRegKey.GetSubKeyNames();
                if (keyNames != null)
                {
                    foreach (string keyName in keyNames)
                    {
                        // Builds the full instance ID, e.g. USB\VID_065A&PID_0009\ABC123, in the
                        // same form as the DeviceID values from GetConnectDeviceNames, and
                        // compares it with them ignoring case.
                        removeID = deviceIdPrefix + "\\" + keyName;
                        delFlag = true;
                        for (int j = 0; j < devices.Count; j++)
                        {
                            if (String.Compare(devices[j], removeID, true) == 0)
                            {
                                delFlag = false;
                                break;
                            }
                        }
                        if (delFlag)
                        {
                            // The leading @ makes devcon treat the argument as an instance ID
                            // rather than a hardware ID; pinfo is reused, so only Arguments
                            // changes from one device to the next.
                            pinfo.Arguments = "remove @\"" + removeID + "\"";
                            logArguments = pinfo.Arguments;
                            LogWriter.WriteLine("Devcon +", silentFlag, debugFlag);
                            Process process = Process.Start(pinfo);
                            {
                                LogWriter.WriteLine("Devcon -", silentFlag, debugFlag);
                                process.WaitForExit();
                                // The exit code is only logged, and the loop moves on to the next
                                // instance.
                                LogWriter.WriteLine("Devcon errno: " + process.ExitCode.ToString(), silentFlag, debugFlag);
                                process.Dispose();
                            }
                        }
                    }
                }
                noError = true;
            }
            catch (Exception er)
            {
                // The exception dialog appears only with debug on and silent off.
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(er.ToString(), "Exception DeleteUsbRegistry", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                LogWriter.WriteLine("DeleteUsbRegistry Error =" + er.Message + ": devcon command = " + logArguments, silentFlag, debugFlag);
            }
            finally
            {
                wkRegKey.Close();
            }
            return noError;
        }

        /// <summary>
        /// Runs the old-service cleanup on the current set and on ControlSet001 and ControlSet002,
        /// so each set is handled even when it is not the one in use.
        /// </summary>
        public void DeleteAllOldRegistry()
        {
            DeleteOldRegistry("CurrentControlSet");
            DeleteOldRegistry("ControlSet001");
            DeleteOldRegistry("ControlSet002");
        }

        /// <summary>
        /// 旧USBドライバのレジストリを削除
        /// </summary>
        private void DeleteOldRegistry(string reg)
        {
            RegistryKey wkRegKey = Registry.LocalMachine;
            // Opened writable because subkeys are deleted; a control set with no services key is
            // logged and skipped.
            wkRegKey = wkRegKey.OpenSubKey("SYSTEM\\" + reg + "\\services", true);

            if (null == wkRegKey)
            {
                LogWriter.WriteLine("DeleteOldRegistry Error = No exist", silentFlag, debugFlag);
                return;
            }
            try
            {
                // An absent key is skipped, so optovcm is deleted even when optousb is missing.
                wkRegKey.DeleteSubKeyTree("optousb", false);
                wkRegKey.DeleteSubKeyTree("optovcm", false);
                LogWriter.WriteLine("DeleteOldRegistry OK : " + reg, silentFlag, debugFlag);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine("DeleteOldRegistry Error : " + reg + " = " + er.Message, silentFlag, debugFlag);
            }
            finally
            {
                wkRegKey.Close();
            }
        }

        /// <summary>
        /// Covers the same three control sets as DeleteAllOldRegistry, for the current service key.
        /// </summary>
        public void DeleteAllRegistry()
        {
            DeleteRegistry("CurrentControlSet");
            DeleteRegistry("ControlSet001");
            DeleteRegistry("ControlSet002");
        }

        /// <summary>
        /// USBドライバのレジストリを削除
        /// </summary>
        private void DeleteRegistry(string reg)
        {
            RegistryKey wkRegKey = Registry.LocalMachine;
            wkRegKey = wkRegKey.OpenSubKey("SYSTEM\\" + reg + "\\services", true);

            if (null == wkRegKey)
            {
                LogWriter.WriteLine("DeleteRegistry Error = No exist", silentFlag, debugFlag);
                return;
            }
            try
            {
                // This overload throws when OptoPortService is absent, so a control set without it
                // logs an error line instead of OK.
                wkRegKey.DeleteSubKeyTree("OptoPortService");
                LogWriter.WriteLine("DeleteRegistry OK : " + reg, silentFlag, debugFlag);
            }
            catch (Exception er)
            {
                LogWriter.WriteLine("DeleteRegistry Error : " + reg + " = " + er.Message, silentFlag, debugFlag);
            }
            finally
            {
                wkRegKey.Close();
            }
        }

        /// <summary>
        /// アンインストーラ実行時の対象となるソフトウェアレジストリを全て削除
        /// </summary>
        public void DeleteUninstallRegistry()
        {
            string regKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
            string name = "";
            string version = "";
            string publisher = "";
            bool found = false;
            RegistryKey wkRegKey = null;

            // Holds pairs: the full key path at each even position, and its DisplayVersion,
            // possibly null, at the next odd position.
            List<string> list = new List<string>();

            wkRegKey = Registry.LocalMachine.OpenSubKey(regKey, true);
            if (null == wkRegKey)
            {
                LogWriter.WriteLine("DeleteUninstallRegistry Error = Uninstall Registry No exist", silentFlag, debugFlag);
                return;
            }
            try
            {
                // Matching keys are only collected in this loop; deletion waits until the listing
                // has finished, so the subkeys are not changed while they are being read.
                foreach (string appName in wkRegKey.GetSubKeyNames())
                {
                    //発行者：OPTO ELECTRONICS / OPTO ELECTRONICS CO.,LTD / OPTOELECTRONICS CO.,LTD.のアプリ情報をピックアップ
                    RegistryKey appKey = Registry.LocalMachine.OpenSubKey(regKey + "\\" + appName, true);
                    if (null == appKey)
                    {
                        continue;
                    }
                    // A value that is not a string reads as null.
                    publisher = appKey.GetValue("Publisher") as string;
                    name = appKey.GetValue("DisplayName") as string;
                    version = appKey.GetValue("DisplayVersion") as string;
                    string uninstallString = appKey.GetValue("UninstallString") as string;
                    appKey.Close();
                    // Publisher must equal one of the three strings exactly, with case and
                    // punctuation as written.
                    if (publisher == "OPTO ELECTRONICS" || publisher == "OPTO ELECTRONICS CO.,LTD" || publisher == "OPTOELECTRONICS CO.,LTD.")
                    {
                        // Debug用出力
                        Console.WriteLine("{0}\r\n - {1}\r\n - {2}\r\n - {3}", appName, publisher, name, version);
                        Console.WriteLine("wkRegKey = {0}\r\n wkRegKey.DeleteSubKeyTree({1})", wkRegKey.ToString(), regKey + "\\" + appName);
                        // 削除対象はListにDeleteSubKeyTreeに入れる文字列を追加
                        list.Add(regKey + "\\" + appName);
                        list.Add(version);
                    }
                }
                wkRegKey.Close();

                // List内の登録キーを全て削除
                for (int i = 0; i < list.Count; i += 2)
                {
                    // Steps by 2 over the pairs. A failed delete is logged, and the next entry is
                    // tried.
                    LogWriter.WriteLine("Delete Start : " + list[i+1], silentFlag, debugFlag);
                    try
                    {
                        // The path is relative to HKLM, so the whole uninstall entry is removed
                        // together with its subkeys.
                        Registry.LocalMachine.DeleteSubKeyTree(list[i]);
                        LogWriter.WriteLine("DeleteUninstallRegistry OK", silentFlag, debugFlag);
                        found = true;
                    }
                    catch (Exception er)
                    {
                        LogWriter.WriteLine("DeleteUninstallRegistry Error :" + er.Message, silentFlag, debugFlag);
                    }
                }
                // found is set only by a successful delete, so this line is logged both when
                // nothing matched and when every delete failed.
                if (found == false)
                {
                    LogWriter.WriteLine("DeleteUninstallRegistry Error = OPTO Uninstall Registry are not exist.", silentFlag, debugFlag);
                }
            }
            catch (Exception er)
            {
                LogWriter.WriteLine("DeleteUninstallRegistry Error :" + er.Message, silentFlag, debugFlag);
            }
            finally
            {
                wkRegKey.Close();
            }
        }

        public List<string> GetConnectDeviceNames()
        {
            List<string> deviceList = new List<string>();
            // Matches COM followed by one to three digits with a non-zero first digit, anywhere in
            // the name, e.g. "USB Serial Device (COM12)".
            Regex reg = new Regex(@"(COM[1-9][0-9]?[0-9]?)");
            // WMI's Win32_PnPEntity class supplies the Plug and Play devices together with their
            // Name and DeviceID.
            ManagementClass mcPnPEntity = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection manageObjCol = mcPnPEntity.GetInstances();

            foreach (ManagementObject manageObj in manageObjCol)
            {
                Object name = manageObj.GetPropertyValue("Name");
                if (name == null)
                {
                    continue;
                }
                string wkName = name.ToString();

                if (reg.IsMatch(wkName) == true) // 文字列がパターンと一致する場合
                {
                    string wkDeviceID = manageObj.GetPropertyValue("DeviceID").ToString();
                    // Only IDs containing VID_065A, matched case-sensitively, are kept; these are
                    // the instances that DeleteUsbRegistry later spares.
                    if (wkDeviceID.Contains("VID_065A") == false)
                    {
                        continue;
                    }
                    deviceList.Add(wkDeviceID);
                }
            }
            manageObjCol.Dispose();
            mcPnPEntity.Dispose();

            return deviceList;
        }

        public void RebootPc()
        {
            ProcessStartInfo pinfo = new ProcessStartInfo();
            pinfo.FileName = "shutdown.exe";
            // -r restarts the machine and -t 0 sets no delay.
            pinfo.Arguments = @"-r -t 0";
            pinfo.UseShellExecute = false;
            pinfo.CreateNoWindow = true;
            try
            {
                Process process = Process.Start(pinfo);
                process.WaitForExit();
                process.Dispose();
                Thread.Sleep(500);
            }
            catch (Exception er)
            {
                // A failure to start shutdown.exe shows a dialog only with debug on and silent
                // off, and is always logged.
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(er.ToString(), "Exception RebootPC", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                LogWriter.WriteLine("RebootPC Error =" + er.Message, silentFlag, debugFlag);
            }
        }
    }
}
