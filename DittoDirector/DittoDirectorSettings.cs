using ElriBex;
using Microsoft.Win32;

namespace DittoDirector
{
    /// <summary>
    /// The app's settings, kept in the current user's registry under the app's key.
    /// </summary>
    public static class DittoDirectorSettings
    {
        public const string RegistryPath = @"Software\Zaltefen\Ditto Director";

        private static WindowPosition PendingMainWindowPos;

        /// <summary>
        /// The main window's position as saved in the registry; a position set here is saved by SaveSettings.
        /// </summary>
        public static WindowPosition MainWindowPos
        {
            get { return WindowPosition.ParseFromString(ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "MainWindowPos"), WindowPosition.DELIMITER); }
            // The setter only stages the value. The getter keeps reading the registry until
            // SaveSettings has written it.
            set { PendingMainWindowPos = value; }
        }

        public static bool SaveSettings()
        {
            // Nothing has been set since start-up, so nothing is written and false is returned.
            if (PendingMainWindowPos == null)
            {
                return false;
            }

            return ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "MainWindowPos", PendingMainWindowPos.ToString(), RegistryValueKind.String, true);
        }
    }
}
