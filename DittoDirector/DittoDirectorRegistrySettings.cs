using ElriBex;

namespace DittoDirector
{
    /// <summary>
    /// Settings that an administrator sets in the registry: the current user's value first, then the local machine's.
    /// </summary>
    public static class DittoDirectorRegistrySettings
    {
        public static bool DisableAutoUpdates
        {
            get
            {
                bool disableAutoUpdates;
                string value = ZaltefenWindowsRegistry.Read(RegistryRootKeys.HKEY_CURRENT_USER_AND_LOCAL_MACHINE, DittoDirectorSettings.RegistryPath, "DisableAutoUpdates");
                // A missing or unparsable value counts as false, so auto-updates stay on unless
                // the value parses as true.
                return CalviRioExtendedFunctionality.TryParseBool(value, out disableAutoUpdates) && disableAutoUpdates;
            }
        }
    }
}
