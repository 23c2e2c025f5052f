using System;
using System.Configuration;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using CalvaLix;
using ElriBex;
using Zaltefen;

namespace DittoDirector
{
    public partial class App : Application
    {
        private const string TAG = "App";

        private static ZaltefenUpdater Updater;

        public App()
        {
            ZaltefenWindowsEnvironment.AppCurrent = this;
            ZaltefenUpdater.AppCurrent = this;
        }

        /// <summary>
        /// Checks the UpdateEndpoint setting's appcast for a newer version (forceCheck: the user's own check); errors are logged.
        /// </summary>
        internal static void CheckForUpdatesAsync(Dispatcher dispatcher, bool forceCheck)
        {
            try
            {
                // The updater is built once, on the first check, and then reused. Later calls only
                // swap its dispatcher and run another check.
                if (Updater == null)
                {
                    string updateEndpoint = ZaltefenConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "UpdateEndpoint");
                    Updater = new ZaltefenUpdater(updateEndpoint, Assembly.GetExecutingAssembly(), false, null);
                    Updater.AppWillHandleClosing = true;
                    // When an update starts installing, closing is handed to
                    // MainWindow.CloseBecauseOfUpdating, which disconnects from devices before
                    // shutting down.
                    Updater.InstallingUpdate += (sender, e) => DittoDirector.MainWindow.CloseBecauseOfUpdating();
                }

                // Set on every call, so the updater uses the dispatcher of the most recent caller.
                Updater.UiThreadDispatcher = dispatcher;
                Updater.CheckForUpdatesAsync(forceCheck);
            }
            catch (Exception ex)
            {
                Logger.Error(TAG, "[UX] [UPDATES] Unable to check for updates.  Exception: " + ex.Message);
            }
        }
    }
}
