/*
 * Gathers facts about the machine (OS version and bitness, CPU, memory, drive, BIOS and system
 * identity) from WMI, the registry and Environment, and caches them in static fields. Every cached
 * property getter calls CheckEnvironment on its first read, so the cache fills only once. The same
 * static class also handles several other jobs: single-instance startup checks with named global
 * mutexes, a low-level keyboard hook whose combinations live in two shared collections, and hiding
 * the taskbar while remembering its earlier auto-hide state. It also picks a device id, finds
 * installed apps from Start menu shortcuts and uninstall registry entries, and writes an optional
 * startup log. The host must assign AppName and AppCurrent (and, for some calls, AppVersion or
 * AppGuid) before any method that runs CheckRequiredVariables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Globalization;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.DirectoryServices;
using System.Drawing;

namespace ElriBex
{
    public class ZaltefenWindowsEnvironment : ZaltefenBaseClass
    {
        /// <summary>
        /// The host's WPF Application. CheckRequiredVariables throws while it is null, and the
        /// single-instance and output-directory paths call its Shutdown to end the process.
        /// </summary>
        public static Application AppCurrent = null;
        /// <summary>
        /// Other products whose running instance the user is asked to close at startup. Only
        /// entries whose IDisGUID is set take part, and their ID becomes a mutex name.
        /// </summary>
        public static List<InstalledApp> AltApps = new List<InstalledApp>();
        /// <summary>
        /// Base of this app's global mutex name. When UserGuid is non-empty it is appended after a
        /// hyphen, so each user gets a separate instance lock.
        /// </summary>
        public static string AppGuid = null;
        public static string AppName = null;
        public static string AppVersion = null;
        /// <summary>
        /// Set at the end of CheckEnvironment. Every cached getter tests it, so the WMI and
        /// registry queries run only on the first read. It is public, so setting it back to false
        /// makes the next getter query again.
        /// </summary>
        public static bool EnvironmentChecked = false;
        /// <summary>
        /// Each entry is used as a mutex name exactly as given, without the Global\{...} wrapping
        /// applied to AppGuid and AltApps ids.
        /// </summary>
        public static List<string> OldAppGuids = new List<string>();
        public static string UserGuid = null;
        /// <summary>
        /// Gates every startup.log write and the detailed process dump. When it is true,
        /// CheckRequiredVariables with the Startup reason also requires AppGuid.
        /// </summary>
        public static bool LogStartup = false;
        /// <summary>
        /// Placeholder text firmware leaves in unset fields. Manufacturer or serial values equal to
        /// it (compared after ToUpper) are treated as missing and never become a device id.
        /// </summary>
        private const string DEFAULTTOBEFILLEDBYOEMMESSAGE = "TO BE FILLED BY O.E.M.";

        /// <summary>
        /// Values mirror the WMI Win32_Battery BatteryStatus codes, so the raw value casts straight
        /// to this enum. The ushort base type matches the boxed uint16 that WMI returns, which
        /// Enum.IsDefined needs so it does not reject the value for a type mismatch.
        /// </summary>
        public enum BatteryStatuses : ushort
        {
            Unknown = 0,
            Discharging = 1,
            AcConnected = 2,
            FullyCharged = 3,
            Low = 4,
            Critical = 5,
            Charging = 6,
            ChargingAndHigh = 7,
            ChargingAndLow = 8,
            ChargingAndCritical = 9,
            Undefined = 10,
            PartiallyCharged = 11
        }

        /// <summary>
        /// Chooses which extra static values CheckRequiredVariables demands on top of AppName and
        /// AppCurrent.
        /// </summary>
        private enum CheckVariablesReasonType
        {
            General = 0, //appname must be set, appcurrent must be set
            GenerateStats = 1, //appversion must be set
            Startup = 2 //appguid, must be set if logstartup
        }

        /// <summary>
        /// CheckEnvironment only ever assigns X86. GetUpdateStats sends the numeric value, so X86
        /// is reported as "7".
        /// </summary>
        public enum CpuTypes
        {
            MC680x0 = 6,
            X86 = 7,
            MC98000 = 10,
            HPPA = 11,
            ARM = 12,
            MC88000 = 13,
            SPARC = 14,
            I860 = 15,
            POWERPC = 18,
        }

        /// <summary>
        /// Tags which source GetDeviceId used. The sources are tried in declaration order, and
        /// Undefined means none gave a usable value.
        /// </summary>
        public enum DeviceIdType
        {
            Undefined = 0,
            ProductId = 1,
            BiosManufacturerAndSerial = 2,
            CpuManufacturerAndSerial = 3
        }

        /// <summary>
        /// Receives the keys of the intercepted press: the main key first, then any held modifiers,
        /// as collected in KeyboardInterceptingProc.
        /// </summary>
        public delegate void KeyboardInterceptCallback(List<System.Windows.Forms.Keys> keys);

        public enum TaskbarPosition
        {
            Bottom = 0,
            Left = 1,
            Top = 2,
            Right = 3
        }

        /// <summary>
        /// Ordered from oldest to newest release. CheckOsVersionMeetsMinimum maps each member to a
        /// major/minor version pair.
        /// </summary>
        public enum WindowsVersions
        {
            TwoThousand = 0,
            XP = 1,
            Vista = 2,
            Seven = 3,
            Eight = 4,
            EightPointOne = 5,
            Ten = 6
        }

        /// <summary>
        /// Kept in a static field so the mutex acquired in CheckForOtherOpenInstances stays
        /// referenced and owned for the life of the process, not just for that call.
        /// </summary>
        private static Mutex AppMutex = null;
        /// <summary>
        /// Free space in decimal gigabytes. It stays -1 when no drive matches the base directory or
        /// the drive reports zero free bytes.
        /// </summary>
        private static double _AvailableDriveCapacity = -1;
        private static string _BiosManufacturerAndSerial = null;
        private static string _CpuManufacturerAndSerial = null;
        private static uint _CpuSpeed = 0;
        private static CpuTypes _CpuType;
        private static string _CurrentDirectory = null;
        /// <summary>
        /// Total size in decimal gigabytes, with -1 as the same not-found marker as the available
        /// capacity.
        /// </summary>
        private static double _DriveCapacity = -1;
        private static bool _Is64BitOs = false;
        private static bool _Is64BitProcess = false;
        /// <summary>
        /// Null until ShowTaskbar finds the tray window at least once; after that it holds the last
        /// state ShowTaskbar applied.
        /// </summary>
        private static bool? IsTaskbarHidden = null;
        /// <summary>
        /// Total physical memory in binary gigabytes. This unit differs from the decimal gigabytes
        /// used for the drive fields.
        /// </summary>
        private static double _Memory = 0;
        private static int _NumberOfProcessorCores = 0;
        private static OperatingSystem _OsVersion;
        private static string _RegisteredOrganization = null;
        /// <summary>
        /// Handle returned by SetWindowsHookEx. It is zero whenever no hook is installed and is
        /// passed back to UnhookWindowsHookEx.
        /// </summary>
        private static int KeyboardInterceptingId = 0;
        private static string _SystemManufacturer = "";
        private static string _SystemModel = "";
        private static string StartupLogFilePath = null;
        /// <summary>
        /// Null means the taskbar's auto-hide setting has not been captured. It is captured on the
        /// first hide and cleared on show, so a later hide reads the setting again instead of
        /// seeing the app's own change.
        /// </summary>
        private static bool? WasTaskbarAlreadyAutoHidden = null;

        /// <summary>
        /// Maps combination names to optional callbacks. Names are upper-cased key names joined
        /// with "+", for example "CONTROL+ALT+F4". It is null whenever no combination is registered
        /// and the hook is removed.
        /// </summary>
        private static Dictionary<string, KeyboardInterceptCallback> KeyboardIntercepts = null;
        /// <summary>
        /// Flat list of every key in every registered combination, duplicates included. The hook
        /// tests membership here before it builds a name to look up.
        /// </summary>
        private static List<System.Windows.Forms.Keys> KeyboardInterceptsList = null;
        /// <summary>
        /// Cached by GetDefaultOutputFileDirectory. GetStartupLogLocation combines it with
        /// "startup.log", so that method must have run before the startup log is used.
        /// </summary>
        private static string DefaultOutputFileDirectory;
        /// <summary>
        /// Holds the delegate handed to SetWindowsHookEx. It is created once and reused each time
        /// the hook is enabled again.
        /// </summary>
        private static Win32.KeyboardProcDelegate KeyboardInterceptCallbackInstance;

        /// <summary>
        /// Like every cached getter here, it runs CheckEnvironment on first access and then returns
        /// the stored field without querying again.
        /// </summary>
        public static double AvailableDriveCapacity
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _AvailableDriveCapacity;
            }
        }

        public static string BiosManufacturerAndSerial
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _BiosManufacturerAndSerial;
            }
        }

        public static string CpuManufacturerAndSerial
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _CpuManufacturerAndSerial;
            }
        }

        public static uint CpuSpeed
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _CpuSpeed;
            }
        }

        public static CpuTypes CpuType
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _CpuType;
            }
        }

        public static string CurrentDirectory
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _CurrentDirectory;
            }
        }

        public static double DriveCapacity
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _DriveCapacity;
            }
        }

        public static bool Is64BitOs
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _Is64BitOs;
            }
        }

        public static bool Is64BitProcess
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _Is64BitProcess;
            }
        }

        /// <summary>
        /// Unlike the cached properties, it reads the registry again on every access, so it follows
        /// tablet-mode switches while the app runs.
        /// </summary>
        public static bool IsInTabletMode
        {
            get
            {
                return CheckTabletMode();
            }
        }

        public static double Memory
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _Memory;
            }
        }

        public static int NumberOfProcessorCores
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _NumberOfProcessorCores;
            }
        }

        public static OperatingSystem OsVersion
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _OsVersion;
            }
        }

        /// <summary>
        /// Maps the reported major/minor version to a name. For example, 6.1 gives "Windows 7" and
        /// 5.1 gives "Windows XP". Any pair not listed, such as 6.4 or major 7, gives "Unknown".
        /// Reading OsVersion fills the environment cache if needed.
        /// </summary>
        public static string OsVersionDescription
        {
            get
            {
                switch (OsVersion.Version.Major)
                {
                    case 10:
                        return "Windows 10";
                    case 6: // see https://docs.microsoft.com/en-us/windows/desktop/sysinfo/operating-system-version
                        switch (OsVersion.Version.Minor)
                        {
                            case 0: 
                                return "Windows Vista";
                            case 1:
                                return "Windows 7";
                            case 2:
                                return "Windows 8";
                            case 3:
                                return "Windows 8.1";
                            default:
                                return "Unknown";
                        } 
                    case 5: // see https://docs.microsoft.com/en-us/windows/desktop/sysinfo/operating-system-version
                        switch (OsVersion.Version.Minor)
                        {
                            case 0:
                                return "Windows 2000";
                            case 1:
                                return "Windows XP";
                            default:
                                return "Unknown";
                        }                    
                    default:
                        return "Unknown";
                }
            }
        }

        public static string RegisteredOrganization
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _RegisteredOrganization;
            }
        }

        public static string SystemManufacturer
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _SystemManufacturer;
            }
        }

        public static string SystemModel
        {
            get
            {
                if (!EnvironmentChecked) { CheckEnvironment(); }
                return _SystemModel;
            }
        }

        /// <summary>
        /// Registers a combination with no callback. Matching presses are still swallowed by the
        /// hook; nothing is notified.
        /// </summary>
        public static void AddKeyboardIntercept(params System.Windows.Forms.Keys[] keys)
        {
            AddKeyboardIntercept(null, keys);
        }

        /// <summary>
        /// The first registration creates both collections and installs the hook. The name joins
        /// the upper-cased key names in the given order, and the hook builds names with modifiers
        /// first in Capital, Shift, Control, Alt order and the main key last. So (Control, Alt, F4)
        /// registers "CONTROL+ALT+F4", which the hook produces when Ctrl and Alt are held and F4 is
        /// pressed. An empty or null key array does nothing.
        /// </summary>
        public static void AddKeyboardIntercept(KeyboardInterceptCallback callback, params System.Windows.Forms.Keys[] keys)
        {
            if (keys == null || keys.Length == 0) { return; }
            if (KeyboardIntercepts == null) 
            {
                KeyboardIntercepts = new Dictionary<string, KeyboardInterceptCallback>();
                KeyboardInterceptsList = new List<System.Windows.Forms.Keys>();
                EnableKeyboardIntercepting(true);
            }

            string key = keys[0].ToString().ToUpper();
            for (int i = 1; i < keys.Length; i++)
            {
                key += "+" + keys[i].ToString().ToUpper();
            }

            // A repeat registration first removes the old entry and one copy of each of its keys,
            // so re-adding a combination swaps the callback without piling up duplicate keys in
            // the list.
            if (KeyboardIntercepts.ContainsKey(key))
            {
                KeyboardIntercepts.Remove(key);
                foreach (var k in keys)
                {
                    KeyboardInterceptsList.Remove(k);
                }
            }

            KeyboardIntercepts.Add(key, callback);
            foreach (var k in keys)
            {
                KeyboardInterceptsList.Add(k);
            }
        }

        /// <summary>
        /// Same as the overload below, with the display count discarded.
        /// </summary>
        public static void CheckDisplaySizes(out double maxScreenTop, out double maxScreenBottom, out double maxScreenLeft, out double maxScreenRight, out TaskbarPosition taskbarPosition, out double taskbarSize)
        {
            int count = 0;
            CheckDisplaySizes(out maxScreenTop, out maxScreenBottom, out maxScreenLeft, out maxScreenRight, out taskbarPosition, out taskbarSize, out count);
        }

        /// <summary>
        /// Builds the bounding box of all screens in WinForms pixel coordinates. The accumulators
        /// start at 0, so the box always contains the origin. For example, a 1920x1080 primary at
        /// 0,0 and a second screen spanning -1920 to 0 give left -1920, right 1920, top 0 and
        /// bottom 1080.
        /// </summary>
        public static void CheckDisplaySizes(out double maxScreenTop, out double maxScreenBottom, out double maxScreenLeft, out double maxScreenRight, out TaskbarPosition taskbarPosition, out double taskbarSize, out int displayCount)
        {
            double screenTop = 0;
            double screenBottom = 0;
            double screenLeft = 0;
            double screenRight = 0;
            List<System.Windows.Forms.Screen> screens = System.Windows.Forms.Screen.AllScreens.ToList();
            displayCount = screens.Count;

            foreach (var screen in screens)
            {
                if (screen.Bounds.Top < screenTop) { screenTop = screen.Bounds.Top; }
                if (screen.Bounds.Bottom > screenBottom) { screenBottom = screen.Bounds.Bottom; }
                if (screen.Bounds.Left < screenLeft) { screenLeft = screen.Bounds.Left; }
                if (screen.Bounds.Right > screenRight) { screenRight = screen.Bounds.Right; }
            }

            maxScreenTop = screenTop;
            maxScreenBottom = screenBottom;
            maxScreenLeft = screenLeft;
            maxScreenRight = screenRight;

            // The taskbar side is inferred from which edge of the primary screen's working area
            // differs from its bounds, checked in the order left, top, right. Bottom is the
            // fallback, which also covers a taskbar that reserves no space.
            TaskbarPosition p = TaskbarPosition.Bottom;
            double t = 0;
            if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Left != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left)
            {
                p = TaskbarPosition.Left;
            }
            else if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Top != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top)
            {
                p = TaskbarPosition.Top;
            }
            else if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Right != System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right)
            {
                p = TaskbarPosition.Right;
            }

            // Size is the reserved thickness along the taskbar's axis. For example, 1080 bounds
            // height minus 1040 working height gives 40 for a bottom or top bar.
            if (p == TaskbarPosition.Bottom || p == TaskbarPosition.Top)
            {
                t = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
            }
            else
            {
                t = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            }
            taskbarPosition = p;
            taskbarSize = t;
        }

        /// <summary>
        /// Fills every cached field in one pass. Each data source sits in its own try block, so one
        /// failing query is logged and leaves only its own fields at their defaults while the rest
        /// still fill. EnvironmentChecked is set last, so later getters skip this work.
        /// </summary>
        private static void CheckEnvironment()
        {
            if (EnvironmentChecked) { return; }

            try
            {
                _OsVersion = System.Environment.OSVersion;
                _Is64BitOs = System.Environment.Is64BitOperatingSystem;
                _Is64BitProcess = System.Environment.Is64BitProcess;
                _NumberOfProcessorCores = System.Environment.ProcessorCount;
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (version, bitness, processor cores).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
            
            try
            {
                _CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (current directory).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
            
            try
            {
                // WMI Win32_Processor is enumerated per processor instance. Speed comes from the
                // first instance that yields one, and the manufacturer:serial pair from the first
                // instance where both parts are usable; the break then stops the scan.
                ManagementClass processor = new ManagementClass("Win32_Processor");
                if (processor != null)
                {
                    foreach (ManagementObject obj in processor.GetInstances())
                    {
                        if (_CpuSpeed == 0)
                        {
                            try
                            {
                                // CurrentClockSpeed arrives as a boxed uint32 in MHz, so the
                                // direct unboxing cast works. It stays 0 if every instance fails,
                                // and GetUpdateStats then reports "0".
                                _CpuSpeed = (uint)obj["CurrentClockSpeed"];
                            }
                            catch (Exception ex)
                            {
                                JalriLixLogger.WriteLine("Exception getting cpu speed: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                            }
                        }

                        try
                        {
                            // A missing property makes ToString throw. The catch logs it and
                            // breaks, so later processors are not examined for a serial.
                            String cpuManufacturerName = obj["Manufacturer"].ToString();
                            if (String.IsNullOrWhiteSpace(cpuManufacturerName) == false && cpuManufacturerName.ToUpper() != ZaltefenWindowsEnvironment.DEFAULTTOBEFILLEDBYOEMMESSAGE)
                            {
                                String cpuSerialNumber = obj["SerialNumber"].ToString();
                                if (String.IsNullOrWhiteSpace(cpuSerialNumber) == false && cpuSerialNumber.ToUpper() != ZaltefenWindowsEnvironment.DEFAULTTOBEFILLEDBYOEMMESSAGE)
                                {
                                    _CpuManufacturerAndSerial = cpuManufacturerName + ":" + cpuSerialNumber;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            JalriLixLogger.WriteLine("Exception getting cpu manufacturer and serial: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                            break;
                        }
                    }

                    processor.Dispose();
                }

            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (cpu speed).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
            
            try
            {
                // Only the first Win32_ComputerSystem instance is read. Both branches of the model
                // step break, whether the model read works or not.
                ManagementClass computerSystem = new ManagementClass("Win32_ComputerSystem");
                if (computerSystem != null)
                {
                    foreach (ManagementObject obj in computerSystem.GetInstances())
                    {
                        try
                        {
                            _SystemManufacturer = obj["Manufacturer"].ToString();
                        }
                        catch (Exception ex)
                        {
                            JalriLixLogger.WriteLine("Exception getting system manufacturer: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                        }
                      
                        try
                        {
                            _SystemModel = obj["Model"].ToString();
                            break;
                        }
                        catch (Exception ex)
                        {
                            JalriLixLogger.WriteLine("Exception getting system model: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                            break;
                        }                        
                    }

                    computerSystem.Dispose();
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (manufacturer/model).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
            
            _CpuType = CpuTypes.X86;
            // The drive whose root name (for example "C:\") appears in the lower-cased base
            // directory supplies the capacities. If several drives match, the last one enumerated
            // overwrites the earlier values.
            if (string.IsNullOrEmpty(_CurrentDirectory) == false) 
            {
                foreach (var drive in System.IO.DriveInfo.GetDrives())
                {
                    if (string.IsNullOrEmpty(drive.Name) == false && _CurrentDirectory.ToLower().Contains(drive.Name.ToLower()))
                    {
                        long driveSizeBytes = drive.TotalSize;
                        if (driveSizeBytes > 0)
                        {
                            // Decimal conversion: 500,107,862,016 bytes becomes about 500.1 GB.
                            _DriveCapacity = driveSizeBytes / 1000000000d; //bytes to GB
                        }
                        long freeDriveSize = drive.TotalFreeSpace;
                        if (freeDriveSize > 0)
                        {
                            _AvailableDriveCapacity = freeDriveSize / 1000000000d; //bytes to GB
                        }
                    }
                }
            }

            try
            {
                _RegisteredOrganization = ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "RegisteredOrganization");
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (registered organization).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
            
            try
            {
                Win32.MEMORYSTATUSEX statex = new Win32.MEMORYSTATUSEX();
                if (Win32.GlobalMemoryStatusEx(statex))
                {
                    // Binary conversion: 17,179,869,184 bytes divided by 1024 three times gives
                    // 16.0.
                    _Memory = statex.ullTotalPhys/1024.0/1024.0/1024.0;
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (memory).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }

            try
            {
                // Win32_BIOS is scanned with the same manufacturer-and-serial rules and early
                // break as the processor scan above.
                ManagementClass baseBoard = new ManagementClass("Win32_BIOS");
                if (baseBoard != null)
                {
                    foreach (ManagementObject obj in baseBoard.GetInstances())
                    {
                        try
                        {
                            String biosManufacturerName = obj["Manufacturer"].ToString();
                            if (String.IsNullOrWhiteSpace(biosManufacturerName) == false && biosManufacturerName.ToUpper() != ZaltefenWindowsEnvironment.DEFAULTTOBEFILLEDBYOEMMESSAGE)
                            {
                                String biosSerialNumber = obj["SerialNumber"].ToString();
                                if (String.IsNullOrWhiteSpace(biosSerialNumber) == false && biosSerialNumber.ToUpper() != ZaltefenWindowsEnvironment.DEFAULTTOBEFILLEDBYOEMMESSAGE)
                                {
                                    _BiosManufacturerAndSerial = biosManufacturerName + ":" + biosSerialNumber;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            JalriLixLogger.WriteLine("Exception getting bios manufacturer and serial: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                            break;
                        }
                    }

                    baseBoard.Dispose();
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to retrieve OS info (bios manufacturer/serial).  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }

            EnvironmentChecked = true;
        }

        /// <summary>
        /// Returns true when it has started shutting the app down, and false when startup should go
        /// on. First it offers to close any running alternate product. Then it takes this app's own
        /// global mutex, and only if that succeeds does it probe the old GUIDs.
        /// </summary>
        public static bool CheckForOtherOpenInstances()
        {
            if (!CheckRequiredVariables(CheckVariablesReasonType.Startup)) { return false; }

            if (AltApps != null && AltApps.Count > 0)
            {
                StartupLogWriteLine("   checking for alternate variants (and previous versions of products)");

                bool shouldShutdown = false;
                foreach (var altApp in AltApps)
                {
                    if (altApp.IDisGUID)
                    {
                        string mutexIdA = altApp.ID;
                        // The app's own GUID is skipped here because the second phase checks it.
                        if (mutexIdA != AppGuid)
                        {
                            if (!string.IsNullOrEmpty(UserGuid))
                            {
                                mutexIdA = mutexIdA + "-" + UserGuid;
                            }

                            bool createdNewA = false;
                            // The doubled braces in the format produce literal braces. For
                            // example, id "abc" with UserGuid "u1" gives Global\{abc-u1}. The
                            // Global prefix puts the name in the namespace shared by all sessions,
                            // so an instance in another session is also found.
                            string mutexNameA = string.Format("Global\\{{{0}}}", mutexIdA);
                            // Grants the Everyone SID full control so that processes running under
                            // other accounts can open the same named mutex instead of failing with
                            // access denied.
                            var allowEveryoneRule = new MutexAccessRule(
                                                          new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                                          MutexRights.FullControl,
                                                          AccessControlType.Allow);
                            var securitySettings = new MutexSecurity();
                            securitySettings.AddAccessRule(allowEveryoneRule);
                            Mutex mutexA = new Mutex(false, mutexNameA, out createdNewA, securitySettings);
                                                        
                            // A zero-timeout wait only probes. It fails only when another process
                            // holds the mutex. When this process gets it, the handle is closed
                            // below because the alternate app's lock is never meant to be kept.
                            if (!mutexA.WaitOne(TimeSpan.Zero, false))
                            {
                                StartupLogWriteLine("   found another instance (alt mutex)");                                

                                // OK kills every process with the alternate app's ProcessName and
                                // the loop goes on. Cancel records that this app must shut down
                                // and stops checking the remaining alternates.
                                if (MessageBox.Show("Opening " + AppName + " will close " + altApp.Name + ".  Are you sure you would like to open " + AppName + "?", "Close " + altApp.Name + "?", MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.OK)
                                {
                                    foreach (var proc in Process.GetProcessesByName(altApp.ProcessName))
                                    {
                                        proc.Kill();
                                    }

                                    //shutdown and open current
                                }
                                else
                                {
                                    shouldShutdown = true;
                                    LogInfoAboutOtherOpenInstances(mutexA);
                                    break; //user says don't close                                    
                                }
                            }
                            
                            mutexA.Close();
                            mutexA = null;
                        }
                    }
                }
                if (shouldShutdown)
                {
                    ZaltefenWindowsEnvironment.AppCurrent.Shutdown();
                    return true; //user said they don't want to close it
                }
            }

            // This app's own lock. Unlike the alternates, it is created into AppMutex and kept
            // after a successful wait, so a later launch sees it as held.
            bool cleanShutdown = false;
            StartupLogWriteLine("Checking for other open instances of " + AppName);
            StartupLogWriteLine("   appGuid: " + AppGuid);
            StartupLogWriteLine("   userGuid: " + UserGuid);
            string mutexId = AppGuid;
            if (!string.IsNullOrEmpty(UserGuid))
            {
                mutexId = mutexId + "-" + UserGuid;
            }

            string mutexName = string.Format("Global\\{{{0}}}", mutexId);
            StartupLogWriteLine("   mutexId: " + mutexName);
            bool createdNew = false;
            var allowEveryoneRuleA = new MutexAccessRule(
                                          new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                                          MutexRights.FullControl,
                                          AccessControlType.Allow);
            var securitySettingsA = new MutexSecurity();
            securitySettingsA.AddAccessRule(allowEveryoneRuleA);
            AppMutex = new Mutex(false, mutexName, out createdNew, securitySettingsA);            
            StartupLogWriteLine("   created new mutex: " + createdNew.ToString());

            // A failed wait means another instance already owns the mutex under the same name, so
            // this launch ends after forwarding its arguments.
            if (!AppMutex.WaitOne(TimeSpan.Zero, false))
            {
                StartupLogWriteLine("   found another instance");
                cleanShutdown = true;
                LogInfoAboutOtherOpenInstances(AppMutex);
            }
            else if (OldAppGuids != null && OldAppGuids.Count > 0)
            {
                StartupLogWriteLine("   checking for instances using older app guids");
                foreach (string oldApp in OldAppGuids)
                {
                    // Old GUIDs are probed only when the current mutex was acquired. Each is
                    // opened with a request for initial ownership, and a zero wait then fails only
                    // if a process built with that older GUID still holds it.
                    Mutex mutexOld = new Mutex(true, oldApp);
                    if (!mutexOld.WaitOne(TimeSpan.Zero, false))
                    {
                        StartupLogWriteLine("   found another instance (old mutex)");
                        cleanShutdown = true;
                        LogInfoAboutOtherOpenInstances(mutexOld);
                        break;
                    }
                }
            }

            // The command-line arguments are handed to ZaltefenSettings for the running instance
            // before this process shuts down, so a second launch can pass its arguments on instead
            // of opening a new window.
            if (cleanShutdown)
            {
                ZaltefenSettings.PassCommandLineArgsToSingleInstance(Environment.GetCommandLineArgs());
                AppCurrent.Shutdown();
                return true;
            }

            StartupLogWriteLine("   no other open instances found");
            return false;
        }

        /// <summary>
        /// Flags a virtual machine by manufacturer and model: Microsoft Corporation with a model
        /// containing VIRTUAL, a manufacturer containing vmware, or a model of exactly VirtualBox.
        /// The first instance that matches returns true.
        /// </summary>
        public static bool CheckIsVM()
        {
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_ComputerSystem"))
            {
                using (var items = searcher.Get())
                {
                    foreach (var item in items)
                    {
                        string manufacturer = item["Manufacturer"].ToString().ToLower();
                        try
                        {
                            if ((manufacturer == "microsoft corporation" && item["Model"].ToString().ToUpperInvariant().Contains("VIRTUAL"))
                                || manufacturer.Contains("vmware")
                                || item["Model"].ToString() == "VirtualBox")
                            {
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            JalriLixLogger.WriteLine("Unable to check if VM.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// First tries the normal Administrator role check. If that is false on Vista or later, it
        /// reads the token's elevation type, which also catches an administrator running unelevated
        /// under UAC. Any failure in either step counts as not admin.
        /// </summary>
        public static bool CheckIsUserAdmin()
        {
            bool hasAdministrativeRight = false;

            //see http://stackoverflow.com/questions/263092/detect-whether-current-user-is-a-member-of-the-administrators-group
            WindowsIdentity identity = null;
            try
            {
                identity = System.Security.Principal.WindowsIdentity.GetCurrent();
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] Unable to check if user is admin, cannot get current user.  Exception: " + ex.Message);
                return false;
            }

            try
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                hasAdministrativeRight = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] Unable to check if user is admin.  UAC Exception: " + ex.Message);
                hasAdministrativeRight = false; //to be safe
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] Unable to check if user is admin.  Exception: " + ex.Message);
                hasAdministrativeRight = false; //to be safe
            }

            //will be unathorizedaccess if app is elevated because of UAC
            if (!hasAdministrativeRight && CheckOsVersionMeetsMinimum(WindowsVersions.Vista))
            {
                // The token elevation type is a 32-bit value, so the buffer is sized to one Int32.
                // GetTokenInformation writes the required length back into the same variable.
                int dwInfoBufferSize = Marshal.SizeOf(typeof(Int32));
                IntPtr pTokenTypeBuffer = Marshal.AllocHGlobal(dwInfoBufferSize);
                try
                {
                    if (!Win32.GetTokenInformation(identity.Token, Win32.TokenInformationClass.TokenElevationType, pTokenTypeBuffer, dwInfoBufferSize, out dwInfoBufferSize))
                    {
                        Exception winx = Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
                        throw new InvalidOperationException("Couldn't get token information", winx);
                    }
                    Win32.TokenElevationType pTokenType = (Win32.TokenElevationType)Marshal.ReadInt32(pTokenTypeBuffer);
                    // Full means an elevated token. Limited means the filtered token of an account
                    // that can elevate, and both count as admin here. Default means no split
                    // token, so the role check result of false stands.
                    switch (pTokenType)
                    {
                        case Win32.TokenElevationType.TokenElevationTypeDefault:
                            hasAdministrativeRight = false;
                            break;
                        case Win32.TokenElevationType.TokenElevationTypeFull:
                            hasAdministrativeRight = true;
                            break;
                        case Win32.TokenElevationType.TokenElevationTypeLimited:
                            hasAdministrativeRight = true;
                            break;
                        default:
                            hasAdministrativeRight = false;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[UX] [SQWPF] Unable to check if user is admin through token information.  Exception: " + ex.Message);
                    hasAdministrativeRight = false;
                }

                // The unmanaged buffer is freed after the try/catch, so it is released on the
                // failure path too.
                if (pTokenTypeBuffer != IntPtr.Zero) 
                {
                    Marshal.FreeHGlobal(pTokenTypeBuffer);
                }
            }
            if (identity != null)
            {
                identity.Dispose();
            }
            return hasAdministrativeRight;
        }

        public static bool CheckOsVersionMeetsMinimum(WindowsVersions osVersion)
        {
            return CheckOsVersionMeetsMinimum(osVersion, null);
        }

        /// <summary>
        /// Compares the major version first, then the minor version, and checks the service pack
        /// only on an exact major and minor match. For example, asking for Seven (6.1) on 6.2
        /// returns true, while 6.0 returns false. An unmapped enum value leaves 0.0, which every
        /// version passes.
        /// </summary>
        public static bool CheckOsVersionMeetsMinimum(WindowsVersions osVersion, int? servicePackNumber)
        {
            // A requested service pack below 1 is rejected. Null means the service pack is not
            // checked.
            if (servicePackNumber != null && servicePackNumber < 1)
            {
                throw new ArgumentOutOfRangeException("servicePackNumber cannot be less than 1");
            }

            int sqMajorNumber = 0;
            int sqMinorNumber = 0;
            switch (osVersion)
            {
                case WindowsVersions.TwoThousand:
                    sqMajorNumber = 5;
                    sqMinorNumber = 0;
                    break;
                case WindowsVersions.XP:
                    sqMajorNumber = 5;
                    sqMinorNumber = 1;
                    break;
                case WindowsVersions.Vista:
                    sqMajorNumber = 6;
                    sqMinorNumber = 0;
                    break;
                case WindowsVersions.Seven:
                    sqMajorNumber = 6;
                    sqMinorNumber = 1;
                    break;
                case WindowsVersions.Eight:
                    sqMajorNumber = 6;
                    sqMinorNumber = 2;
                    break;
                case WindowsVersions.EightPointOne:
                    sqMajorNumber = 6;
                    sqMinorNumber = 3;
                    break;
                case WindowsVersions.Ten:
                    sqMajorNumber = 10;
                    sqMinorNumber = 0;
                    break;
                default:
                    break;
            }

            if (OsVersion.Version.Major < sqMajorNumber)
            {
                return false;
            }
            else if (OsVersion.Version.Major == sqMajorNumber)
            {
                if (OsVersion.Version.Minor < sqMinorNumber)
                {
                    return false;
                }
                else if (OsVersion.Version.Minor == sqMinorNumber)
                {
                    if (servicePackNumber != null)
                    {
                        // The service pack text is stripped to its number. "Service Pack 1"
                        // becomes "SERVICE PACK 1", then " 1" after the words are removed, then
                        // "1" after Trim, so a request for 1 passes. An empty or non-numeric
                        // result fails.
                        string sp = OsVersion.ServicePack.ToUpper();
                        if (string.IsNullOrEmpty(sp))
                        {
                            return false;
                        }

                        sp = sp.Replace("SERVICE", "");
                        sp = sp.Replace("PACK", "");
                        sp = sp.Trim();

                        int spNumber = 0;
                        if (string.IsNullOrEmpty(sp) || !int.TryParse(sp, out spNumber))
                        {
                            return false;
                        }

                        if (spNumber < servicePackNumber)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// It either throws NotImplementedException for a missing value or returns true. So the
        /// callers' early returns on false are never taken, and a missing value surfaces as an
        /// exception.
        /// </summary>
        private static bool CheckRequiredVariables(CheckVariablesReasonType reasonType)
        {
            //these are required for everything
            if (String.IsNullOrEmpty(AppName))
            {
                throw new NotImplementedException("AppName must be set");
            }
            if (AppCurrent == null)
            {
                throw new NotImplementedException("AppCurrent must be set");
            }            

            //for updatestats
            if (reasonType == CheckVariablesReasonType.GenerateStats)
            {
                if (String.IsNullOrEmpty(AppVersion))
                {
                    throw new NotImplementedException("AppVersion must be set");
                }
            }

            //for startup log
            if (reasonType == CheckVariablesReasonType.Startup)
            {
                if (LogStartup && String.IsNullOrEmpty(AppGuid))
                {
                    throw new NotImplementedException("AppGuid must be set to log startup");
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the shell's TabletMode value. A missing value, or one that
        /// CalviRioExtendedFunctionality.TryParseBool cannot parse, counts as not in tablet mode.
        /// </summary>
        private static bool CheckTabletMode()
        {
            //not sure why this is hkcu, but whatever
            string tabletModeRegistryVal = ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER, @"SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode");
            if (string.IsNullOrEmpty(tabletModeRegistryVal))
            {
                return false;
            }
            bool tabletMode = false;
            if (!CalviRioExtendedFunctionality.TryParseBool(tabletModeRegistryVal, out tabletMode))
            {
                return false;
            }
            return tabletMode;
        }

        /// <summary>
        /// Drops both collections to null so the next AddKeyboardIntercept creates them again and
        /// reinstalls the hook, then removes the current hook.
        /// </summary>
        public static void ClearKeyboardIntercepts()
        {
            if (KeyboardIntercepts == null || KeyboardIntercepts.Count == 0) { return; }

            KeyboardIntercepts.Clear();
            KeyboardIntercepts = null;
            KeyboardInterceptsList.Clear();
            KeyboardInterceptsList = null;

            EnableKeyboardIntercepting(false);
        }

        /// <summary>
        /// Any failure, including a missing log file, is ignored, so this can be called before
        /// anything has been logged.
        /// </summary>
        public static void ClearStartupLog()
        {
            if (!CheckRequiredVariables(CheckVariablesReasonType.Startup)) { return; }
            try
            {
                System.IO.File.Delete(GetStartupLogLocation());
            }
            catch 
            { }
        }

        /// <summary>
        /// Writes the per-user DisableTaskMgr policy value as a string: "1" when enable is false
        /// and "0" when it is true.
        /// </summary>
        public static void EnableCTRLALTDEL(bool enable)
        {
            string ctrlAltDelRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
            string ctrlAltDelDisableValue = "0";
            
            if (!enable)
            {
                ctrlAltDelDisableValue = "1";
            }

            ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, ctrlAltDelRegistryPath, "DisableTaskMgr", ctrlAltDelDisableValue, Microsoft.Win32.RegistryValueKind.String, true);
        }

        /// <summary>
        /// The module handle comes from the entry assembly's first module. If there is no entry
        /// assembly, the method returns without hooking. Thread id 0 makes the low-level hook cover
        /// all input on the desktop. The installing thread must pump messages for the callback to
        /// be called.
        /// </summary>
        private static void EnableKeyboardIntercepting(bool enable)
        {
            // Callback must be saved as a class member to prevent garbage collection
            if (enable)
            {
                Assembly currentAssembly = Assembly.GetEntryAssembly();
                if (currentAssembly == null) { return; }
                IntPtr hInstance = Marshal.GetHINSTANCE(currentAssembly.GetModules()[0]);
                if (KeyboardInterceptCallbackInstance == null)
                {
                    KeyboardInterceptCallbackInstance = KeyboardInterceptingProc;
                }

                KeyboardInterceptingId = Win32.SetWindowsHookEx(13, KeyboardInterceptCallbackInstance, hInstance, 0); //WH_KEYBOARD_LL
            }
            else
            {
                Win32.UnhookWindowsHookEx(KeyboardInterceptingId);
                KeyboardInterceptingId = 0;
            }
        }

        /// <summary>
        /// Reports the first battery's status and charge fraction. Outputs stay Unknown and NaN
        /// when there is no battery or the status is missing or not an enum member. If the charge
        /// cannot be parsed, the status is set but the level stays NaN.
        /// </summary>
        public static void GetBatteryStatusAndLevel(out BatteryStatuses status, out double level)
        {
            status = BatteryStatuses.Unknown;
            level = double.NaN;

            using (ManagementClass batteryInfo = new ManagementClass("Win32_Battery"))
            {
                using (ManagementObjectCollection collection = batteryInfo.GetInstances())
                {
                    if (collection != null && collection.Count > 0)
                    {
                        foreach (ManagementObject b in collection)
                        {
                            PropertyData statusProperty = b.Properties["BatteryStatus"];
                            if (statusProperty == null)
                            {
                                JalriLixLogger.WriteLine("[SQ] Unable to get properties on battery.", JalriLixLogger.JalriLixLoggingLevel.Production);
                                return;
                            }

                            if (statusProperty.Value == null)
                            {
                                JalriLixLogger.WriteLine("[SQ] Unable to get property value on battery.", JalriLixLogger.JalriLixLoggingLevel.Production);
                                return;
                            }

                            if (Enum.IsDefined(typeof(BatteryStatuses), statusProperty.Value) == false)
                            {
                                JalriLixLogger.WriteLine("[SQ] Battery status is not defined in list of statuses.", JalriLixLogger.JalriLixLoggingLevel.Production);
                                return;
                            }

                            if (statusProperty != null && statusProperty.Value != null && Enum.IsDefined(typeof(BatteryStatuses), statusProperty.Value))
                            {
                                status = (BatteryStatuses)statusProperty.Value;

                                double estimatedChargeRemaining = double.NaN;
                                if (!CalviRioExtendedFunctionality.TryParseDouble(b["EstimatedChargeRemaining"], out estimatedChargeRemaining)) { break; }
                                if (double.IsNaN(estimatedChargeRemaining)) { break; }
                                // EstimatedChargeRemaining is a percentage, so 85 becomes 0.85.
                                // Values below 1 are passed through unchanged, so 0 stays 0.
                                if (estimatedChargeRemaining >= 1)
                                {
                                    level = estimatedChargeRemaining / 100; //convert from whole # to decimal
                                }
                                else
                                {
                                    level = estimatedChargeRemaining; //from https://stackoverflow.com/questions/32712803/searching-batterys-state-of-charge-in-the-registry
                                }
                                return;
                            }
                        }
                    }
                    else
                    {
                        JalriLixLogger.WriteLine("[SQ] No batteries detected on this machine.", JalriLixLogger.JalriLixLoggingLevel.Production);
                    }
                }
            }
        }

        /// <summary>
        /// The first directory chosen is cached, so later calls return it whatever useRoamingFolder
        /// says. The path is local or roaming application data plus AppName. If the folder cannot
        /// be created, a message box is shown and the app is shut down, but the path is still
        /// returned.
        /// </summary>
        public static string GetDefaultOutputFileDirectory(bool useRoamingFolder)
        {
            if (!CheckRequiredVariables(CheckVariablesReasonType.General)) { return null; }
            if (!string.IsNullOrEmpty(DefaultOutputFileDirectory))
            {
                return DefaultOutputFileDirectory;
            }
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);
            try
            {
                if (useRoamingFolder)
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
                }
                DefaultOutputFileDirectory = path;
            }
            catch
            { }

            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Unable to create directory to store settings, preferences, and logs.  The application must close.  Exception: " + ex.Message);
                    AppCurrent.Shutdown();
                }
            }

            return path;
        }

        /// <summary>
        /// On a virtual machine the Windows product id is left out, so the id falls back to the
        /// BIOS and then the CPU serial.
        /// </summary>
        public static string GetDeviceId()
        {
            List<DeviceIdType> IgnoreIds = new List<DeviceIdType>();                                            
            if (CheckIsVM())
            {
                IgnoreIds.Add(DeviceIdType.ProductId);
            }
            return GetDeviceId(IgnoreIds);
        }

        public static string GetDeviceId(List<DeviceIdType> deviceIdTypesToIgnore)
        {
            DeviceIdType thrownAway = DeviceIdType.Undefined;
            return GetDeviceId(deviceIdTypesToIgnore, out thrownAway);
        }

        /// <summary>
        /// Tries the product id, then BIOS manufacturer:serial, then CPU manufacturer:serial, and
        /// returns the first non-blank one with its prefix, for example "BIOS-" plus "Maker:SN123".
        /// A null or empty ignore list means every source is tried. The result is null if none is
        /// usable.
        /// </summary>
        public static string GetDeviceId(List<DeviceIdType> deviceIdTypesToIgnore, out DeviceIdType deviceIdType)
        {
            deviceIdType = DeviceIdType.Undefined;

            if (deviceIdTypesToIgnore == null || deviceIdTypesToIgnore.Count < 1 || !deviceIdTypesToIgnore.Contains(DeviceIdType.ProductId))
            {
                string deviceId = GetProductId();
                if (!string.IsNullOrWhiteSpace(deviceId))
                {
                    deviceId = "ProdID-" + deviceId;
                    deviceIdType = DeviceIdType.ProductId;
                    return deviceId;
                }
            }

            if (deviceIdTypesToIgnore == null || deviceIdTypesToIgnore.Count < 1 || !deviceIdTypesToIgnore.Contains(DeviceIdType.BiosManufacturerAndSerial))
            {
                string deviceId = BiosManufacturerAndSerial;

                if (!string.IsNullOrWhiteSpace(deviceId))
                {
                    deviceId = "BIOS-" + deviceId;
                    deviceIdType = DeviceIdType.BiosManufacturerAndSerial;
                    return deviceId;
                }                
            }

            if (deviceIdTypesToIgnore == null || deviceIdTypesToIgnore.Count < 1 || !deviceIdTypesToIgnore.Contains(DeviceIdType.CpuManufacturerAndSerial))
            {
                string deviceId = CpuManufacturerAndSerial;
                if (!string.IsNullOrWhiteSpace(deviceId))
                {
                    deviceId = "CPU-" + deviceId;
                    deviceIdType = DeviceIdType.CpuManufacturerAndSerial;
                    return deviceId;
                }                
            }
            
            return null;
        }

        /// <summary>
        /// Returns null for a local account, meaning an empty domain name or one equal to the
        /// machine name. Otherwise it searches the directory named by USERDNSDOMAIN for the account
        /// name. If the search fails or finds nothing, the user is still returned with only the
        /// name and domain filled.
        /// </summary>
        public static DomainUser GetDomainUser()
        {
            //see http://www.xtremevbtalk.com/showthread.php?t=247300
            string currentUserName = Environment.UserName;
            string domainUserName = Environment.UserDomainName;
            string machineName = Environment.MachineName;
            if (string.IsNullOrEmpty(domainUserName) || domainUserName == machineName)
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [DOMAINUSER] User is local (no domain)");
                return null;
            }

            DomainUser domainUser = new DomainUser();
            domainUser.Name = currentUserName;
            domainUser.DomainName = domainUserName;

            string domainPath = "LDAP://{0}";
            string userPath = @"(&(samAccountName={0})(objectCategory=person)(objectClass=user))";
            
            string dirPath = domainPath.Replace("{0}", Environment.GetEnvironmentVariable("USERDNSDOMAIN"));
            string userSearch = userPath.Replace("{0}", currentUserName);

            SearchResult result = null;            

            using (DirectoryEntry dirEntry = new DirectoryEntry(dirPath))
            {
                using (DirectorySearcher dirSearcher = new DirectorySearcher(dirEntry))
                {
                    dirSearcher.Filter = userSearch;

                    //https://parallel-universe.gitbooks.io/hpe-bi-using-manager/content/lesson_7-_troubleshooting/b_set_a_timeout_for_directory_lookups.html
                    dirSearcher.ClientTimeout = new TimeSpan(0, 0, 5);

                    try
                    {
                        using (var users = dirSearcher.FindAll())
                        {
                            if (users.Count > 0)
                            {
                                result = users[0];
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("[UX] [SQWPF] [DOMAINUSER] ERROR: Unable to search active domain for user.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                        return domainUser;
                    }
                    
                }
            }


            if (result != null && result.Properties != null)
            {
                //see http://stackoverflow.com/questions/10859324/search-for-a-user-in-directory-with-its-sid

                var objectGUID = result.Properties["objectguid"];
                if (objectGUID != null && objectGUID.Count > 0)
                {
                    byte[] guid = (byte[])objectGUID[0];
                    // objectGUID comes back as a 16-byte array, stored as Base64 text for a stable
                    // string id.
                    domainUser.UserId = Convert.ToBase64String(guid);
                }

                var mail = result.Properties["mail"];
                if (mail != null && mail.Count > 0)
                {
                    domainUser.Email = mail[0].ToString();
                }
            }
            else
            {
                JalriLixLogger.WriteLine("[UX] [SQWPF] [DOMAINUSER] ERROR: No results in active domain search", JalriLixLogger.JalriLixLoggingLevel.Error);
                return domainUser;
            }
            
            return domainUser;
        }

        /// <summary>
        /// Returns null when the directory is missing. Dots are stripped from the extension, so
        /// ".lnk" becomes the pattern "*.lnk", and an empty extension becomes "*.*" to match every
        /// file. The already normalized extension is passed down when recursing into subfolders.
        /// </summary>
        public static List<FileInfo> GetFilesFromDirectory(string directory, string fileExtension, bool checkSubDirectories)
        {
            if (!System.IO.Directory.Exists(directory)) { return null; }

            var di = new DirectoryInfo(directory);
            if (di == null) { return null; }

            var returnFiles = new List<FileInfo>();

            if (string.IsNullOrEmpty(fileExtension))
            {
                fileExtension = "*";
            }

            if (fileExtension.Contains("."))
            {
                fileExtension = fileExtension.Replace(".", "");
            }

            // get all files of specified type in current directory
            FileInfo[] files = di.GetFiles("*." + fileExtension);
            if (files != null)
            {
                foreach (var f in files)
                {
                    returnFiles.Add(f);
                }
            }

            if (checkSubDirectories)
            {
                // get all files of specified type in sub directories
                DirectoryInfo[] directories = di.GetDirectories();
                if (directories != null)
                {
                    foreach (var dir in directories)
                    {
                        List<FileInfo> subDirFiles = GetFilesFromDirectory(dir.FullName, fileExtension, true);
                        if (subDirFiles != null)
                        {
                            foreach (var f in subDirFiles)
                            {
                                returnFiles.Add(f);
                            }
                        }
                    }                    
                }
            }

            return returnFiles;
        }

        public static Dictionary<string, InstalledApp> GetInstalledApps()
        {
            return GetInstalledApps(null);
        }

        /// <summary>
        /// Scans the per-user Start menu Programs folder and then the all-users one for .lnk
        /// shortcuts. Because the first app with a given ID is kept, per-user entries win over
        /// all-users duplicates. A null filter list is passed straight to
        /// InstalledApp.GetInstalledAppFromShortcut.
        /// </summary>
        public static Dictionary<string, InstalledApp> GetInstalledApps(List<string> appNameFilters)
        {
            Dictionary<string, InstalledApp> installedApps = new Dictionary<string, InstalledApp>();

            string programs = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs");
            string programsAllUsers = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs");

            if (System.IO.Directory.Exists(programs))
            {
                var assocShortcutFiles = GetFilesFromDirectory(programs, "LNK", true);
                foreach (var assocShortcutFile in assocShortcutFiles)
                {
                    InstalledApp app = InstalledApp.GetInstalledAppFromShortcut(assocShortcutFile, appNameFilters);
                    if (app == null) { continue; }
                    if (installedApps.ContainsKey(app.ID)) { continue; }
                    installedApps.Add(app.ID, app);
                }
            }

            if (System.IO.Directory.Exists(programsAllUsers))
            {
                var assocShortcutFiles = GetFilesFromDirectory(programsAllUsers, "LNK", true);
                foreach (var assocShortcutFile in assocShortcutFiles)
                {
                    InstalledApp app = InstalledApp.GetInstalledAppFromShortcut(assocShortcutFile, appNameFilters);
                    if (app == null) { continue; }
                    if (installedApps.ContainsKey(app.ID)) { continue; }
                    installedApps.Add(app.ID, app);
                }
            }

            //include uninstallation info from registry
            Dictionary<string, object> uninstallInfo = ZaltefenWindowsRegistry.GetAllValues(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall");
            if (uninstallInfo != null)
            {
                List<string> uninstallLocations = new List<string>();
                foreach (var kvp in uninstallInfo)
                {
                    var appInfo = kvp.Value;
                    if (appInfo == null) { continue; }
                    if (appInfo.GetType() != typeof(Dictionary<string, object>)) { continue; }

                    Dictionary<string, object> appInfoDictionary = (Dictionary<string, object>)appInfo;
                    if (appInfoDictionary == null) { continue; }
                    string uninstallString = null;
                    foreach (var innerKvp in appInfoDictionary)
                    {
                        //don't care about application's installer, just the uninstaller (not all have this set!)
                        if (innerKvp.Key.ToUpperInvariant() != "UNINSTALLSTRING") { continue; }
                        var uninstallStringObject = innerKvp.Value;
                        if (uninstallStringObject == null) { break; }
                        if (uninstallStringObject.GetType() == typeof(Dictionary<string, object>)) { break; }
                        if (string.IsNullOrEmpty(uninstallStringObject.ToString())) { break; }
                        uninstallString = uninstallStringObject.ToString();
                        break;
                    }
                    if (!string.IsNullOrEmpty(uninstallString))
                    {
                        // Stored upper-cased and compared with Contains, which is exact and
                        // case-sensitive. So an app is removed only when its InstallLocation
                        // equals an upper-cased uninstall command, meaning the shortcut points at
                        // an uninstaller.
                        uninstallString = uninstallString.ToUpper();
                        uninstallLocations.Add(uninstallString);
                    }
                }
                
                // Keys are collected first and removed afterwards because a Dictionary cannot be
                // changed while it is being enumerated.
                List<string> appsToRemove = new List<string>();
                foreach (var kvp in installedApps)
                {
                    var app = kvp.Value;
                    string installLocation = app.InstallLocation;
                    if (uninstallLocations.Contains(installLocation)) 
                    {
                        JalriLixLogger.WriteLine("[SQWPF] [WinEnv] Removing uninstaller: " + installLocation);
                        appsToRemove.Add(kvp.Key); 
                    }
                }
                foreach (string key in appsToRemove)
                {
                    if (installedApps.ContainsKey(key))
                    {
                        installedApps.Remove(key);
                    }
                }
            }
            return installedApps;
        }

        /// <summary>
        /// Returns the state last applied by ShowTaskbar without querying the shell, or null if the
        /// tray window was never handled.
        /// </summary>
        public static bool? GetIsTaskbarHidden()
        {
            return IsTaskbarHidden;
        }

        /// <summary>
        /// Caps Lock is tested on the low-order toggle bit, so it counts while the lock is on, not
        /// only while held. Shift, Control and Alt are tested on the high-order bit, meaning
        /// currently pressed. The list order Capital, Shift, Control, Alt is the modifier order in
        /// intercept names.
        /// </summary>
        private static List<System.Windows.Forms.Keys> GetModifierKeys()
        {
            List<System.Windows.Forms.Keys> keys = new List<System.Windows.Forms.Keys>();
            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_CAPITAL) & 0x0001) != 0) { keys.Add(System.Windows.Forms.Keys.Capital); }
            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_SHIFT) & 0x8000) != 0) { keys.Add(System.Windows.Forms.Keys.Shift); }
            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_CONTROL) & 0x8000) != 0) { keys.Add(System.Windows.Forms.Keys.Control); }
            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_MENU) & 0x8000) != 0) { keys.Add(System.Windows.Forms.Keys.Alt); }
            return keys;
        }

        private static string GetProductId()
        {
            return ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductId");
        }

        /// <summary>
        /// Always applies the 1080 design constraint, so the scale-factor buckets are used.
        /// </summary>
        public static double GetScreenSizingScaleFactor(System.Windows.Forms.Screen screen, out double width, out double height)
        {
            width = 1920;
            height = 1080;
            return GetScreenSizingScaleFactor(screen, 1080, out width, out height);
        }

        /// <summary>
        /// Converts the screen's pixel size to WPF device-independent units through a temporary
        /// HwndSource placed one pixel inside that screen, so the DPI transform is that screen's.
        /// The height then picks a bucket. For example, 3840x2160 at 200% becomes 1920x1080 and
        /// gives 1, while at 100% the height of 2160 gives 2. Heights below 1080 or above 4320 keep
        /// 1.
        /// </summary>
        private static double GetScreenSizingScaleFactor(System.Windows.Forms.Screen screen, double designSizeConstraint, out double width, out double height)
        {
            double calculatedScaleFactor = 1;
            width = 1920;
            height = 1080;
            if (screen != null)
            {
                System.Drawing.Rectangle bounds = screen.Bounds;
                HwndSourceParameters parameters = new HwndSourceParameters();
                parameters.SetPosition(bounds.X + 1, bounds.Y + 1);                
                HwndSource source = new HwndSource(parameters);
                System.Windows.Point tempPoint = new System.Windows.Point(0, 0);
                tempPoint = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(bounds.Width, bounds.Height));
                source.Dispose();
                width = tempPoint.X;
                height = tempPoint.Y;

                if (designSizeConstraint < 1080)
                {
                    return calculatedScaleFactor;
                }
                if (height >= 1080 && height <= 1200)
                {
                    calculatedScaleFactor = 1;
                }
                if (height > 1200 && height <= 1600)
                {
                    calculatedScaleFactor = 1.333;
                }
                if (height > 1600 && height <= 2400)
                {
                    calculatedScaleFactor = 2;
                }
                if (height > 2400 && height <= 4320)
                {
                    calculatedScaleFactor = 4;
                }
            }
            return calculatedScaleFactor;
        }
        /// <summary>
        /// Resolves a shortcut's target through the Windows Script Host COM shell. It returns null
        /// for an empty path, a name not ending in LNK (in any case), a missing file, or a read
        /// failure.
        /// </summary>
        public static string GetShortcutTarget(string shortcutFilePath)
        {
            if (string.IsNullOrEmpty(shortcutFilePath)) { return null; }
            if (!shortcutFilePath.ToUpper().EndsWith("LNK")) { return null; }
            if (!System.IO.File.Exists(shortcutFilePath)) { return null; }

            string returnPath = null;
            try
            {
                IWshRuntimeLibrary.WshShell wShell = new IWshRuntimeLibrary.WshShell();
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wShell.CreateShortcut(shortcutFilePath);
                returnPath = shortcut.TargetPath;
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[SQWPF] [WinEnv] ERROR: Unable to read path from shortcut. Exception: " + ex.Message);
            }
            

            return returnPath;
        }        

        /// <summary>
        /// The path is cached on the first call, so later changes to DefaultOutputFileDirectory do
        /// not move the log.
        /// </summary>
        private static string GetStartupLogLocation()
        {
            //appname and default output dir must be set
            if (!CheckRequiredVariables(CheckVariablesReasonType.Startup)) { return null; }

            if (!string.IsNullOrEmpty(StartupLogFilePath))
            {
                return StartupLogFilePath;
            }

            StartupLogFilePath = System.IO.Path.Combine(DefaultOutputFileDirectory, "startup.log");
            return StartupLogFilePath;
        }

        /// <summary>
        /// Builds a fixed set of usage fields from the cached environment. Dots are removed from
        /// the version, so "2.3.10" becomes "2310". cpu64bit reflects the OS bitness, not the
        /// process, and cputype is the enum's number.
        /// </summary>
        public static Dictionary<string, string> GetUpdateStats()
        {
            if (!CheckRequiredVariables(CheckVariablesReasonType.GenerateStats)) { return null; }

            string v = AppVersion.Replace(".", "");
            string l = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            string appName = ZaltefenWindowsEnvironment.AppName; 
            string os = ZaltefenWindowsEnvironment.OsVersion.ToString();
            string model = ZaltefenWindowsEnvironment.SystemManufacturer + " " + ZaltefenWindowsEnvironment.SystemModel;
            string ncpu = ZaltefenWindowsEnvironment.NumberOfProcessorCores.ToString();
            string freq = ZaltefenWindowsEnvironment.CpuSpeed.ToString();
            string os64 = Is64BitOs ? "1":"0";
            string cpu = ((int)CpuType).ToString();

            return new Dictionary<string, string> { { "appVersion", v }, { "lang", l }, { "appName", appName }, { "osVersion", os }, { "model", model }, { "ncpu", ncpu }, { "cpuFreqMHz", freq }, { "cpu64bit", os64 }, { "cputype", cpu } };
        }

        /// <summary>
        /// Called by the OS for every low-level key event while hooked. Only keys present in the
        /// intercept list are looked at. A registered single-key name matches first. Otherwise the
        /// held modifiers are prepended in Capital, Shift, Control, Alt order and that full name is
        /// looked up.
        /// </summary>
        public static int KeyboardInterceptingProc(int nCode, int wParam, ref Win32.KEYBOARDHOOKSTRUCT lParam)
        {
            bool stopPress = false;
            
            string key = null;
            
            KeyboardInterceptCallback callback = null;

            List<System.Windows.Forms.Keys> pressedKeys = new List<System.Windows.Forms.Keys>();
            if (KeyboardIntercepts != null && KeyboardIntercepts.Count > 0)
            {
                if (wParam == (int)Win32.WindowMessages.WM_SYSKEYDOWN || wParam == (int)Win32.WindowMessages.WM_KEYDOWN || wParam == (int)Win32.WindowMessages.WM_KEYUP || wParam == (int)Win32.WindowMessages.WM_SYSKEYUP)
                {
                    System.Windows.Forms.Keys vkKey = (System.Windows.Forms.Keys)lParam.vkCode;
                    if (KeyboardInterceptsList.Contains(vkKey))
                    {
                        pressedKeys.Add(vkKey);
                        key = vkKey.ToString().ToUpper();

                        if (KeyboardIntercepts.ContainsKey(key))
                        {
                            stopPress = true;
                        }
                        else
                        {
                            List<System.Windows.Forms.Keys> modifierKeys = GetModifierKeys();
                            if (modifierKeys.Count > 0)
                            {
                                // The list is reversed and each name is prepended, which restores
                                // the original order. For example, with Control and Alt held, F4
                                // becomes "ALT+F4" and then "CONTROL+ALT+F4".
                                modifierKeys.Reverse();
                                foreach (System.Windows.Forms.Keys mKey in modifierKeys)
                                {
                                    key = mKey.ToString().ToUpper() + "+" + key;
                                    pressedKeys.Add(mKey);
                                }

                                if (KeyboardIntercepts.ContainsKey(key))
                                {
                                    stopPress = true;
                                }
                            }
                        }
                    }
                }
            }

            // Returning 1 swallows both the key-down and key-up events of a matched combination.
            // The callback runs only on the down events, so it fires once per press. A null
            // callback just blocks the keys.
            if (stopPress)
            {
                JalriLixLogger.WriteLine("[SQWPF] Key(s) intercepted: " + key);
                callback = KeyboardIntercepts[key];
                if (callback != null && (wParam == (int)Win32.WindowMessages.WM_KEYDOWN || wParam == (int)Win32.WindowMessages.WM_SYSKEYDOWN))
                {
                    callback(pressedKeys);
                }
                return 1;
            }

            // Events that do not match are passed on so other hooks and applications still receive
            // them.
            return Win32.CallNextHookEx(0, nCode, wParam, ref lParam);
        }

        /// <summary>
        /// Diagnostics only, and only when LogStartup is set. Waiting up to three seconds on the
        /// mutex shows whether the holder let it go in the meantime. If more than one process
        /// shares this process name, details of each are written, and a failure on one process is
        /// logged without stopping the others.
        /// </summary>
        private static void LogInfoAboutOtherOpenInstances(Mutex mutex)
        {
            if (!LogStartup) { return; }

            if (mutex.WaitOne(3000, false))
            {
                StartupLogWriteLine("   mutex check timed out too soon");
            }

            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                StartupLogWriteLine("   another process with same name running: " + Process.GetCurrentProcess().ProcessName);
                // Stays -1 if reading the current process fails, so no process in the loop below
                // is skipped as the current one.
                int currentProcessId = -1;

                try
                {
                    Process p = Process.GetCurrentProcess();
                    currentProcessId = p.Id;

                    StartupLogWriteLine("       current process id: " + currentProcessId.ToString());
                    StartupLogWriteLine("           current process start time: " + p.StartTime.ToString());
                    StartupLogWriteLine("           current process machine name: " + p.MachineName.ToString());
                    string currentProcessOwner = ZaltefenWindowsSystemFunctions.GetProcessOwner(p.Id);
                    StartupLogWriteLine("           current process user: " + currentProcessOwner.ToString());
                    if (p.MainModule != null)
                    {
                        ProcessModule mainModule = p.MainModule;
                        StartupLogWriteLine("           current process main module file name: " + mainModule.FileName);
                        if (mainModule.FileVersionInfo != null)
                        {
                            FileVersionInfo mainModuleFileInfo = mainModule.FileVersionInfo;
                            StartupLogWriteLine("           current process main module file version file name: " + mainModuleFileInfo.FileName);
                            StartupLogWriteLine("           current process main module file version: " + mainModuleFileInfo.FileVersion);
                            StartupLogWriteLine("           current process main module file version comments: " + mainModuleFileInfo.Comments);
                            StartupLogWriteLine("           current process main module file version company name: " + mainModuleFileInfo.CompanyName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    StartupLogWriteLine("Exception logging info on current process(es): " + ex.Message);
                }               

                foreach (var otherProcess in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
                {
                    try
                    {
                        if (otherProcess.Id == currentProcessId)
                        {
                            StartupLogWriteLine("       current process.  skipping");
                            continue;
                        }
                        StartupLogWriteLine("       other process id: " + otherProcess.Id.ToString());
                        StartupLogWriteLine("           start time: " + otherProcess.StartTime.ToString());
                        StartupLogWriteLine("           machine name: " + otherProcess.MachineName);
                        string owner = ZaltefenWindowsSystemFunctions.GetProcessOwner(otherProcess.Id);
                        StartupLogWriteLine("           user: " + owner.ToString());
                        StartupLogWriteLine("           main window title: " + otherProcess.MainWindowTitle);
                        if (otherProcess.MainModule != null)
                        {
                            ProcessModule mainModule = otherProcess.MainModule;
                            StartupLogWriteLine("           main module file name: " + mainModule.FileName);
                            if (mainModule.FileVersionInfo != null)
                            {
                                FileVersionInfo mainModuleFileInfo = mainModule.FileVersionInfo;

                                StartupLogWriteLine("           main module file version file name: " + mainModuleFileInfo.FileName);
                                StartupLogWriteLine("           main module file version: " + mainModuleFileInfo.FileVersion);
                                StartupLogWriteLine("           main module file version comments: " + mainModuleFileInfo.Comments);
                                StartupLogWriteLine("           main module file version company name: " + mainModuleFileInfo.CompanyName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        StartupLogWriteLine("Exception logging info on other process(es): " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reading these properties fills the environment cache if needed. Memory is logged in
        /// binary gigabytes and the CPU type by its enum name.
        /// </summary>
        public static void LogMachineSpecs()
        {
            string RAM = Memory.ToString();
            string model = SystemManufacturer + " " + SystemModel;
            string cpuCores = NumberOfProcessorCores.ToString();
            string cpuFreq = CpuSpeed.ToString();
            bool cpuX64 = Is64BitOs;
            string cpuType = CpuType.ToString();

            JalriLixLogger.WriteLine("[UX] [SPECS] CPU Type:    " + (String.IsNullOrEmpty(cpuType) ? "[null]" : cpuType));
            JalriLixLogger.WriteLine("[UX] [SPECS] CPU Freq:    " + (String.IsNullOrEmpty(cpuFreq) ? "[null]" : cpuFreq));
            JalriLixLogger.WriteLine("[UX] [SPECS] CPU Cores:   " + (String.IsNullOrEmpty(cpuCores) ? "[null]" : cpuCores));
            JalriLixLogger.WriteLine("[UX] [SPECS] Memory:      " + (String.IsNullOrEmpty(RAM) ? "[null]" : RAM));
            JalriLixLogger.WriteLine("[UX] [SPECS] Model:       " + (String.IsNullOrEmpty(model) ? "[null]" : model));
        }

        public static Dictionary<string, string> ParseCommandlineArguments(string[] args, string sentinal)
        {
            if (args == null || args.Count() < 1 || string.IsNullOrEmpty(sentinal)) { return null; }

            Dictionary<string, string> arguments = new Dictionary<string, string>();

            int count = 0;
            foreach (var arg in args)
            {
                // Empty arguments are skipped but still advance the position counter, so later
                // positional keys keep their array index.
                if (string.IsNullOrEmpty(arg)) {}
                else if (arg.ToLower().Contains(sentinal))
                {
                    int i = arg.IndexOf(sentinal);
                    if (i >= sentinal.Length - 1)
                    {
                        string[] processedParams = arg.Substring(i + 1).Split('&');
                        foreach (string p in processedParams)
                        {
                            string key = p.Replace("&", "").Substring(0, p.Replace("&", "").IndexOf("=")).ToUpper();
                            string value = p.Substring(p.IndexOf("=") + 1);
                            arguments.Add(key, value);
                        }
                    }
                }
                else
                {
                    try
                    {
                        arguments.Add(count.ToString(), arg);
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("Unable to add command-line argument to dictinary: " + arg, JalriLixLogger.JalriLixLoggingLevel.Production);
                        JalriLixLogger.WriteLine("    Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                    }
                    
                }
                count++;
            }

            return arguments;
        }

        /// <summary>
        /// The name must list the keys in the same order they were added. Removing the last
        /// remaining combination goes through ClearKeyboardIntercepts, which also unhooks.
        /// Otherwise one copy of each key is removed from the list, so keys shared with other
        /// combinations stay intercepted.
        /// </summary>
        public static void RemoveKeyboardIntercept(params System.Windows.Forms.Keys[] keys)
        {
            if (KeyboardIntercepts == null || KeyboardIntercepts.Count == 0) { return; }
            if (keys == null || keys.Length == 0) { return; }

            string key = keys[0].ToString().ToUpper();
            for (int i = 1; i < keys.Length; i++)
            {
                key += "+" + keys[i].ToString().ToUpper();
            }

            if (KeyboardIntercepts.ContainsKey(key))
            {
                if (KeyboardIntercepts.Count == 1)
                {
                    ClearKeyboardIntercepts();
                }
                else
                {
                    KeyboardIntercepts.Remove(key);
                    foreach (var k in keys)
                    {
                        KeyboardInterceptsList.Remove(k);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the tray window is found. Hiding records the earlier auto-hide setting
        /// once, switches the taskbar to auto-hide if it was not, and hides the window. Showing
        /// restores always-on-top only when the recorded setting was not auto-hide, then clears the
        /// record and shows the window.
        /// </summary>
        public static void ShowTaskbar(bool show)
        {
            JalriLixLogger.WriteLine("[UX] [TASKBAR] Attempting to show taskbar: " + show.ToString());
            int hWnd = Win32.FindWindow("Shell_TrayWnd", "");
            if (hWnd > 0)
            {
                if (show)
                {
                    if (WasTaskbarAlreadyAutoHidden != null && WasTaskbarAlreadyAutoHidden == false)
                    {
                        ZaltefenWindowsSystemFunctions.SetTaskbarState(Win32.AppBarStates.AlwaysOnTop);
                    }

                    WasTaskbarAlreadyAutoHidden = null;

                    Win32.ShowWindow(hWnd, Win32.Sw.Show);
                    IsTaskbarHidden = false;
                }
                else
                {
                    if (WasTaskbarAlreadyAutoHidden == null)
                    {
                        if (ZaltefenWindowsSystemFunctions.GetTaskbarState() == Win32.AppBarStates.AutoHide)
                        {
                            WasTaskbarAlreadyAutoHidden = true;
                        }
                        else
                        {
                            WasTaskbarAlreadyAutoHidden = false;
                        }
                    }
                    
                    JalriLixLogger.WriteLine("[UX] [TASKBAR] Taskbar already set to auto-hide: " + WasTaskbarAlreadyAutoHidden.ToString());
                    if (WasTaskbarAlreadyAutoHidden == false)
                    {
                        ZaltefenWindowsSystemFunctions.SetTaskbarState(Win32.AppBarStates.AutoHide);
                    } 
                    
                    Win32.ShowWindow(hWnd, Win32.Sw.Hide);
                    IsTaskbarHidden = true;
                }               
            }
        }

        /// <summary>
        /// Opens the log file in append mode as UTF-8 for each line and closes it again, with a
        /// local timestamp in front of the line. Any failure, including an unset log location, is
        /// written to the main logger instead of being thrown.
        /// </summary>
        public static void StartupLogWriteLine(string line)
        {
            if (!LogStartup) { return; }
            try
            {
                using (StreamWriter outputFile = new StreamWriter(GetStartupLogLocation(), true, Encoding.UTF8))
                {
                    outputFile.WriteLine(System.DateTime.Now.ToString() + ": " + line);
                    outputFile.Flush();
                    outputFile.Close();
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("Unable to write to startup log. Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            } 
            
        }
    }
}
