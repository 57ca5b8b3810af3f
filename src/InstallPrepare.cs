/*
 * Runs a chain of pre-install checks and manages the installer's working folder. Start calls them
 * in a fixed order: administrator rights, COM port availability, OS version, processor type, and
 * then creation of the working directory. It stops at the first one that returns a nonzero code,
 * and those codes fall in the 0x50000000–0x50000008 range. The ref output string collects readable
 * OS and processor text along the way. Each check shows a message box unless silentFlag is set,
 * and it always logs through LogWriter with the silent and debug flags. AcceptLicense and
 * DeleteDirectory are separate public steps that the caller runs around the actual install.
 */
using System;
using System.Collections;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Reflection;
using System.Threading;

using log = SynoFen.LogWriter;

namespace SynoFen
{
    public class InstallPrepare
    {
        /// <summary>
        /// GetSystemInfo fills this structure by reference, so its sequential layout, field order
        /// and field sizes must match the native SYSTEM_INFO. If a field moved, dwProcessorType
        /// would be read from the wrong offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEM_INFO
        {
            public uint dwOemId;
            public uint dwPageSize;
            public UIntPtr lpMinimumApplicationAddress;
            public UIntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        };
        /// <summary>
        /// Used only by IsConnectDevice to test whether a COM port can be opened exclusively.
        /// SetLastError lets Marshal.GetLastWin32Error report why the open failed.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string lpFileName, int dwDesiredAccess,
                                                                                     int dwShareMode, IntPtr securityAttrs, int dwCreationDisposition,
                                                                                     int dwFlagsAndAttributes, IntPtr hTemplateFile);
        // For product type
        private const uint VER_NT_WORKSTATION = 1;
        private const uint VER_NT_DOMAIN_CONTROLLER = 2;
        private const uint VER_NT_SERVER = 3;

        // Processor types
        private const uint PROCESSOR_INTEL_386 = 386;
        private const uint PROCESSOR_INTEL_486 = 486;
        private const uint PROCESSOR_INTEL_PENTIUM = 586;
        private const uint PROCESSOR_INTEL_IA64 = 2200;
        private const uint PROCESSOR_AMD_X8664 = 8664;
        private const uint PROCESSOR_ALPHA_21064 = 21064;
        private const uint PROCESSOR_PPC_601 = 601;
        private const uint PROCESSOR_PPC_603 = 603;
        private const uint PROCESSOR_PPC_604 = 604;
        private const uint PROCESSOR_PPC_620 = 620;
        private const uint PROCESSOR_OPTIL = 18767;

        /// <summary>
        /// Indexed directly by the WMI ProductType value. Slot 0 is a placeholder, so 1 gives
        /// "workstation" and 3 gives "server". A value above 3 would throw, and CheckOSVersion's
        /// catch turns that into 0x50000004.
        /// </summary>
        private readonly string[] nt_productType = { "---","workstation", "domain controller", "server" };
        /// <summary>
        /// Sits under the user's roaming application data folder. Start creates it through RootDir
        /// and InitializeDirectory.
        /// </summary>
        private readonly string rootDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Northwind\UsbDriverInstaller";

        [DllImport("Kernel32.dll")]
        public static extern bool GetSystemInfo(ref SYSTEM_INFO sysInfo);
        /// <summary>
        /// silentFlag suppresses every message box and the license dialog. Together with debugFlag
        /// it is passed to each log call, and debugFlag also gates the exception boxes in the
        /// directory methods.
        /// </summary>
        private bool silentFlag;
        private bool debugFlag;
        private bool uninstallFlag;

        public InstallPrepare(bool silent, bool debug, bool uninstall)
        {
            silentFlag = silent;
            debugFlag = debug;
            uninstallFlag = uninstall;
        }

