/*
 * Turns devices on or off through the Windows SetupAPI and Configuration Manager, or starts a
 * Windows Forms window. Main either runs a single enabling pass or opens Form1. The pass in
 * SetIntelSmartSoundOED lists every device and keeps those of the System class. It reads each
 * one's hardware ID text through GetStringPropertyForDevice and enables or disables the devices
 * that match. CheckError converts a nonzero Win32 error code into an ApplicationException, and the
 * public static isstExist flag records whether a matching device was ever found.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text;

namespace WMESet
{
    /// <summary>
    /// Holds the native declarations, the device scan and the entry point as static members, so
    /// every caller shares the single isstExist flag.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// These are bit flags that can be ORed together into the flags argument of
        /// SetupDiGetClassDevsW.
        /// </summary>
        private const uint DIGCF_DEFAULT = 0x00000001;  // only valid with DIGCF_DEVICEINTERFACE
        private const uint DIGCF_PRESENT = 0x00000002;
        private const uint DIGCF_ALLCLASSES = 0x00000004;
        private const uint DIGCF_PROFILE = 0x00000008;  // only valid with DIGCF_DEVICEINTERFACE
        private const uint DIGCF_DEVICEINTERFACE = 0x00000010;

        /// <summary>
        /// These values are compared against Marshal.GetLastWin32Error: ERROR_NO_MORE_ITEMS ends
        /// device enumeration, and ERROR_INVALID_DATA marks a property the device lacks.
        /// </summary>
        private const uint ERROR_INVALID_DATA = 13;
        private const uint ERROR_NO_MORE_ITEMS = 0x00000103;
        private const uint ERROR_ELEMENT_NOT_FOUND = 1168;

        /// <summary>
        /// Fields are laid out in declaration order to match the native structures, and each cbSize
        /// must hold Marshal.SizeOf of its structure before a call reads it.
        /// </summary>
        private struct SP_CLASSINSTALL_HEADER
        {
            public uint cbSize;
            public uint InstallFunction;
        }

        /// <summary>
        /// devInst is the devnode handle that the CM_ functions take, and classGuid is what the
        /// scan filters on.
        /// </summary>
        private struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid classGuid;
            public uint devInst;
            public IntPtr reserved;
        }

        /// <summary>
        /// StateChange takes a StateChangeAction value and Scope takes a Scopes value when this
        /// structure is passed as class install parameters.
        /// </summary>
        private struct SP_PROPCHANGE_PARAMS
        {
            public SP_CLASSINSTALL_HEADER ClassInstallHeader;
            public uint StateChange;
            public uint Scope;
            public uint HwProfile;
        }

        private const uint DIF_PROPERTYCHANGE = 0x12;
        private const int CR_SUCCESS = (0x00000000);

        private const Int32 DeviceFailed = 0;
        private const Int32 DeviceDisabled = 1;
        private const Int32 DeviceStopping = 2;
        private const Int32 DeviceRunning = 3;
        private const Int32 DeviceProblem = 4;

        /// <summary>
        /// DN_ values are bits in the status word filled in by CM_Get_DevNode_Status, while
        /// CM_PROB_DISABLED is compared against its problem number.
        /// </summary>
        private const Int32 DN_HAS_PROBLEM = 0x00000400; /* DevInst has a problem */
        private const Int32 CM_PROB_DISABLED = 22;       /* Devinst is disabled  */
        private const Int32 DN_PRIVATE_PROBLEM = 0x00008000;

        private const Int32 DN_STARTED = 0x00000008;

        private const int CM_LOCATE_DEVNODE_NORMAL = 0x00000000;

        private const Int32 CM_DISABLE_PERSIST = 0x00000008; /* Disable is persistent across boots */

        internal enum Scopes
        {
            Global = 1,
            ConfigSpecific = 2,
            ConfigGeneral = 4,
        }

        internal enum StateChangeAction
        {
            Enable = 1,
            Disable = 2,
            PropChange = 3,
            Start = 4,
            Stop = 5
        }

        /// <summary>
        /// SetLastError = true makes the runtime save the thread's error code after the call, so
        /// Marshal.GetLastWin32Error can read it afterwards.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiEnumDeviceInfo(IntPtr deviceInfoSet,
            uint memberIndex, out SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiDestroyDeviceInfoList(IntPtr handle);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern bool SetupDiSetClassInstallParams(
            IntPtr deviceInfoSet, [In] ref SP_DEVINFO_DATA deviceInfoData,
            [In] ref SP_PROPCHANGE_PARAMS classInstallParams,
            uint ClassInstallParamsSize);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern IntPtr SetupDiGetClassDevsW(
               [In] ref Guid ClassGuid,
               [MarshalAs(UnmanagedType.LPWStr)] String Enumerator,
               IntPtr parent,
               UInt32 flags);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern Boolean SetupDiChangeState(IntPtr deviceInfoSet,
            [In] ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport("setupapi.dll", SetLastError = true)]
        static extern Boolean SetupDiRemoveDevice(IntPtr deviceInfoSet,
            [In] ref SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// The buffer is a raw pointer the caller allocates and frees. RequiredSize comes back
        /// holding the byte count the value needs, which GetStringPropertyForDevice uses to grow
        /// its buffer.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        static extern Boolean SetupDiGetDeviceRegistryPropertyW(
            IntPtr DeviceInfoSet,
            [In] ref SP_DEVINFO_DATA DeviceInfoData,
            UInt32 Property,
            out UInt32 PropertyRegDataType,
            IntPtr PropertyBuffer,
            UInt32 PropertyBufferSize,
            [In, Out] ref UInt32 RequiredSize);

        /// <summary>
        /// Configuration Manager calls return their status code directly, not through the last
        /// error, so the scan compares the result with CR_SUCCESS.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        static extern int CM_Get_DevNode_Status(
            ref Int32 pulStatus, ref Int32 pulProblemNumber, UInt32 dnDevInst, Int32 ulFlags);

        
        public struct COPYDATASTRUCT
        {
            public int dwData;
            public int cbData;
            public uint lpData;
        }

        [DllImport("User32.dll")]
        extern static int SendMessage(int hWnd, int Msg, int wParam, ref COPYDATASTRUCT lParam);
        [DllImport("user32.dll")]
        static extern int FindWindow(string lpClassName, string lpWindowName);
        /// <summary>
        /// Copies the value, or def when the key is absent, into retStr up to bufferSize characters
        /// and returns the count copied.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        //读INI文件
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retStr, int bufferSize, string filePath);

        [DllImport("DataAddress.dll")]
        static extern UInt32 DataAddress(IntPtr data1);

        /// <summary>
        /// Resolves a device instance ID string into a devnode handle written to DevInst, with the
        /// status as the return value.
        /// </summary>
        [DllImport("cfgmgr32.dll")]
        public static extern uint CM_Locate_DevNode(ref uint DevInst, string pDeviceID, uint Flags);

        [DllImport("cfgmgr32.dll", SetLastError = true)]
        public static extern uint CM_Reenumerate_DevNode(UInt32 DevInst, UInt32 Flags);

        [DllImport("CfgMgr32.dll", SetLastError = true)]
        public static extern int CM_Disable_DevNode(UInt32 dnDevInst, UInt32 ulFlags);

        [DllImport("CfgMgr32.dll", SetLastError = true)]
        public static extern int CM_Enable_DevNode(UInt32 dnDevInst, UInt32 ulFlags);

        /// <summary>
        /// Returns an open registry key handle for the device, which must be released with
        /// RegCloseKey.
        /// </summary>
        [DllImport("Setupapi", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr SetupDiOpenDevRegKey(IntPtr hDeviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint scope, uint hwProfile, uint parameterRegistryValueKind, uint samDesired);

        /// <summary>
        /// lpcbData goes in as the size of lpData and comes back as the number of bytes written or
        /// needed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int RegQueryValueEx(IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, byte[] lpData, ref uint lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern int RegCloseKey(IntPtr hKey);

        // class guid list: http://msdn.microsoft.com/en-us/library/windows/hardware/ff553426(v=vs.85).aspx
        private static Guid ComPort = new Guid("4d36e978-e325-11ce-bfc1-08002be10318");
        private static Guid USB = new Guid("36fc9e60-c465-11cf-8056-444553540000");
        private static Guid Sensor = new Guid("5175d334-c371-4806-b3ba-71fd53c9258d");
        private static Guid Net = new Guid("4D36E972-E325-11CE-BFC1-08002BE10318");
        private static Guid CDROM = new Guid("4D36E965-E325-11CE-BFC1-08002BE10318");
        private static Guid DiskDrive = new Guid("4D36E967-E325-11CE-BFC1-08002BE10318");
        private static Guid Display = new Guid("4D36E968-E325-11CE-BFC1-08002BE10318");
        private static Guid FDC = new Guid("4D36E969-E325-11CE-BFC1-08002BE10318");
        private static Guid FloppyDisk = new Guid("4D36E980-E325-11CE-BFC1-08002BE10318");
        private static Guid HDC = new Guid("4D36E96A-E325-11CE-BFC1-08002BE10318");
        private static Guid HIDClass = new Guid("745a17a0-74d3-11d0-b6fe-00a0c90f57da");
        private static Guid IEEE1394 = new Guid("6BDD1FC1-810F-11D0-BEC7-08002BE2092F");
        private static Guid Image = new Guid("6BDD1FC6-810F-11D0-BEC7-08002BE2092F");
        private static Guid Keyboard = new Guid("4D36E96B-E325-11CE-BFC1-08002BE10318");
        private static Guid Modem = new Guid("4D36E96D-E325-11CE-BFC1-08002BE10318");
        private static Guid Mouse = new Guid("4D36E96F-E325-11CE-BFC1-08002BE10318");
        private static Guid Media = new Guid("4D36E96C-E325-11CE-BFC1-08002BE10318");
        /// <summary>
        /// Guid parsing ignores letter case, so this value equals ComPort above even though the two
        /// strings differ in case.
        /// </summary>
        private static Guid Ports = new Guid("4D36E978-E325-11CE-BFC1-08002BE10318");
        private static Guid SCSIAdapter = new Guid("4D36E97B-E325-11CE-BFC1-08002BE10318");
        /// <summary>
        /// This is the one class GUID the device scan compares against.
        /// </summary>
        private static Guid SystemGuid = new Guid("4D36E97D-E325-11CE-BFC1-08002BE10318");
        private static Guid MTD = new Guid("4D36E970-E325-11CE-BFC1-08002BE10318");
        private static Guid SoftwareDevices = new Guid("62F9C741-B25A-46CE-B54C-9BCCCE08B6F2");
        private static Guid UCM = new Guid("e6f1aa1c-7f3b-4473-b2e8-c97d8ac71d53"); // USB Type-C USB Connector Manager
        private static Guid Software_Component = new Guid("5c4c3332-344d-483c-8739-259e934c9cc8");
        private static Guid Bluetooth = new Guid("e0cbf06c-cd8b-4647-bb8a-263b43f0f974");
        private static Guid Firmware = new Guid("f2e7dd72-6468-4e36-b6f1-6488f42c1b52");
        private static Guid Biometric = new Guid("53D29EF7-377C-4D14-864B-EB3A85769359");
        private static Guid Camera = new Guid("ca3e7ab9-b4c3-4ae6-8251-579ef933890f");

        /// <summary>
        /// A lasterror of -1 means the saved Win32 error is read instead. CheckError("x", 5) throws
        /// with "Code 5", while CheckError("x", 0) or a zero saved error returns quietly. The
        /// message text is the same whatever call failed.
        /// </summary>
        private static void CheckError(string message, int lasterror = -1)
        {
            int errorCode = lasterror == -1 ? Marshal.GetLastWin32Error() : lasterror;
            if (errorCode != 0)
                throw new ApplicationException(
                    string.Format("Error disabling hardware device (Code {0}): {1}", errorCode, message));
        }

        /// <summary>
        /// Reads one registry property of a device as UTF-16 text into a 512-byte buffer, grown to
        /// the size the call asks for when the value is longer. Returns null when the device has
        /// no such property. Throws through CheckError for any other nonzero last error.
        /// </summary>
        private static string GetStringPropertyForDevice(IntPtr info, SP_DEVINFO_DATA devdata, uint propId)
        {
            uint proptype;
            IntPtr dataBuffer = IntPtr.Zero;
            try
            {
                // 512 bytes covers most values in one call, and only a longer value takes the
                // second pass.
                uint dataSize = 512;
                dataBuffer = Marshal.AllocHGlobal((int)dataSize);
                uint outsize = 0;
                if (!SetupDiGetDeviceRegistryPropertyW(info, ref devdata,
                    propId, out proptype, dataBuffer, dataSize, ref outsize) && outsize > dataSize)
                {
                    // A longer value fails the call and reports the size it needs: read it again.
                    dataSize = outsize;
                    // ReAllocHGlobal can move the block, so the new pointer replaces dataBuffer
                    // and the finally block frees the current allocation.
                    dataBuffer = Marshal.ReAllocHGlobal(dataBuffer, (IntPtr)dataSize);
                    SetupDiGetDeviceRegistryPropertyW(info, ref devdata,
                        propId, out proptype, dataBuffer, dataSize, ref outsize);
                }
                // Only the outsize bytes the call reported are copied, not the whole buffer.
                byte[] bytes = new byte[outsize];
                Marshal.Copy(dataBuffer, bytes, 0, (int)outsize);
                // This reads the error saved by the last SetLastError call, the property read,
                // because Marshal.Copy does not change it.
                int err = Marshal.GetLastWin32Error();
                if (err == ERROR_INVALID_DATA)
                    return null;
                CheckError("SetupDiGetDeviceProperty", err);
                // The bytes are decoded as UTF-16LE, and any null separators between strings in a
                // multi-string value stay in the result as '\0' characters.
                return Encoding.Unicode.GetString(bytes);
            }
            finally
            {
                if (dataBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(dataBuffer);
            }
        }

        

        /// <summary>
        /// Once set by a matching device it stays true for the rest of the process, because no
        /// shown code clears it.
        /// </summary>
        public static Boolean isstExist = false;
        /// <summary>
        /// True enables each matching device. False disables it persistently across reboots.
        /// </summary>
        public static void SetIntelSmartSoundOED(Boolean bIsEnable)
        {
            Guid guid = System.Guid.Empty;
            var info = IntPtr.Zero;
            try
            {
                // With DIGCF_ALLCLASSES the empty class GUID is ignored, and devices of every
                // class are returned. Because DIGCF_PRESENT is absent, devices that are not
                // currently present are returned too.
                info = SetupDiGetClassDevsW(ref guid,
                    null, IntPtr.Zero, DIGCF_ALLCLASSES);
                CheckError("SetupDiGetClassDevs");

                uint i = 0;
                string hardwareIds;

                SP_DEVINFO_DATA devdata = new SP_DEVINFO_DATA();
                // The size is set once before the loop, and the same structure is reused for every
                // index.
                devdata.cbSize = (uint)Marshal.SizeOf(devdata);

                while (true)
                {
                    // The loop ends only when the saved error reads ERROR_NO_MORE_ITEMS. The bool
                    // result is not checked.
                    SetupDiEnumDeviceInfo(info, i, out devdata);
                    int err = Marshal.GetLastWin32Error();
                    if (err == ERROR_NO_MORE_ITEMS)
                        break;
                    // The value is cleared for each device so that one from a previous device
                    // cannot be matched again.
                    hardwareIds = "";

                    if (devdata.classGuid.Equals(SystemGuid))
                    {
                        // Property 1 is read as one string, so the Contains checks below search
                        // all of its IDs joined together.
                        hardwareIds = GetStringPropertyForDevice(info, devdata, 1);
                        // Lowercasing makes both matches case-insensitive. For example,
                        // "PCI\VEN_8086&DEV_0222" lowercases to text containing both substrings,
                        // so it matches. A null from a missing property skips the device.
                        if (hardwareIds != null && hardwareIds.ToLower().Contains("ven_8086") && hardwareIds.ToLower().Contains("dev_0222"))
                        {
                            isstExist = true;
                            Int32 DevState = 0;
                            Int32 ProblemNum = 0;
                            // The status query acts only as a gate: DevState and ProblemNum are
                            // filled in but never inspected.
                            int iret = CM_Get_DevNode_Status(ref DevState, ref ProblemNum, devdata.devInst, 0);
                            if (iret == CR_SUCCESS)
                            {
                                if (bIsEnable)
                                    CM_Enable_DevNode(devdata.devInst, 0);
                                else
                                {
                                    // The disable is sent three times, 100 ms apart, and none of
                                    // the return codes are checked.
                                    CM_Disable_DevNode(devdata.devInst, CM_DISABLE_PERSIST);
                                    System.Threading.Thread.Sleep(100);
                                    CM_Disable_DevNode(devdata.devInst, CM_DISABLE_PERSIST);
                                    System.Threading.Thread.Sleep(100);
                                    CM_Disable_DevNode(devdata.devInst, CM_DISABLE_PERSIST);
                                }
                            }
                        }
                    }
                    // The index advances for every device, matched or not, because
                    // SetupDiEnumDeviceInfo addresses devices by position.
                    ++i;
                }
            }
            finally
            {
                // Any exception, including one from CheckError, ends the whole pass and reaches
                // the caller. Devices after the failing one are not visited.
                // The device list is released whether the loop ends normally or by exception.
                if (info != IntPtr.Zero)
                    SetupDiDestroyDeviceInfoList(info);
            }
        }

        /// <summary>
        /// Takes the name of an installed OEM INF file, and Flags can force deletion while devices
        /// still use it.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern bool SetupUninstallOEMInf(
            string InfFileName, 
            SetupUOInfFlags Flags, 
            IntPtr Reserved
        );

        /// <summary>
        /// The values are passed through unchanged as the native flags argument.
        /// </summary>
        private enum SetupUOInfFlags : uint
        {
            NONE = 0x0,
            SUOI_FORCEDELETE = 0x1
        }

        /// <summary>
        /// Windows Forms requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            // Only the first argument is checked, by a case-insensitive substring match, so
            // "/RunOnce" matches. It enables the matched devices and exits without showing a
            // window.
            if (args.Length != 0 && args[0].ToLower().Contains("runonce"))
            {
                SetIntelSmartSoundOED(true);
                return;
            }
           
            // These two calls must run before any form is created, or the settings have no effect.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Run blocks until Form1 closes, after which Main returns.
            Application.Run(new Form1());
        }
    }
}
