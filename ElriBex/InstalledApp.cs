/*
 * Describes an application found on the machine and can build one from a Windows shortcut file.
 * GetInstalledAppFromShortcut resolves the shortcut's target and keeps it only if the target is an
 * existing .exe that no filter matches. From that target it then derives the ID, icon, Base64 icon
 * text and product version, and fills a new instance. The two constructors only set fields
 * directly, and ToString gives a short text form of the main fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace ElriBex
{
    public class InstalledApp
    {
        /// <summary>
        /// Indicates that the ID is a GUID
        /// </summary>
        public bool IDisGUID = true;

        public bool AutoClose;

        public ImageSource Icon;

        /// <summary>
        /// When the instance is built from a shortcut, this holds the Base64 text of Icon; ToString
        /// shows at most its first 50 characters.
        /// </summary>
        public string IconString;

        /// <summary>
        /// Unique ID
        /// </summary>
        public string ID;

        /// <summary>
        /// Local folder where the install occurred
        /// </summary>
        public string InstallLocation;

        /// <summary>
        /// Name of the app
        /// </summary>
        public string Name;

        /// <summary>
        /// Process name to search for
        /// </summary>
        public string ProcessName;

        /// <summary>
        /// Version of the app
        /// </summary>
        public string Version;

        /// <summary>
        /// Leaves every field at its default, so IDisGUID stays true and the strings stay null.
        /// </summary>
        public InstalledApp()
        {
        }

        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="processName"></param>
        public InstalledApp(string id, string name, string processName)
        {
            // Sets only ID, Name and ProcessName; IDisGUID stays true and the other fields keep
            // their defaults.
            ID = id;
            Name = name;
            ProcessName = processName;
        }

        public bool Close()
        {
            return false;
        }

        public override string ToString()
        {
            // IconString longer than 50 characters is cut to 50 plus "...", so a 2,000-character
            // Base64 icon prints as 53 characters; Version, ProcessName, AutoClose and Icon are
            // left out.
            return ("InstalledApp" +
                ", ID: " + (ID == null ? "[null]" : ID) +
                ", Name: " + (Name == null ? "[null]" : Name) +
                ", InstallLocation: " + (InstallLocation == null ? "[null]" : InstallLocation) +
                ", IconString: " + (IconString == null ? "[null]" : (IconString.Length <= 50 ? IconString : IconString.Substring(0, 50) + "...")));
        }

        /// <summary>
        /// Get an installed app from a shortcut
        /// </summary>
        /// <param name="fileInfo"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        internal static InstalledApp GetInstalledAppFromShortcut(FileInfo fileInfo, List<string> filters)
        {
            // Each rejection below returns null: a missing file, an empty name, an empty target, a
            // target that is not an .exe or does not exist, or a filter match.
            if (fileInfo == null)
            {
                return null;
            }

            var appName = fileInfo.Name;

            if (string.IsNullOrEmpty(appName))
            {
                return null;
            }

            // Strips the extension from the display name, e.g. "Editor.lnk" becomes "Editor".
            if (appName.EndsWith(fileInfo.Extension))
            {
                appName = appName.Substring(0, appName.Length - fileInfo.Extension.Length);
            }

            var shortcutTarget = ZaltefenWindowsEnvironment.GetShortcutTarget(fileInfo.FullName);

            if (string.IsNullOrEmpty(shortcutTarget))
            {
                return null;
            }

            // The check ignores case, so "app.Exe" passes, while targets such as .bat files or
            // documents are dropped.
            if (!shortcutTarget.ToUpper().EndsWith(".EXE"))
            {
                JalriLixLogger.WriteLine("[SQWPF] [InstalledApp] Excluding shortcut target because it does not end with approved app extension " + shortcutTarget, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                return null;
            }

            if (!File.Exists(shortcutTarget))
            {
                JalriLixLogger.WriteLine("[SQWPF] [InstalledApp] ERROR: Could not find/access " + shortcutTarget + " read from " + fileInfo.FullName, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                return null;
            }

            // From here the target path is upper-cased, so the ID and InstallLocation stored below
            // are upper-case as well.
            shortcutTarget = shortcutTarget.ToUpper();
            var appNameUpper = appName.ToUpper();

            // Each filter is trimmed and blank ones are skipped. A case-insensitive substring
            // match against the app name, the target path or the shortcut's own path excludes the
            // app; e.g. the filter " uninstall " excludes a shortcut named "Uninstall Editor".
            if (filters != null)
            {
                foreach (var filter in filters)
                {
                    var filterToUse = filter.Trim();
                    if (!string.IsNullOrEmpty(filterToUse))
                    {
                        if (appNameUpper.Contains(filterToUse.ToUpper()))
                        {
                            JalriLixLogger.WriteLine("[SQWPF] [InstalledApp] Excluding app " + appNameUpper + " because of app name containing filter " + filterToUse, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                            return null;
                        }

                        if (shortcutTarget.Contains(filterToUse.ToUpper()))
                        {
                            JalriLixLogger.WriteLine("[SQWPF] [InstalledApp] Excluding app " + appNameUpper + " because of shortcut target containing filter " + filterToUse + ": " + shortcutTarget, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                            return null;
                        }

                        if (fileInfo.FullName.ToUpper().Contains(filterToUse.ToUpper()))
                        {
                            JalriLixLogger.WriteLine("[SQWPF] [InstalledApp] Excluding app " + appNameUpper + " because of shortcut file path containing filter " + filterToUse + ": " + fileInfo.FullName, JalriLixLogger.JalriLixLoggingLevel.Verbose);
                            return null;
                        }
                    }
                }
            }

            // The ID is the target's file name after the last backslash, e.g. C:\TOOLS\EDITOR.EXE
            // gives EDITOR.EXE; a path without a backslash is used whole.
            var installLocation = shortcutTarget;
            var id = installLocation;

            if (id.Contains("\\"))
            {
                var lastIndexOfBackslash = id.LastIndexOf("\\") + 1;
                id = id.Substring(lastIndexOfBackslash, id.Length - lastIndexOfBackslash).Trim();
            }

            // The icon is taken from the executable first, and the shortcut file's own icon is
            // used when that yields null.
            var icon = ZaltefenWindowsSystemFunctions.GetFileIcon(shortcutTarget, true);

            if (icon == null)
            {
                JalriLixLogger.WriteLine("[SQWPF] [InstalledApp] App " + shortcutTarget + " does not have icon in assembly, must use shortcut icon.", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                icon = ZaltefenWindowsSystemFunctions.GetFileIcon(fileInfo.FullName, true);
            }

            var iconImage = AlmeZa.ConvertIconToImageSource(icon);

            // ProductVersion is read from the executable's version resource and can be null when
            // the file has none.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(shortcutTarget).ProductVersion;

            // The ID here is a file name, so IDisGUID is false; InstallLocation receives the full
            // upper-cased executable path, not its folder.
            var installedApp = new InstalledApp
            {
                ID = id,
                IDisGUID = false,
                Name = appName,
                InstallLocation = shortcutTarget,
                Icon = iconImage,
                IconString = AlmeZa.ConvertImageSourceToBase64String(iconImage),
                Version = version
            };

            return installedApp;
        }
    }
}
