/*
 * Reads, writes and deletes Windows registry values, and exposes three cached startup settings
 * built on those calls. Each setting loads lazily: its first get runs a Check method, which sets a
 * loaded flag and reads the registry, and later gets return the cached field. LaunchAtLogin looks
 * for a Run entry named after the executing assembly whose value equals the assembly's file
 * location. Its setter writes that entry to the current user's hive and clears the loaded flag so
 * the next get reads it again. The other two settings read from SubDirectory, and their first get
 * caches the result for the rest of the process, so SubDirectory needs to be set before then. Read
 * and GetAllValues accept a combined current-user-and-local-machine root, in which current-user
 * values win.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ElriBex
{
    /// <summary>
    /// Every member is static, so the settings and their loaded flags are shared across the whole
    /// process.
    /// </summary>
    public class ZaltefenWindowsRegistry : ZaltefenBaseClass
    {
        /// <summary>
        /// Is LaunchAtLogin loaded yet
        /// </summary>
        private static bool LaunchAtLoginLoaded = false;

        /// <summary>
        /// Path of where settings are stored.  Each assembly should set this at startup.
        /// </summary>
        public static string SubDirectory;

        /// <summary>
        /// Internal variable for LaunchAtLogin
        /// </summary>
        private static bool _LaunchAtLogin;

        /// <summary>
        /// Did we find the launch at login value set in local machine
        /// </summary>
        private static bool _LaunchAtLoginSetInLocalMachine;

        /// <summary>
        /// Should launch at login be enabled and application should start when the user logs in
        /// </summary>
        public static bool LaunchAtLogin
        {
            get
            {
                // Only a get with the flag cleared reads the registry; CheckLaunchAtLogin sets
                // LaunchAtLoginLoaded itself, so later gets return _LaunchAtLogin until the setter
                // clears the flag.
                if (!LaunchAtLoginLoaded)
                {
                    _LaunchAtLogin = CheckLaunchAtLogin();
                }

                return _LaunchAtLogin;
            }
            set
            {
                // The cached value is updated before the write, but StoreLaunchAtLogin then clears
                // the loaded flag, so the next get reads the registry again and returns what is
                // stored there.
                _LaunchAtLogin = value;
                StoreLaunchAtLogin(_LaunchAtLogin);
            }
        }

        /// <summary>
        /// Did we find the launch at login value in the local machine
        /// </summary>
        public static bool LaunchAtLoginSetInLocalMachine
        {
            get
            {
                if (!LaunchAtLoginLoaded)
                {
                    // Loading goes through CheckLaunchAtLogin because that method is what fills
                    // _LaunchAtLoginSetInLocalMachine; the call also refreshes the cached
                    // LaunchAtLogin value.
                    _LaunchAtLogin = CheckLaunchAtLogin();
                }

                // Once set to true, this flag is never reset by any later reload.
                return _LaunchAtLoginSetInLocalMachine;
            }
        }

        /// <summary>
        /// Is OpenMenuAtStartup loaded yet
        /// </summary>
        private static bool OpenMenuAtStartupLoaded = false;

        /// <summary>
        /// OpenMenuAtStartup internal
        /// </summary>
        private static bool _OpenMenuAtStartup = true;

        /// <summary>
        /// Open menu at startup
        /// </summary>
        public static bool OpenMenuAtStartup
        {
            get
            {
                if (!OpenMenuAtStartupLoaded)
                {
                    // Read once per process: OpenMenuAtStartupLoaded is never cleared, so registry
                    // changes after the first get are not seen.
                    _OpenMenuAtStartup = CheckOpenMenuAtStartup();
                }

                return _OpenMenuAtStartup;
            }
        }

        /// <summary>
        /// Is UseRoamingFolder loaded yet
        /// </summary>
        private static bool UseRoamingFolderLoaded = false;

        /// <summary>
        /// UseRoamingFolder internal
        /// </summary>
        private static bool _UseRoamingFolder = false;

        /// <summary>
        /// Use roaming folder
        /// </summary>
        public static bool UseRoamingFolder
        {
            get
            {
                if (!UseRoamingFolderLoaded)
                {
                    // Like OpenMenuAtStartup, this is read once per process and is never reloaded.
                    _UseRoamingFolder = CheckUseRoamingFolder();
                }

                return _UseRoamingFolder;
            }
        }

        /// <summary>
        /// See if LaunchAtLogin is set in registry
        /// </summary>
        /// <returns></returns>
        private static bool CheckLaunchAtLogin()
        {
            // The flag is marked as loaded before reading, so an empty or failed read is still
            // cached as the result.
            LaunchAtLoginLoaded = true;
            Assembly currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string currentAssemblyName = currentAssembly.GetName().Name;
            RegistryRootKeys actualRootDirectory = RegistryRootKeys.UNKNONWN;
            // The combined root checks the current user's Run key first and falls back to local
            // machine; actualRootDirectory reports which hive held the value. The value name is
            // the executing assembly's simple name.
            var keyValue = Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", currentAssemblyName, out actualRootDirectory);

            if (actualRootDirectory == RegistryRootKeys.HKEY_LOCAL_MACHINE)
            {
                _LaunchAtLoginSetInLocalMachine = true;
            }

            if (string.IsNullOrEmpty(keyValue))
            {
                return false;
            }

            // Enabled only when the stored command equals this assembly's file location, compared
            // without regard to case; a quoted path, or one with arguments added, counts as
            // disabled.
            if (keyValue.ToUpper() == currentAssembly.Location.ToUpper())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check to see if open menu at startup is set in registry
        /// </summary>
        /// <returns></returns>
        private static bool CheckOpenMenuAtStartup()
        {
            // Only an explicit false in the registry changes the result. A missing or unparsable
            // value, or a true value, returns the current _OpenMenuAtStartup, which starts as
            // true.
            OpenMenuAtStartupLoaded = true;
            var keyValue = Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, SubDirectory, "OpenMenuAtStartup");

            bool val;
            if (!CalviRioExtendedFunctionality.TryParseBool(keyValue, out val))
            {
                return _OpenMenuAtStartup;
            }

            if (!val)
            {
                return val;
            }

            return _OpenMenuAtStartup;
        }

        /// <summary>
        /// Check to see if use roaming folder is set in registry
        /// </summary>
        /// <returns></returns>
        private static bool CheckUseRoamingFolder()
        {
            UseRoamingFolderLoaded = true;
            // Mirrors CheckOpenMenuAtStartup with the opposite default: only a value that parses
            // as true turns the setting on. A missing, unparsable or false value keeps
            // _UseRoamingFolder, which starts as false.
            var keyValue = Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, SubDirectory, "UseRoamingFolder");

            bool val;
            if (!CalviRioExtendedFunctionality.TryParseBool(keyValue, out val))
            {
                return _UseRoamingFolder;
            }

            if (val)
            {
                return val;
            }

            return _UseRoamingFolder;
        }

        /// <summary>
        /// Store in registry whether the application launches at login
        /// </summary>
        /// <param name="launchAtLogin"></param>
        private static void StoreLaunchAtLogin(bool launchAtLogin)
        {
            Assembly currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            string currentAssemblyName = currentAssembly.GetName().Name;

            // Disabling writes an empty string rather than removing the entry; CheckLaunchAtLogin
            // treats an empty value as false.
            string keyValue = string.Empty;
            if (launchAtLogin)
            {
                keyValue = currentAssembly.Location;
            }

            // The entry is always written to the current user's hive, even when it was found under
            // local machine.
            Write(RegistryRootKeys.HKEY_CURRENT_USER, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", currentAssemblyName, keyValue);
            // The result of Write is ignored; clearing the flag makes the next get reflect
            // whatever the registry now holds, whether the write succeeded or not.
            LaunchAtLoginLoaded = false;
        }

        /// <summary>
        /// Gets all sub directories and values from a give key
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetAllValues(RegistryRootKeys rootDirectory, string subDirectory)
        {
            // Returns null for an unknown root or an empty path; a path that opens in none of the
            // requested hives also yields null.
            if (rootDirectory == RegistryRootKeys.UNKNONWN || string.IsNullOrEmpty(subDirectory))
            {
                return null;
            }

            bool getClassesRoot = false;
            bool getCurrentUser = false;
            bool getLocalMachine = false;

            // The combined root turns on both the current-user read and the local-machine read
            // below; classes root is read only when asked for alone.
            if (rootDirectory == RegistryRootKeys.HKEY_CLASSES_ROOT)
            {
                getClassesRoot = true;
            }
            else if (rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER)
            {
                getCurrentUser = true;
            }
            else if (rootDirectory == RegistryRootKeys.HKEY_LOCAL_MACHINE)
            {
                getLocalMachine = true;
            }
            else if (rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE)
            {
                getCurrentUser = true;
                getLocalMachine = true;
            }
            else
            {
                return null;
            }

            Dictionary<string, object> returnKeys = null;

            if (getClassesRoot)
            {
                try
                {
                    // OpenSubKey opens the key read-only; a missing path gives null, and the
                    // private overload returns null for it.
                    using (RegistryKey rootKey = Registry.ClassesRoot.OpenSubKey(subDirectory))
                    {
                        returnKeys = ZaltefenWindowsRegistry.GetAllValues(rootKey);
                    }
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[SQWPF] [Registry] ERROR: Unable to read all values from registry HKCR\\" + subDirectory + ".  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                }
            }

            if (getCurrentUser)
            {
                try
                {
                    using (RegistryKey rootKey = Registry.CurrentUser.OpenSubKey(subDirectory))
                    {
                        returnKeys = ZaltefenWindowsRegistry.GetAllValues(rootKey);
                    }
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[SQWPF] [Registry] ERROR: Unable to read all values from registry HKCU\\" + subDirectory + ".  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                }
            }

            if (getLocalMachine)
            {
                try
                {
                    Dictionary<string, object> localMachineKeys = null;
                    using (RegistryKey rootKey = Registry.LocalMachine.OpenSubKey(subDirectory))
                    {
                        localMachineKeys = ZaltefenWindowsRegistry.GetAllValues(rootKey);
                    }

                    // Current-user entries win on name clashes, and local-machine entries fill in
                    // only the top-level names that are missing; nested subkey dictionaries are
                    // not merged. Example: HKCU {A:1} and HKLM {A:2, B:3} give {A:1, B:3}. Without
                    // a current-user result, the local-machine dictionary is used as it is.
                    if (getCurrentUser && returnKeys != null)
                    {
                        foreach (var kvp in localMachineKeys)
                        {
                            if (!returnKeys.ContainsKey(kvp.Key))
                            {
                                returnKeys.Add(kvp.Key, kvp.Value);
                            }
                        }
                    }
                    else
                    {
                        returnKeys = localMachineKeys;
                    }
                }
                catch (Exception e)
                {
                    JalriLixLogger.WriteLine("[SQWPF] [Registry] ERROR: Unable to read all values from registry HKLM\\" + subDirectory + ".  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                }
            }

            // Errors in each hive are logged and swallowed, so a failed read returns whatever the
            // earlier hives produced.
            return returnKeys;
        }

        /// <summary>
        /// Gets a dictionary of all sub key names and values
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private static Dictionary<string, object> GetAllValues(RegistryKey key)
        {
            // Recursive walk: each subkey becomes a nested dictionary under its name, each value
            // is stored under its value name, and a null key gives null.
            if (key == null)
            {
                return null;
            }

            Dictionary<string, object> returnKeys = new Dictionary<string, object>();

            if (key.SubKeyCount > 0)
            {
                var subKeys = key.GetSubKeyNames();
                foreach (var subKeyName in subKeys)
                {
                    Dictionary<string, object> subKeyValues = new Dictionary<string, object>();

                    try
                    {
                        using (RegistryKey childKey = key.OpenSubKey(subKeyName))
                        {
                            subKeyValues = ZaltefenWindowsRegistry.GetAllValues(childKey);
                        }
                    }
                    catch (Exception e)
                    {
                        JalriLixLogger.WriteLine("[SQWPF] [Registry] ERROR: Unable to read all values from subkey " + subKeyName + ".  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                    }

                    // A subkey that fails to open is logged. A null or empty result leaves it out,
                    // so subkeys with no values at any depth never appear.
                    if (subKeyValues != null && subKeyValues.Count > 0 && !returnKeys.ContainsKey(subKeyName))
                    {
                        returnKeys.Add(subKeyName, subKeyValues);
                    }
                }
            }
            // Values are added after subkeys and skip names already present, so a subkey wins over
            // a value of the same name; an unnamed default value, if set, appears under the empty
            // string.
            if (key.ValueCount > 0)
            {
                var valueNames = key.GetValueNames();
                foreach (var valueName in valueNames)
                {
                    try
                    {
                        var value = key.GetValue(valueName);
                        // Null values are skipped, and a value that fails to read is logged
                        // without stopping the loop.
                        if (value != null && !returnKeys.ContainsKey(valueName))
                        {
                            returnKeys.Add(valueName, value);
                        }
                    }
                    catch (Exception e)
                    {
                        JalriLixLogger.WriteLine("[SQWPF] [Registry] ERROR: Unable to read value " + valueName + " from key " + key.Name + ".  Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                    }
                }
            }

            return returnKeys;
        }

        /// <summary>
        /// Read a key from a subdirectory
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Read(RegistryRootKeys rootDirectory, string subDirectory, string key)
        {
            RegistryRootKeys actualRootDirectory = RegistryRootKeys.UNKNONWN;
            return Read(rootDirectory, subDirectory, key, out actualRootDirectory);
        }

        /// <summary>
        /// Read the value of a key
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <param name="key"></param>
        /// <param name="actualRootDirectory"></param>
        /// <returns></returns>
        public static string Read(RegistryRootKeys rootDirectory, string subDirectory, string key, out RegistryRootKeys actualRootDirectory)
        {
            // actualRootDirectory stays UNKNONWN whenever null is returned, including for an empty
            // path or value name.
            actualRootDirectory = RegistryRootKeys.UNKNONWN;
            if (rootDirectory == RegistryRootKeys.UNKNONWN || string.IsNullOrEmpty(subDirectory) || string.IsNullOrEmpty(key))
            {
                return null;
            }

            object retVal = null;
            string retStringVal = null;

            // ClassesRoot is the fallback for any root not matched below, which covers
            // HKEY_CLASSES_ROOT itself; the combined root starts with the current user.
            RegistryKey hiveKey = Registry.ClassesRoot;
            if (rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER || rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE)
            {
                hiveKey = Registry.CurrentUser;
            }
            else if (rootDirectory == RegistryRootKeys.HKEY_LOCAL_MACHINE)
            {
                hiveKey = Registry.LocalMachine;
            }

            try
            {
                // Registry.GetValue takes the full path starting with the hive name, e.g.
                // HKEY_CURRENT_USER\SOFTWARE\..., and gives null here when either the key or the
                // value is missing.
                retVal = Registry.GetValue(hiveKey.ToString() + "\\" + subDirectory, key, null);
                // Only the combined root falls back to local machine, and only when the current
                // user has no value. hiveKey is switched first so that the reported root names the
                // hive that answered.
                if (retVal == null && rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE)
                {
                    hiveKey = Registry.LocalMachine;
                    retVal = Registry.GetValue(hiveKey.ToString() + "\\" + subDirectory, key, null);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and then handled the same as a missing value.
                JalriLixLogger.WriteLine("Unable to read from registry (" + hiveKey.ToString() + "\\" + subDirectory + "). Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
            }

            if (retVal == null)
            {
                return null;
            }

            // Any value kind is turned into text with ToString, so a DWORD 1 reads as "1", while
            // multi-string or binary values give their .NET type name rather than their contents.
            retStringVal = retVal.ToString();

            // A reference comparison against the static hive objects maps the hive that answered
            // back to the enum.
            if (hiveKey == Registry.ClassesRoot)
            {
                actualRootDirectory = RegistryRootKeys.HKEY_CLASSES_ROOT;
            }
            else if (hiveKey == Registry.CurrentUser)
            {
                actualRootDirectory = RegistryRootKeys.HKEY_CURRENT_USER;
            }
            else if (hiveKey == Registry.LocalMachine)
            {
                actualRootDirectory = RegistryRootKeys.HKEY_LOCAL_MACHINE;
            }

            return retStringVal;
        }

        /// <summary>
        /// Write a string to the registry
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Write(RegistryRootKeys rootDirectory, string subDirectory, string key, string value)
        {
            // Shorthand overload: string value kind, and no explicit key creation.
            return Write(rootDirectory, subDirectory, key, value, Microsoft.Win32.RegistryValueKind.String, false);
        }

        /// <summary>
        /// Write a value to the registry
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="valueKind"></param>
        /// <returns></returns>
        public static bool Write(RegistryRootKeys rootDirectory, string subDirectory, string key, object value, Microsoft.Win32.RegistryValueKind valueKind)
        {
            return Write(rootDirectory, subDirectory, key, value, valueKind, false);
        }

        /// <summary>
        /// Write a value to the registry
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="valueKind"></param>
        /// <param name="createDir"></param>
        /// <returns></returns>
        public static bool Write(RegistryRootKeys rootDirectory, string subDirectory, string key, object value, Microsoft.Win32.RegistryValueKind valueKind, bool createDir)
        {
            // Returns false without writing for an empty path or value name, an unknown root, or
            // the combined root, which has no single hive to write to.
            if (string.IsNullOrEmpty(subDirectory))
            {
                return false;
            }

            if (rootDirectory == RegistryRootKeys.UNKNONWN || string.IsNullOrEmpty(subDirectory) || string.IsNullOrEmpty(key))
            {
                return false;
            }

            if (rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE)
            {
                return false;
            }

            // Hive selection mirrors Read: any other root falls back to ClassesRoot.
            RegistryKey hiveKey = Registry.ClassesRoot;
            if (rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER || rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE)
            {
                hiveKey = Registry.CurrentUser;
            }
            else if (rootDirectory == RegistryRootKeys.HKEY_LOCAL_MACHINE)
            {
                hiveKey = Registry.LocalMachine;
            }

            // With createDir set, the flag is raised when the path opens. CreateSubKey then runs
            // only when the path does not open or opening throws, and a creation failure returns
            // false before any write.
            if (createDir)
            {
                bool createKeyNeeded = false;
                try
                {
                    using (RegistryKey existingKey = hiveKey.OpenSubKey(subDirectory))
                    {
                        if (existingKey != null)
                        {
                            createKeyNeeded = true;
                        }
                    }
                }
                catch
                {
                }

                if (!createKeyNeeded)
                {
                    try
                    {
                        using (RegistryKey createdKey = hiveKey.CreateSubKey(subDirectory))
                        {
                            if (createdKey != null)
                            {
                                JalriLixLogger.WriteLine("[SQWPF] [REG] Created key: " + rootDirectory.ToString() + " " + subDirectory);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        JalriLixLogger.WriteLine("[SQWPF] [REG] ERROR: Unable to create key: " + rootDirectory.ToString() + " " + subDirectory + ". Exception: " + e.Message);
                        return false;
                    }
                }
            }

            try
            {
                // String values use the SetValue overload that infers the kind from the object's
                // type; other kinds pass valueKind explicitly. Registry.SetValue creates the key
                // path when it is missing.
                if (valueKind == Microsoft.Win32.RegistryValueKind.String)
                {
                    Registry.SetValue(hiveKey.ToString() + "\\" + subDirectory, key, value);
                }
                else
                {
                    Registry.SetValue(hiveKey.ToString() + "\\" + subDirectory, key, value, valueKind);
                }
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to write to registry (" + hiveKey.ToString() + "\\" + subDirectory + "). Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                // Any exception from the write is logged and reported as false.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Delete a value from the registry
        /// </summary>
        /// <param name="rootDirectory"></param>
        /// <param name="subDirectory"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool Delete(RegistryRootKeys rootDirectory, string subDirectory, string key)
        {
            // Only the current-user root is accepted; every other root returns false without
            // touching the registry.
            if (rootDirectory == RegistryRootKeys.UNKNONWN || rootDirectory == RegistryRootKeys.HKEY_CLASSES_ROOT || rootDirectory == RegistryRootKeys.HKEY_LOCAL_MACHINE || rootDirectory == RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE)
            {
                return false;
            }

            // The path is opened writable, which DeleteValue requires. A missing path or value
            // makes the call inside the try fail, and that failure is logged and returned as
            // false.
            RegistryKey hiveKey = Registry.CurrentUser.OpenSubKey(subDirectory, true);
            try
            {
                hiveKey.DeleteValue(key);
            }
            catch (Exception e)
            {
                JalriLixLogger.WriteLine("Unable to delete from registry (" + (hiveKey == null ? subDirectory : hiveKey.ToString()) + "). Exception: " + e.Message, JalriLixLogger.JalriLixLoggingLevel.Production);
                return false;
            }
            finally
            {
                // The opened key is closed in finally on both success and failure.
                if (hiveKey != null)
                {
                    hiveKey.Close();
                }
            }

            return true;
        }
    }
}