        public string RootDir() { return rootDir;}
        // Preprocessor for install standby
        public int Start(SerialPort serialPort ,ref string output, ref string strVersion, ref bool bit64)
        {
            // output, strVersion and bit64 are only written by the OS and system checks. If the
            // administrator or device check fails first, the caller's values stay unchanged.
            int errcode = 0;
            // Check administrator
            errcode = CheckAdministrator();
            if (errcode != 0) return errcode;

            // Check connectable optelio device
            errcode = CheckConnectDevice(serialPort);
            if (errcode != 0) return errcode;

            // Check OS version
            errcode = CheckOSVersion(ref output, ref strVersion, ref bit64);
            if (errcode != 0) return errcode;

            // Check System info
            errcode = CheckSystemInfo(ref output);
            if (errcode != 0) return errcode;

            // Initialize working directory
            errcode = InitializeDirectory(RootDir());
            if (errcode != 0) return errcode;

            return errcode;
        }

        /// <summary>
        /// Returns 0 when the license is accepted. It returns 0x50000000 when the dialog has no
        /// license text and 0x50000001 when the user does not press OK. If the embedded resource
        /// stream is null, licenseString stays empty.
        /// </summary>
        public int AcceptLicense(IntPtr handle)
        {
            string licenseString = "";
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            using (Stream stream = myAssembly.GetManifestResourceStream(Properties.Resources.String_License))
            {
                if (stream != null)
                {
                    // Encoding.Default decodes the resource with the system's default code page.
                    using (StreamReader reader = new StreamReader(stream, Encoding.Default))
                    {
                        licenseString = reader.ReadToEnd();
                        reader.Close();
                    }
                }
            }

            // If not silentFlag, License dialog is to be shown
            if (!silentFlag && handle != IntPtr.Zero)
            {
                Form_License licenseDialog = new Form_License(licenseString);
                DialogResult dialogresult = DialogResult.Abort;
                if (licenseDialog.GetLicenseTextLength() < 1)
                {
                    MessageBox.Show(Properties.Resources.String_FileDestruction, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    licenseDialog.Dispose();
                    log.WriteLine("File is destroyed!!", silentFlag, debugFlag);
                    return 0x50000000;
                }

                licenseDialog.StartPosition = FormStartPosition.CenterParent;

                Control control = Control.FromHandle(handle);
                dialogresult = licenseDialog.ShowDialog(control);

                licenseDialog.Dispose();

                // Any result other than OK, such as Cancel or closing the window, counts as
                // refusal.
                if (dialogresult == DialogResult.OK)
                {
                    log.WriteLine("Accepted the software license agreement by GUI!!", silentFlag, debugFlag);
                }
                else
                {
                    log.WriteLine("No software license agreement by GUI!!", silentFlag, debugFlag);
                    return 0x50000001;
                }
            }
            else
            {
                log.WriteLine(licenseString, silentFlag, debugFlag);
                log.WriteLine("Accepted the software license agreement by CUI!!", silentFlag, debugFlag);
            }
            log.WriteLine("Installation started!!", silentFlag, debugFlag);
            return 0;
        }
        // Check whether executing user is an administrator
        private int CheckAdministrator()
        {
            // Fails with 0x50000002 when the current Windows identity is not in the built-in
            // Administrators role.
            if (!IsAdministrator())
            {
                if (!silentFlag)
                {
                    MessageBox.Show(Properties.Resources.String_InstallationAsAdministrator,
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                log.WriteLine("Administrator Check NG!!", silentFlag, debugFlag);
                return 0x50000002;
            }
            log.WriteLine("Administrator Check OK!!", silentFlag, debugFlag);
            return 0;
        }

        private static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }   

        // Check connectability for optelio device
        private int CheckConnectDevice(SerialPort serialPort)
        {
            // IsConnectDevice returns false only for a port that is already held open. In that
            // case the code is 0x50000003.
            if (!IsConnectDevice(serialPort))
            {
                if (!silentFlag)
                {
                    MessageBox.Show(Properties.Resources.String_DisconnectCommunication,
                                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                log.WriteLine("IsConnectDevice Check NG!!", silentFlag, debugFlag);
                return 0x50000003;
            }
            log.WriteLine("IsConnectDevice Check OK!!", silentFlag, debugFlag);
            return 0;
        }
        /// <summary>
        /// Returns false only when opening a matched port fails with Win32 error 5, access denied,
        /// which is what an exclusive open reports while another handle holds the port. No devices,
        /// other open errors and exceptions all yield true. For example, a device named "USB Serial
        /// Port (COM12)" matches "COM12", and the method probes \\.\COM12.
        /// </summary>
        private bool IsConnectDevice(SerialPort serialPort)
        {
            log.WriteLine("GetDeviceNames Start", silentFlag, debugFlag);
            string[] _sDeviceNames = GetDeviceNames(true);
            log.WriteLine("GetDeviceNames Finish : " + _sDeviceNames.Length.ToString() + " device(s)", silentFlag, debugFlag);
            if (_sDeviceNames.Length > 0)
            {
                foreach (string _sDeviceName in _sDeviceNames)
                {
                    try
                    {
                        // Matches "COM" followed by one to three digits with a nonzero first
                        // digit, so COM1 through COM999. Only the first match in the name is used.
                        Regex reg = new Regex(@"COM[1-9][0-9]?[0-9]?");
                        Match regMt = reg.Match(_sDeviceName);
                        if (regMt.Success)
                        {
                            log.WriteLine("DeviceMatch:" + regMt.Value, silentFlag, debugFlag);
                            // 0xC0000000 is GENERIC_READ|GENERIC_WRITE, share mode 0 asks for
                            // exclusive access, 3 is OPEN_EXISTING and 0x80 is
                            // FILE_ATTRIBUTE_NORMAL. The \\.\ prefix is required for port numbers
                            // of 10 and above.
                            Microsoft.Win32.SafeHandles.SafeFileHandle _portHandle = CreateFile(@"\\.\" + regMt.Value, unchecked((int)0xC0000000), 0, IntPtr.Zero, 3, 0x00000080, IntPtr.Zero);
                            if (_portHandle.IsInvalid)
                            {
                                // Win32 error 5 is ERROR_ACCESS_DENIED. Any other error is only
                                // logged, and the loop moves on to the next device.
                                if (Marshal.GetLastWin32Error() == 5)
                                {
                                    log.WriteLine("IsConnectDevice = Multiple Opened : " + regMt.Value, silentFlag, debugFlag);
                                    _portHandle.Close();
                                    return false;
                                }
                                else
                                    log.WriteLine("PortHandle : 0x" + _portHandle.DangerousGetHandle().ToString("X") + ": 0x" + Marshal.GetLastWin32Error().ToString("X"), silentFlag, debugFlag);
                            }
                            else
                                log.WriteLine("DeviceMatch PortOpen:" + regMt.Value, silentFlag, debugFlag);
                            // A successful handle is closed right away, so the probe does not keep
                            // the port busy for the installer.
                            _portHandle.Close();
                            log.WriteLine("DeviceMatch PortClose:" + regMt.Value, silentFlag, debugFlag);
                        }
                    }
                    catch (Exception ex) { log.WriteLine("IsConnectDevice Error =" + ex.Message, silentFlag, debugFlag); }
                }
            }
            log.WriteLine("DeviceMatch Finish", silentFlag, debugFlag);
            return true;
        }
        /// <summary>
        /// Enumerates Win32_PnPEntity through WMI and returns the full Name of each entity that
        /// contains a COM port pattern. It returns the whole name, not just the port part. The
        /// result follows WMI enumeration order and is an empty array when nothing matches.
        /// </summary>
        private static string[] GetDeviceNames(bool mivanixOnly)
        {
            ArrayList _tmp = new ArrayList();
            Regex reg = new Regex(@"(COM[1-9][0-9]?[0-9]?)");
            ManagementClass mngCls = new ManagementClass("Win32_PnPEntity");
            ManagementObjectCollection mngObjs = mngCls.GetInstances();
            foreach (ManagementObject manageObj in mngObjs)
            {
                object name = manageObj.GetPropertyValue("Name");
                if (name != null)
                {
                    string nameStr = name.ToString();
                    if (reg.IsMatch(nameStr))
                    {
                        string idStr = manageObj.GetPropertyValue("DeviceID").ToString();
                        // With mivanixOnly set, only entries whose DeviceID contains the vendor ID
                        // substring "VID_065A" are kept. Otherwise every named COM device is kept.
                        if (!mivanixOnly || idStr.Contains("VID_065A")) _tmp.Add(nameStr);
                    }
                }
            }
            mngObjs.Dispose();
            mngCls.Dispose();
            // Copies the ArrayList into a typed array, because callers read .Length and iterate
            // strings.
            if (_tmp.Count > 0)
            {
                string[] _s = new string[_tmp.Count];
                int _i = 0;
                foreach (object o in _tmp)
                {
                    _s[_i++] = o.ToString();
                }
                return _s;
            }
            else
                return new string[0];
        }

        // Check OS version
        private int CheckOSVersion(ref string output, ref string strVersion, ref bool bit64)
        {
            bool supported = true;
            string os;

            uint nMajorVer = 0;
            uint nMinorVer = 0;
            uint nProductType = 0;

            output += Properties.Resources.String_OSVersionCheck + "\r\n";

            try
            {
                ManagementClass myOperatingSystem = new ManagementClass("Win32_OperatingSystem");
                ManagementObjectCollection moc = myOperatingSystem.GetInstances();

                foreach (ManagementObject mo in moc)
                {
                    // Windows name
                    os = mo["Caption"].ToString();
                    output += os + "\r\n";

                    // Version information
                    strVersion = mo["Version"].ToString();
                    output += strVersion + "\r\n";
                    string[] arrVersion = strVersion.Split('.');
                    // Version "10.0.19045" gives major 10 and minor 0. If the string has no dot,
                    // both stay 0, and the switch below rejects the OS.
                    if (arrVersion.Length > 1)
                    {
                        nMajorVer = uint.Parse(arrVersion[0]);
                        nMinorVer = uint.Parse(arrVersion[1]);
                    }

                    // Operating system architecture
                    os = mo["OSArchitecture"].ToString();
                    // Reads the first two characters of OSArchitecture, so "64-bit" gives true and
                    // "32-bit" gives false. Text that does not start with two digits throws into
                    // the catch.
                    bit64 = int.Parse(os.Substring( 0, 2)) == 64;
                    output += os + "\r\n";

                    // Product type
                    nProductType = (uint)mo["ProductType"];
                    os = nt_productType[nProductType];
                    output += os + "\r\n";
                }
                moc.Dispose();
                myOperatingSystem.Dispose();
            }
            catch (Exception e)
            {
                if (!silentFlag)
                {
                    MessageBox.Show(e.Message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                log.WriteLine(output, silentFlag, debugFlag);
                log.WriteLine(@"OS Check Error : Exception : " + e.Message, silentFlag, debugFlag);
                return 0x50000004;
            }

            // Accepts major 6 with minor 1–3 and major 10 with minor 0–2. Everything else is
            // rejected, including 6.0 and every 5.x. For example, "6.1.7601" passes and "6.0.6002"
            // fails.
            switch (nMajorVer)
            {
                case 5:
                    supported = false;
                    break;

                case 6:
                    switch (nMinorVer)
                    {
                        case 1: // for Windows 7
                        case 2: // for Windows 8
                        case 3: // for Windows 8.1
                            break;
                        default:
                            supported = false;
                            break;
                    }
                    break;

                case 10:
                    switch (nMinorVer)
                    {
                        case 0: // for Windows 10
                        case 1:
                        case 2:
                            break;
                        default:
                            supported = false;
                            break;
                    }
                    break;
                    
                default:
                    supported = false;
                    break;
            }

            // The log gets output before the " ...OK!" or " ...Fail." suffix is added.
            log.WriteLine(output, silentFlag, debugFlag);
            if (supported)
            {
                output += " ...OK!\r\n";
            }
            else
            {
                // In silent mode the " ...Fail." suffix is not appended, but the method still
                // returns 0x50000004.
                if (!silentFlag)
                {
                    output += " ...Fail.\r\n";
                    MessageBox.Show(Properties.Resources.String_MB_ErrorOsVersion,
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                log.WriteLine(@"OS Check Error : Invalid OS version!!", silentFlag, debugFlag);
                return 0x50000004;
            }
            return 0;
        }

        /// <summary>
        /// Always returns 0. It only labels the processor type from GetSystemInfo and appends that
        /// label to output and the log. For example, 8664 gives "PROCESSOR_AMD_X8664", while an
        /// unlisted value such as 9 gives "PROCESSOR: 9".
        /// </summary>
        private int CheckSystemInfo(ref string output)
        {
            string result;
            SYSTEM_INFO sysInfo = new SYSTEM_INFO();
            
            GetSystemInfo(ref sysInfo);

            switch (sysInfo.dwProcessorType)
            {
                case PROCESSOR_INTEL_386 : result = @"PROCESSOR_INTEL_386" + "\r\n"; break;
                case PROCESSOR_INTEL_486: result = @"PROCESSOR_INTEL_486" + "\r\n"; break;
                case PROCESSOR_INTEL_PENTIUM: result = @"PROCESSOR_INTEL_PENTIUM" + "\r\n"; break;
                case PROCESSOR_INTEL_IA64: result = @"PROCESSOR_INTEL_IA64" + "\r\n"; break;
                case PROCESSOR_AMD_X8664: result = @"PROCESSOR_AMD_X8664" + "\r\n"; break;
                case PROCESSOR_ALPHA_21064: result = @"PROCESSOR_ALPHA_21064" + "\r\n"; break;
                case PROCESSOR_PPC_601: result = @"PROCESSOR_PPC_601" + "\r\n"; break;
                case PROCESSOR_PPC_603: result = @"PROCESSOR_PPC_603" + "\r\n"; break;
                case PROCESSOR_PPC_604: result = @"PROCESSOR_PPC_604" + "\r\n"; break;
                case PROCESSOR_PPC_620: result = @"PROCESSOR_PPC_620" + "\r\n"; break;
                case PROCESSOR_OPTIL: result = @"PROCESSOR_OPTIL" + "\r\n"; break;
                default : result = @"PROCESSOR: " + sysInfo.dwProcessorType.ToString() + "\r\n"; break;
            }
            log.WriteLine(result, silentFlag, debugFlag);
            output += result;
            return 0;
        }

        // Create install directory
        public int InitializeDirectory(string dir)
        {
            // An existing directory counts as success and is not logged.
            if (Directory.Exists(dir))
            {
                return 0;
            }

            try
            {
                // CreateDirectory also creates any missing parent folders in the path.
                Directory.CreateDirectory(dir);
            }
            catch (Exception ex)
            {
                // The exception box appears only in debug mode with silent off. Every failure is
                // logged and returns 0x50000008.
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(ex.ToString(), "Exception InitializeDirectory", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                log.WriteLine("InitializeDirectory Error =" + ex.ToString(), silentFlag, debugFlag);
                return 0x50000008;
            }
            log.WriteLine("InitializeDirectory OK " + dir, silentFlag, debugFlag);
            return 0;
        }
        /// <summary>
        /// Makes up to two delete attempts with a 500 ms pause after each failure. The method
        /// reports nothing to its caller, so a directory that still fails after the second try is
        /// only visible in the log.
        /// </summary>
        public void DeleteDirectory(string dir)
        {
            for (int i = 0; i < 2; i++)
            {
                if (DeleteDirectoryFiles(dir))
                {
                    log.WriteLine("DeleteDirectryFiles OK after DoInstall!!", silentFlag, debugFlag);
                    break;
                }
                else
                {
                    Thread.Sleep(500);
                }
            }
        }

        // Delete directory files
        private bool DeleteDirectoryFiles(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    log.WriteLine("DeleteDirectryFiles Exist OK", silentFlag, debugFlag);
                    Directory.Delete(dir, true);
                    log.WriteLine("DeleteDirectryFiles Delete OK", silentFlag, debugFlag);
                }
            }
            catch (Exception ex)
            {
                if (!silentFlag && debugFlag)
                {
                    MessageBox.Show(ex.ToString(), "Exception DeleteDirectryFiles", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                log.WriteLine("DeleteDirectryFiles Error = " + dir + ":" + ex.ToString(), silentFlag, debugFlag);
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Holds a byte buffer, a length and a file path as public fields, with no logic of its own.
    /// </summary>
    public class MakeFileInfo
    {
        public MakeFileInfo() { }
        public byte[] resource;
        public int length;
        public string fPath;
    }
}
