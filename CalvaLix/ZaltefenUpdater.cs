/*
 * Checks a remote XML appcast for a newer version of a given assembly, asks the user through a
 * dialog, downloads the installer through a second dialog, and launches it through a generated
 * batch file that runs msiexec and then restarts the app. The constructor reads the product and
 * company names from the assembly's attributes and builds a per-user registry path from them. From
 * that path it loads the saved preferences: whether checks are on, the last check time, the
 * skipped version, the remind-later flag and the first-run flag. PerformCheckForUpdates is reached
 * through CheckForUpdates or CheckForUpdatesAsync; it downloads and parses the appcast, writes
 * state back to the registry and opens AppUpdateWindow, whose Closed handler either starts the
 * download or saves remind-later or skip. UpdateDownloadWindow's Closed handler passes the
 * installer path to InstallUpdate, which ends the process unless AppWillHandleClosing is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Reflection;
using System.Windows.Threading;
using System.Net;
using System.IO;
using System.Xml;
using ElriBex;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace CalvaLix
{
    /// <summary>
    /// Derives from UserControl so it can register and raise bubbling routed events through
    /// AddHandler and RaiseEvent.
    /// </summary>
    public class ZaltefenUpdater : UserControl
    {
        /// <summary>
        /// Raised by DownloadAndCheckUpdate just before the download dialog is created or shown,
        /// after the user has chosen to install.
        /// </summary>
        public static readonly RoutedEvent DownloadingUpdateEvent = EventManager.RegisterRoutedEvent("DownloadingUpdate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZaltefenUpdater));
        public event RoutedEventHandler DownloadingUpdate { add { AddHandler(DownloadingUpdateEvent, value); } remove { RemoveHandler(DownloadingUpdateEvent, value); } }
        private void RaiseDownloadingUpdateEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DownloadingUpdateEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Raised by InstallUpdate before the batch file is written, so handlers run before the
        /// process may be ended by Environment.Exit.
        /// </summary>
        public static readonly RoutedEvent InstallingUpdateEvent = EventManager.RegisterRoutedEvent("InstallingUpdate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ZaltefenUpdater));
        public event RoutedEventHandler InstallingUpdate { add { AddHandler(InstallingUpdateEvent, value); } remove { RemoveHandler(InstallingUpdateEvent, value); } }
        private void RaiseInstallingUpdateEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(InstallingUpdateEvent);
            RaiseEvent(newEventArgs);
        }

        public static string SupportContact = "your IT administrator";
        /// <summary>
        /// When true, InstallUpdate starts the installer batch but does not call Environment.Exit,
        /// leaving shutdown to the host app.
        /// </summary>
        public bool AppWillHandleClosing;
        /// <summary>
        /// Defaults to true and is replaced only when the saved registry value parses; nothing in
        /// this class writes it back. When false, PerformCheckForUpdates returns false before any
        /// other step, even for forced checks.
        /// </summary>
        private bool _CheckForUpdate = true;
        public bool CheckForUpdate
        {
            get { return _CheckForUpdate; }
        }
        /// <summary>
        /// Loaded from the registry. While false, the constructor sends stats. It becomes true and
        /// is saved only after an appcast has been parsed successfully.
        /// </summary>
        private bool _DidRunOnce;
        public bool DidRunOnce
        {
            get { return _DidRunOnce; }
        }
        /// <summary>
        /// When set, every check replaces the process-wide ServicePointManager.SecurityProtocol
        /// with TLS 1.2 alone before downloading, which also affects other requests in the process.
        /// </summary>
        public bool ForceTLS12;
        /// <summary>
        /// Required by async checks: those run on a thread-pool thread, so window creation and
        /// ShowDialog are marshalled through this dispatcher. A missing dispatcher makes an async
        /// check throw.
        /// </summary>
        public Dispatcher UiThreadDispatcher;

        private ImageSource AppIcon;
        private string AppName;
        private AppUpdateWindow AppUpdateWindowInstance;
        private List<Attribute> AssemblyAttributes;
        private Assembly AssemblyToUpdate;
        private string CompanyName;
        private bool EnableStatsUpdate;
        private Version InstalledVersion;
        private string InstallerPath;
        /// <summary>
        /// Local time of the last successful appcast parse. PerformCheckForUpdates uses it as the
        /// start of the three-hour remind-later wait.
        /// </summary>
        DateTime? LastCheckTime;
        DateTime? LastProfileUpdate;
        /// <summary>
        /// Hold the highest-versioned appcast item found so far. They are not cleared before a new
        /// parse, so a later check on the same instance replaces them only with a strictly higher
        /// version.
        /// </summary>
        private Version LatestVersion;
        private string LatestReleaseNotesLink;
        private string LatestDownloadLink;
        private string LatestDsaSignature;
        /// <summary>
        /// Registry subkey under HKEY_CURRENT_USER, built in the constructor, where all saved
        /// preferences are read and written.
        /// </summary>
        private string RegistryPath;
        private bool RemindMeLater;
        /// <summary>
        /// Raw version string saved when the user skips a release. It is parsed into a Version only
        /// at comparison time.
        /// </summary>
        private string SkipThisVersion;
        /// <summary>
        /// Set before the stats request is sent, so each instance attempts the stats post at most
        /// once, whether or not it succeeds.
        /// </summary>
        private bool StatsUpdated;
        private string StatsEndpoint;
        private UpdateDownloadWindow UpdateDownloadWindowInstance;
        private string UpdateEndpoint;

        /// <summary>
        /// Must be assigned before construction to take effect: the constructor copies it into
        /// ZaltefenWindowsEnvironment.AppCurrent only when that is still null.
        /// </summary>
        public static Application AppCurrent;

        /// <summary>
        /// Same as the full constructor, with no app icon passed to the dialogs.
        /// </summary>
        public ZaltefenUpdater(string updateEndpoint, Assembly assemblyToUpdate, bool enableStatsUpdate, string statsEndpoint)
            : this(updateEndpoint, assemblyToUpdate, enableStatsUpdate, statsEndpoint, null)
        {
        }

        /// <summary>
        /// Validation and loading run in a fixed order: the product and company names must be known
        /// before RegistryPath can be built and the saved values read. Any failed precondition
        /// throws a plain Exception after logging it.
        /// </summary>
        public ZaltefenUpdater(string updateEndpoint, Assembly assemblyToUpdate, bool enableStatsUpdate, string statsEndpoint, ImageSource appIcon)
        {
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Initializing updater", JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // Check to see if updateEndpoint is null/empty
            if (string.IsNullOrWhiteSpace(updateEndpoint))
            {
                string strException = "No update endpoint provided";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }

            // Check to see if assemblyToUpdate is null/empty
            if (assemblyToUpdate == null)
            {
                string strException = "No assembly to update provided";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }

            // Save URL of appcast
            UpdateEndpoint = updateEndpoint;
            // Save assembly
            AssemblyToUpdate = assemblyToUpdate;

            // Save stats values
            EnableStatsUpdate = enableStatsUpdate;
            // May be null or blank. In that case UpdateStats returns without sending anything.
            StatsEndpoint = statsEndpoint;

            // Save app icon
            AppIcon = appIcon;

            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     UpdateEndpoint       " + (UpdateEndpoint == null ? "[null]" : UpdateEndpoint), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     EnableStatsUpdate    " + EnableStatsUpdate.ToString(), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     StatsEndpoint        " + (StatsEndpoint == null ? "[null]" : StatsEndpoint), JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // Make sure assembly to update has a module
            if (AssemblyToUpdate.ManifestModule == null)
            {
                string strException = "AssemblyToUpdate has no ManifestModule";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }

            // Load assembly attributes
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Reading assembly attributes", JalriLixLogger.JalriLixLoggingLevel.Verbose);
            // Each CustomAttributeData is turned into a live Attribute instance by
            // CreateAttribute. An attribute constructor that throws propagates out of this
            // constructor.
            AssemblyAttributes = new List<Attribute>();
            foreach (var attributeData in AssemblyToUpdate.GetCustomAttributesData())
            {
                AssemblyAttributes.Add(CreateAttribute(attributeData));
            }
            // An assembly that carries no custom attributes at all fails here.
            if (AssemblyAttributes == null || AssemblyAttributes.Count == 0)
            {
                string strException = "Unable to load assembly attributes";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }

            // Load app name and company name
            var attr = FindAttribute(typeof(AssemblyProductAttribute)) as AssemblyProductAttribute;
            var comp = FindAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
            AppName = attr != null ? attr.Product : null;
            CompanyName = comp != null ? comp.Company : null;

            // Check to see app name is null/empty
            if (string.IsNullOrWhiteSpace(AppName))
            {
                string strException = "Unable to retrieve app name";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }
            if (string.IsNullOrWhiteSpace(CompanyName))
            {
                string strException = "Unable to retrieve company name";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }

            // Set app name in ZaltefenWindowsEnvironment class
            if (string.IsNullOrWhiteSpace(ZaltefenWindowsEnvironment.AppName))
            {
                ZaltefenWindowsEnvironment.AppName = AppName;
            }

            // Set app current instance in ZaltefenWindowsEnvironment class
            if (ZaltefenWindowsEnvironment.AppCurrent == null && AppCurrent != null)
            {
                ZaltefenWindowsEnvironment.AppCurrent = AppCurrent;
            }

            // Load installed version
            InstalledVersion = AssemblyToUpdate.GetName().Version;

            // Set app version in ZaltefenWindowsEnvironment class
            if (string.IsNullOrWhiteSpace(ZaltefenWindowsEnvironment.AppVersion))
            {
                ZaltefenWindowsEnvironment.AppVersion = InstalledVersion.ToString();
            }

            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     AppName             " + AppName, JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     CompanyName         " + CompanyName, JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     InstalledVersion    " + InstalledVersion.ToString(), JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // Load saved values
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Reading saved values", JalriLixLogger.JalriLixLoggingLevel.Verbose);
            // For company "MyCo" and product "MyApp" this gives "Software\MyCo\MyApp\AutoUpdate".
            RegistryPath = "Software\\" + CompanyName + "\\" + AppName + "\\AutoUpdate";
            // The dictionary may be null or lack keys. ParseRegistryValue returns null in both
            // cases, and the parse steps below then keep their defaults.
            Dictionary<string, object> regValues = ZaltefenWindowsRegistry.GetAllValues(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath);
            string checkForUpdateStr = ParseRegistryValue(regValues, "CheckForUpdate");
            string savedLastCheckTimeStr = ParseRegistryValue(regValues, "LastCheckTime");
            string skipThisVersionStr = ParseRegistryValue(regValues, "SkipThisVersion");
            string didRunOnceStr = ParseRegistryValue(regValues, "DidRunOnce");
            string savedLastProfileUpdateStr = ParseRegistryValue(regValues, "LastProfileUpdate");
            string remindMeLaterStr = ParseRegistryValue(regValues, "RemindMeLater");
            
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     CheckForUpdate      " + (checkForUpdateStr == null ? "[null]" : checkForUpdateStr), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     LastCheckTime       " + (savedLastCheckTimeStr == null ? "[null]" : savedLastCheckTimeStr), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     SkipThisVersion     " + (skipThisVersionStr == null ? "[null]" : skipThisVersionStr), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     DidRunOnce          " + (didRunOnceStr == null ? "[null]" : didRunOnceStr), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     LastProfileUpdate   " + (savedLastProfileUpdateStr == null ? "[null]" : savedLastProfileUpdateStr), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     RemindMeLater       " + (remindMeLaterStr == null ? "[null]" : remindMeLaterStr), JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // Parse saved values
            bool tempBool = false;
            DateTime? tempDateTime = null;

            // TryParseBool receives the current value as a fallback, and the field is overwritten
            // only when it reports success. Missing or unparsable entries therefore leave
            // CheckForUpdate true and the other flags false.
            tempBool = CheckForUpdate;
            if (CalviRioExtendedFunctionality.TryParseBool(checkForUpdateStr, _CheckForUpdate, out tempBool))
            {
                _CheckForUpdate = tempBool;
            }
            tempDateTime = LastCheckTime;
            // LastCheckTime changes only when parsing succeeds and yields a value; otherwise it
            // stays null, which disables the remind-later time gate.
            if (CalviRioExtendedFunctionality.TryParseDateTime(savedLastCheckTimeStr, out tempDateTime) && tempDateTime.HasValue)
            {
                LastCheckTime = tempDateTime;
            }
            // Copied as-is and possibly null. PerformCheckForUpdates compares it only when it is
            // non-empty.
            SkipThisVersion = skipThisVersionStr;
            tempBool = DidRunOnce;
            if (CalviRioExtendedFunctionality.TryParseBool(didRunOnceStr, _DidRunOnce, out tempBool))
            {
                _DidRunOnce = tempBool;
            }
            tempDateTime = LastCheckTime;
            if (CalviRioExtendedFunctionality.TryParseDateTime(savedLastProfileUpdateStr, out tempDateTime) && tempDateTime.HasValue)
            {
                LastProfileUpdate = tempDateTime;
            }
            tempBool = RemindMeLater;
            if (CalviRioExtendedFunctionality.TryParseBool(remindMeLaterStr, RemindMeLater, out tempBool))
            {
                RemindMeLater = tempBool;
            }

            // Validate server certificates
            ServicePointManager.ServerCertificateValidationCallback -= CertificateValidation;
            ServicePointManager.ServerCertificateValidationCallback += CertificateValidation;

            // Send profile if this is first time update has run
            if (!DidRunOnce)
            {
                UpdateStats();
            }
        }
        
        /// <summary>
        /// Runs when AppUpdateWindow closes. The choice is read before the reference is cleared,
        /// and clearing it makes the next check build a fresh window.
        /// </summary>
        void AppUpdateWindowInstance_Closed(object sender, EventArgs e)
        {
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] App update window closed", JalriLixLogger.JalriLixLoggingLevel.Verbose);

            AppUpdateUserPromptChoices userChoice = AppUpdateWindowInstance.UserPromptChoice;
            AppUpdateWindowInstance = null;

            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] User app update choice: " + userChoice.ToString(), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            switch (userChoice)
            {
                case AppUpdateUserPromptChoices.InstallUpdate:
                    // Download and check update
                    DownloadAndCheckUpdate();
                    break;
                case AppUpdateUserPromptChoices.RemindMeLater:
                    // Save remind me later
                    try
                    {
                        // Saved as the bool's ToString text. LastCheckTime was already written by
                        // the check that showed this window, so the three-hour wait counts from
                        // that check.
                        RemindMeLater = true;
                        ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "RemindMeLater", RemindMeLater.ToString());
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to save RemindMeLater.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    }
                    break;
                case AppUpdateUserPromptChoices.SkipThisVersion:
                    // Save skip this version
                    try
                    {
                        SkipThisVersion = LatestVersion.ToString();
                        ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "SkipThisVersion", SkipThisVersion);
                    }
                    catch (Exception ex)
                    {
                        JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to save SkipThisVersion.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    }
                    break;
                case AppUpdateUserPromptChoices.Nothing:
                default:
                    break;
            }
        }

        /// <summary>
        /// Rejects any reported SSL policy error or a certificate that is not X509Certificate2.
        /// Otherwise the result depends additionally on X509Certificate2.Verify building a chain
        /// under its default policy.
        /// </summary>
        private static bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None || !(certificate is X509Certificate2))
            {
                return false;
            }

            return ((X509Certificate2)certificate).Verify();
        }

        /// <summary>
        /// Runs when the download dialog closes. The installer path is read before the reference is
        /// cleared.
        /// </summary>
        void UpdateDownloadWindowInstance_Closed(object sender, EventArgs e)
        {
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Update download window closed", JalriLixLogger.JalriLixLoggingLevel.Verbose);

            InstallerPath = UpdateDownloadWindowInstance.InstallerPath;
            UpdateDownloadWindowInstance = null;

            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Installer path: " + (InstallerPath == null ? "[null]" : InstallerPath), JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // A blank path means no installer file was produced, so nothing is installed.
            if (!string.IsNullOrWhiteSpace(InstallerPath))
            {
                InstallUpdate();
            }
        }

        /// <summary>
        /// Runs the check synchronously on the caller's thread. Because the windows are modal, it
        /// returns only after the prompt, and any download it triggers, have closed.
        /// </summary>
        public bool CheckForUpdates()
        {
            return CheckForUpdates(false);
        }

        /// <summary>
        /// forceCheck bypasses the remind-later wait and the skipped version, but not a
        /// CheckForUpdate value of false. The return value is true only when the update window was
        /// shown.
        /// </summary>
        public bool CheckForUpdates(bool forceCheck)
        {
            return PerformCheckForUpdates(false, forceCheck);
        }

        public void CheckForUpdatesAsync()
        {
            CheckForUpdatesAsync(false);
        }

        /// <summary>
        /// Runs PerformCheckForUpdates on a thread-pool thread through the delegate's BeginInvoke
        /// and discards its result. The delegate is passed as AsyncState so the callback can call
        /// EndInvoke on it.
        /// </summary>
        public void CheckForUpdatesAsync(bool forceCheck)
        {
            CheckForUpdatesAsyncDelegate del = PerformCheckForUpdates;
            del.BeginInvoke(true, forceCheck, new AsyncCallback(DelegateDidCallback), del);
        }

        /// <summary>
        /// EndInvoke rethrows anything the worker threw, such as the missing-dispatcher exception.
        /// Catching it here turns it into a log entry instead of letting it escape the pool thread.
        /// </summary>
        void DelegateDidCallback(IAsyncResult ar)
        {
            try
            {
                ((CheckForUpdatesAsyncDelegate)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to check for updates.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
        }

        void DownloadAndCheckUpdate()
        {
            // Raise downloading update event
            RaiseDownloadingUpdateEvent();

            // Reuses an existing download window if one is still referenced; the reference is
            // cleared in its Closed handler.
            if (UpdateDownloadWindowInstance == null)
            {
                UpdateDownloadWindowInstance = new UpdateDownloadWindow(AppName, LatestVersion, AssemblyToUpdate, LatestDownloadLink, LatestDsaSignature, AppIcon);
                UpdateDownloadWindowInstance.Closed += UpdateDownloadWindowInstance_Closed;
            }

            UpdateDownloadWindowInstance.Topmost = true;
            // ShowDialog blocks until the download window closes, after its Closed handler has
            // run.
            UpdateDownloadWindowInstance.ShowDialog();
        }

        /// <summary>
        /// Writes a uniquely named .cmd file to the temp folder and runs it hidden. The file holds
        /// three lines in order: install the MSI with msiexec /i, change to the app's current
        /// directory, then run the app's original command line to relaunch it.
        /// </summary>
        void InstallUpdate()
        {
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Installing update.");

            // Raise installing update event
            RaiseInstallingUpdateEvent();

            // Generate CMD batch file
            string batchFile = Environment.ExpandEnvironmentVariables("%temp%\\" + Guid.NewGuid() + ".cmd");
            string commandLine = "msiexec /i \"" + InstallerPath + "\"";
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Generating MSI batch in " + Path.GetFullPath(batchFile));
            StreamWriter sw = new StreamWriter(batchFile);
            sw.WriteLine(commandLine);
            sw.WriteLine("cd \"" + Environment.CurrentDirectory + "\"");
            // Environment.CommandLine includes the executable path and its original arguments, so
            // the relaunch runs the same invocation.
            sw.WriteLine(Environment.CommandLine);
            sw.Close();

            // Create install process
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Going to execute batch: " + batchFile);
            System.Diagnostics.Process installProcess = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    FileName = batchFile,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                }
            };
            installProcess.Start();

            // Quit app
            if (!AppWillHandleClosing)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Returns null for a null dictionary or a missing key; any present value is turned into a
        /// string with ToString.
        /// </summary>
        string ParseRegistryValue(Dictionary<string, object> regValues, string key)
        {
            string value = null;
            if (regValues != null && regValues.ContainsKey(key))
            {
                value = regValues[key].ToString();
            }
            return value;
        }

        /// <summary>
        /// Gates run in this order: checks disabled, remind-later wait, missing dispatcher for
        /// async, TLS setting, download, parse, saving run-once and last-check state, version
        /// comparison, skipped version, and finally the prompt. Every early exit returns false.
        /// </summary>
        bool PerformCheckForUpdates(bool runAsync, bool forceCheck)
        {
            // If "never check for update" is checked, return
            if (!CheckForUpdate)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] CheckForUpdates is turned off.  Not performing check for updates.");
                return false;
            }

            // If forceCheck is true (user manually checked for updates), ignore remind me later
            if (!forceCheck && RemindMeLater)
            {
                // If enough time hasn't passed since last remind me later (three hours), return.
                if (LastCheckTime != null && LastCheckTime.HasValue)
                {
                    // Example: a LastCheckTime of 10:00 makes a check at 12:59 return false, while
                    // a check at 13:00 or later continues.
                    if (DateTime.Now < LastCheckTime.Value.AddHours(3))
                    {
                        JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Time to remind later hasn't yet passed.  Not performing check for updates.");
                        return false;
                    }
                }

                // Time to remind me later has passed.  Clear remind me later flag, since it will be shown next time an update is found.
                try
                {
                    // The flag is cleared before the download is attempted, so a later download
                    // failure still ends the remind-later state.
                    RemindMeLater = false;
                    ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "RemindMeLater", RemindMeLater.ToString());
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to save RemindMeLater.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
            }

            // If this is an async check for updates and we don't have a dispatcher, return
            if (runAsync && UiThreadDispatcher == null)
            {
                string strException = "No UI thread dispatcher provided";
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] " + strException, JalriLixLogger.JalriLixLoggingLevel.Error);
                throw new Exception(strException);
            }

            // If forceTLS12 is turned on, try forcing TLS1.2
            if (ForceTLS12)
            {
                try
                {
                    JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Forcing TLS 1.2");
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to force TLS 1.2.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                    return false; // This may never get called, but a failure here could affect the next call.  Be safe and bail.
                }
            }

            // Log info about check for update
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Performing " + (forceCheck ? "manual" : "automatic") + " check for updates");

            // Download appcast
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Downloading appcast", JalriLixLogger.JalriLixLoggingLevel.Verbose);
            Stream appCastStream = null;
            try
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Downloading appcast - creating request", JalriLixLogger.JalriLixLoggingLevel.Diagnostic);
                WebRequest webReq = WebRequest.Create(UpdateEndpoint);
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Downloading appcast - setting timeout", JalriLixLogger.JalriLixLoggingLevel.Diagnostic);
                // Applies to obtaining the response; any failure returns false after logging.
                webReq.Timeout = 15000; // Timeout after 15 seconds
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Downloading appcast - getting response", JalriLixLogger.JalriLixLoggingLevel.Diagnostic);
                WebResponse webResp = webReq.GetResponse();
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Downloading appcast - getting response stream", JalriLixLogger.JalriLixLoggingLevel.Diagnostic);
                appCastStream = webResp.GetResponseStream();
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to download appcast.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }

            // Null check
            // If we didn't get an appcast, we're done checking for update
            if (appCastStream == null)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] No appcast stream.  No newer version available.", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                return false;
            }

            // Parse appcast
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Parsing appcast", JalriLixLogger.JalriLixLoggingLevel.Verbose);
            try
            {
                // Local variables
                Version latestVersion = null;
                string releaseNotesLink = null;
                string downloadLink = null;
                string dsaSignature = null;

                // Xml to parse
                XmlTextReader xmlReader = new XmlTextReader(appCastStream);
                xmlReader.XmlResolver = null;
                while (xmlReader.Read())
                {
                    // Look for elements
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Elements are matched by the name as written, prefix included, so only
                        // the literal "sparkle:" prefix is recognised.
                        switch (xmlReader.Name)
                        {
                            // Release notes link
                            case "sparkle:releaseNotesLink":
                                // Get release notes link
                                releaseNotesLink = xmlReader.ReadString();
                                if (releaseNotesLink != null)
                                {
                                    releaseNotesLink = releaseNotesLink.Trim('\n');
                                }
                                break;
                            // Enclosure
                            case "enclosure":
                                // Get version
                                latestVersion = new Version(xmlReader.GetAttribute("sparkle:version"));
                                // Get download link
                                downloadLink = xmlReader.GetAttribute("url");
                                // Get dsa signature
                                dsaSignature = xmlReader.GetAttribute("sparkle:dsaSignature");
                                break;
                        }
                    }
                    // Look for end elements
                    else if (xmlReader.NodeType == XmlNodeType.EndElement)
                    {
                        // Values are committed only at </item>, so an enclosure outside an item is
                        // ignored. Example: items for 1.2, 1.5 and 1.3 leave 1.5 with its own
                        // links and signature.
                        if (xmlReader.Name == "item")
                        {
                            if (latestVersion != null && (LatestVersion == null || latestVersion.CompareTo(LatestVersion) > 0))
                            {
                                LatestVersion = latestVersion;
                                LatestReleaseNotesLink = releaseNotesLink != null ? releaseNotesLink.Trim() : releaseNotesLink;
                                LatestDownloadLink = downloadLink != null ? downloadLink.Trim() : downloadLink;
                                LatestDsaSignature = dsaSignature != null ? dsaSignature.Trim() : dsaSignature;
                            }
                            // Resetting the item's values stops the next item from inheriting a
                            // link or signature it lacks.
                            latestVersion = null;
                            releaseNotesLink = downloadLink = dsaSignature = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to parse appcast.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }
            finally
            {
                // Closes the response stream on both success and the parse-failure return.
                appCastStream.Close();
            }

            // Log available version
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     LatestVersion           " + (LatestVersion == null ? "[null]" : LatestVersion.ToString()), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     LatestReleaseNotesLink  " + (LatestReleaseNotesLink == null ? "[null]" : LatestReleaseNotesLink), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     LatestDownloadLink      " + (LatestDownloadLink == null ? "[null]" : LatestDownloadLink), JalriLixLogger.JalriLixLoggingLevel.Verbose);
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER]     LatestDsaSignature      " + (LatestDsaSignature == null ? "[null]" : LatestDsaSignature), JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // Set did run once
            if (!DidRunOnce)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Update did run once", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                try
                {
                    _DidRunOnce = true;
                    ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "DidRunOnce", DidRunOnce.ToString());
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to update did run once.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
            }

            // Update last check time
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Update last check time", JalriLixLogger.JalriLixLoggingLevel.Verbose);
            try
            {
                // Updated after every successful parse, even when no newer version exists, which
                // also restarts the three-hour remind-later wait.
                LastCheckTime = DateTime.Now;
                ZaltefenWindowsRegistry.Write(RegistryRootKeys.HKEY_CURRENT_USER, RegistryPath, "LastCheckTime", AlmeZa.ConvertDateTimeToString(LastCheckTime.Value));
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to update last check time.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
            
            // Exit function if we don't have an update available
            if (LatestVersion == null || LatestVersion.CompareTo(InstalledVersion) <= 0)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] No newer version available.", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                return false;
            }

            // If user has chosen to skip this version, don't show update window
            if (!forceCheck && !string.IsNullOrEmpty(SkipThisVersion) && new Version(SkipThisVersion).Equals(LatestVersion))
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] Skipping this version.", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                return false;
            }

            // Prompt user to update
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] There is an update available.  Showing update window.", JalriLixLogger.JalriLixLoggingLevel.Verbose);
            // A window still referenced from an earlier check is reused; the reference is cleared
            // only in its Closed handler.
            if (AppUpdateWindowInstance == null)
            {
                if (runAsync)
                {
                    // Invoke is synchronous, so the window exists before the worker thread goes on
                    // to UpdateStats and to showing it.
                    UiThreadDispatcher.Invoke((Action)(() =>
                    {
                        AppUpdateWindowInstance = new AppUpdateWindow(AppName, LatestVersion, InstalledVersion, LatestReleaseNotesLink, AppIcon);
                        AppUpdateWindowInstance.Closed += AppUpdateWindowInstance_Closed;
                    }));
                }
                else
                {
                    AppUpdateWindowInstance = new AppUpdateWindow(AppName, LatestVersion, InstalledVersion, LatestReleaseNotesLink, AppIcon);
                    AppUpdateWindowInstance.Closed += AppUpdateWindowInstance_Closed;
                }
            }

            // Update stats
            UpdateStats();

            // Show app update window
            if (runAsync)
            {
                // ShowDialog inside Invoke blocks the worker thread until the dialog closes,
                // including any download and installer launch started from its Closed handler.
                UiThreadDispatcher.Invoke((Action)(() =>
                {
                    AppUpdateWindowInstance.Topmost = true;
                    AppUpdateWindowInstance.ShowDialog();
                }));
            }
            else
            {
                AppUpdateWindowInstance.Topmost = true;
                AppUpdateWindowInstance.ShowDialog();
            }
            // Return true because we found a new version and presented the update window
            return true;
        }

        /// <summary>
        /// Posts the dictionary from ZaltefenWindowsEnvironment.GetUpdateStats as a JSON object,
        /// synchronously on the calling thread.
        /// </summary>
        private void UpdateStats()
        {
            // Don't bother sending stats if we're not to, if enpoint is null/emtpy, or if stats have already been sent
            if (!EnableStatsUpdate || string.IsNullOrWhiteSpace(StatsEndpoint) || StatsUpdated)
            {
                return;
            }

            // Log updating stats
            JalriLixLogger.WriteLine("[UX] [Update] [Stats] [SQUPDATER] Updating stats", JalriLixLogger.JalriLixLoggingLevel.Verbose);

            // Mark the stats as being updated, so it doesn't send twice.
            StatsUpdated = true;

            // Prepare data to post
            HttpWebRequest statsWebReq = (HttpWebRequest)WebRequest.Create(new Uri(StatsEndpoint));
            statsWebReq.ContentType = "application/json";
            statsWebReq.Method = "POST";

            // Get stats dictionary
            Dictionary<string, string> stats = ZaltefenWindowsEnvironment.GetUpdateStats();
            // If the stats dictionary is null, nothing is sent, but the instance still counts as
            // having sent.
            if (stats != null)
            {
                // Serialize
                string serializedString = JsonConvert.SerializeObject(stats);
                // ASCIIEncoding turns non-ASCII characters into '?'. ContentLength is the byte
                // count, so it matches what is written.
                byte[] bytes = new ASCIIEncoding().GetBytes(serializedString);
                statsWebReq.ContentLength = bytes.Length;

                // Post data
                try
                {
                    // Write request stream
                    using (Stream requestStream = statsWebReq.GetRequestStream())
                    {
                        requestStream.Write(bytes, 0, bytes.Length);
                    }

                    // Get response
                    using (HttpWebResponse webResp = (HttpWebResponse)statsWebReq.GetResponse())
                    {
                        // Only 200 counts as success. Error statuses usually arrive as a
                        // WebException from GetResponse and are logged by the catch below.
                        if (webResp.StatusCode == HttpStatusCode.OK)
                        {
                            JalriLixLogger.WriteLine("[UX] [Update] [Stats] [SQUPDATER] Successfully sent system profile", JalriLixLogger.JalriLixLoggingLevel.Verbose);
                        }
                        else
                        {
                            JalriLixLogger.WriteLine("[UX] [Update] [Stats] [SQUPDATER] Error sending system profile", JalriLixLogger.JalriLixLoggingLevel.Error);
                            JalriLixLogger.WriteLine("[UX] [Update] [Stats] [SQUPDATER]    status code: " + webResp.StatusCode.ToString(), JalriLixLogger.JalriLixLoggingLevel.Error);
                            JalriLixLogger.WriteLine("[UX] [Update] [Stats] [SQUPDATER]    status desc: " + webResp.StatusDescription, JalriLixLogger.JalriLixLoggingLevel.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    JalriLixLogger.WriteLine("[UX] [Update] [Stats] [SQUPDATER] ERROR: Exception sending system profile: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                }
            }
        }

        /// <summary>
        /// Returns true only when the installer file exists and is non-empty, the signature decodes
        /// from Base64, the public key loads from the XML format used by DSA.FromXmlString, and
        /// VerifyData accepts the signature. Each failure is logged and returns false; no exception
        /// leaves the method.
        /// </summary>
        public static bool VerifyInstallerSigning(string installerPath, string dsaSignature, string publicKey)
        {
            // Check parameters
            if (string.IsNullOrWhiteSpace(installerPath) || string.IsNullOrWhiteSpace(dsaSignature) || string.IsNullOrWhiteSpace(publicKey))
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] Mising parameters needed to verify.");
                return false;
            }

            // Read installer data
            if (!File.Exists(installerPath))
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Installer file doesn't exist: " + installerPath, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }
            byte[] installerData = null;
            try
            {
                using (Stream s = File.OpenRead(installerPath))
                {
                    // The whole installer is loaded into memory, because VerifyData takes a byte
                    // array.
                    installerData = new byte[s.Length];
                    s.Read(installerData, 0, installerData.Length);
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Unable to hash installer.  Exeption: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }
            // An empty file is rejected, since there is nothing to verify.
            if (installerData == null || installerData.Length == 0)
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] Unable to hash installer", JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }

            // Un-base signature
            byte[] decryptedSignature = null;
            try
            {
                // This step is Base64 decoding only; malformed input throws FormatException, which
                // is logged and returns false.
                decryptedSignature = Convert.FromBase64String(dsaSignature);
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Unable to un-base signature.  Exeption: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }
            if (decryptedSignature == null || decryptedSignature.Length == 0)
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Un-based signature is null or empty", JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }

            // Setup crypto service provider
            DSACryptoServiceProvider crypto = new DSACryptoServiceProvider();
            try
            {
                crypto.FromXmlString(publicKey);
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Unable to setup crypto service provider with public key.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }

            // Verify data
            try
            {
                // DSACryptoServiceProvider.VerifyData hashes the installer bytes with SHA-1 and
                // checks the DSA signature against that hash using the loaded public key.
                if (!crypto.VerifyData(installerData, decryptedSignature))
                {
                    JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Signature does not match installer", JalriLixLogger.JalriLixLoggingLevel.Error);
                    return false;
                }
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[SQUPDATER] [VERIFY] ERROR: Unable to verify signature.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
                return false;
            }

            // Return results
            return true;
        }

        # region AssemblyAttributes

        /// <summary>
        /// Rebuilds an attribute from its metadata. The constructor is invoked with the positional
        /// argument values, then each named argument is applied to a property or, failing that, to
        /// a field of the same name.
        /// </summary>
        Attribute CreateAttribute(CustomAttributeData data)
        {
            // Construct typed args
            var args = data.ConstructorArguments.Select(arg => arg.Value);
            // Construct attribute
            var attr = data.Constructor.Invoke(args.ToArray()) as Attribute;
            foreach (var named in data.NamedArguments)
            {
                // Check for property
                var asProperty = named.MemberInfo as PropertyInfo;
                if (asProperty != null)
                {
                    // Set value
                    asProperty.SetValue(attr, named.TypedValue.Value, null);
                }
                else
                {
                    // Check for field
                    var asField = named.MemberInfo as FieldInfo;
                    if (asField != null)
                    {
                        // Set value
                        asField.SetValue(attr, named.TypedValue.Value);
                    }
                }
            }
            // Return attribute
            return attr;
        }
        /// <summary>
        /// Compares exact runtime types, so subclasses of the requested attribute type are not
        /// matched; the first match in the constructor's list wins.
        /// </summary>
        Attribute FindAttribute(Type AttributeType)
        {
            // Loop through, return requested attribute
            foreach (var attr in AssemblyAttributes)
            {
                if (attr.GetType().Equals(AttributeType))
                {
                    return attr;
                }
            }
            // No attribute found, return null
            return null;
        }
        /// <summary>
        /// Reads from the attribute list built in the constructor; it does not query the assembly
        /// again.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Return title attribute
                var attr = FindAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
                return attr.Title;
            }
        }
        public string AssemblyDescription
        {
            get
            {
                // Return description attribute
                var attr = FindAttribute(typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;
                return attr.Description;
            }
        }
        public string AssemblyCopyright
        {
            get
            {
                // Return copyright attribute
                var attr = FindAttribute(typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
                return attr.Copyright;
            }
        }

        # endregion

        /// <summary>
        /// Matches PerformCheckForUpdates' signature so that CheckForUpdatesAsync can run it with
        /// BeginInvoke and EndInvoke.
        /// </summary>
        private delegate bool CheckForUpdatesAsyncDelegate(bool runAsync, bool forceCheck);

        /// <summary>
        /// Read from AppUpdateWindow.UserPromptChoice when that window closes. Nothing, and any
        /// value not listed, leave all state unchanged.
        /// </summary>
        internal enum AppUpdateUserPromptChoices
        {
            Nothing,
            SkipThisVersion,
            RemindMeLater,
            InstallUpdate
        }
    }
}
