namespace ElriBex
{
    /// <summary>
    /// Registry hives that ZaltefenWindowsRegistry reads and writes.  HKEY_CURRENT_USER_AND_LOCAL_MACHINE reads the current user first, then the local machine.
    /// </summary>
    public enum RegistryRootKeys
    {
        UNKNONWN,
        HKEY_CLASSES_ROOT,
        HKEY_CURRENT_USER,
        HKEY_LOCAL_MACHINE,
        HKEY_CURRENT_USER_AND_LOCAL_MACHINE
    }
}
