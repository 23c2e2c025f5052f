using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using ElriBex;

namespace CalvaLix
{
    /// <summary>
    /// Tells that a newer version is available beside the installed one, and asks what to do.
    /// </summary>
    public partial class AppUpdateWindow : Window
    {
        private readonly string ReleaseNotesLink;

        /// <summary>
        /// Stays Nothing when the window is closed without pressing a button; the updater's Closed
        /// handler then changes no saved state.
        /// </summary>
        internal ZaltefenUpdater.AppUpdateUserPromptChoices UserPromptChoice { get; private set; } = ZaltefenUpdater.AppUpdateUserPromptChoices.Nothing;

        public AppUpdateWindow(string appName, Version latestVersion, Version installedVersion, string releaseNotesLink, ImageSource appIcon)
        {
            InitializeComponent();

            ReleaseNotesLink = releaseNotesLink;
            if (appIcon != null)
            {
                Icon = appIcon;
            }

            HeaderText.Text = "A new version of " + appName + " is available.";
            VersionText.Text = appName + " " + latestVersion + " is available; you have " + installedVersion + ". Would you like to install it now?";
            // With no link, the release-notes text is hidden, so its click handler never runs with
            // an empty link.
            if (string.IsNullOrWhiteSpace(releaseNotesLink))
            {
                ReleaseNotesText.Visibility = Visibility.Collapsed;
            }
        }

        private void ReleaseNotesLink_Click(object sender, RoutedEventArgs e)
        {
            // A link that cannot be opened is only logged; the window stays open and the user can
            // still choose.
            try
            {
                Process.Start(ReleaseNotesLink);
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to open release notes.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
        }

        private void InstallUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithChoice(ZaltefenUpdater.AppUpdateUserPromptChoices.InstallUpdate);
        }

        private void RemindMeLaterButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithChoice(ZaltefenUpdater.AppUpdateUserPromptChoices.RemindMeLater);
        }

        private void SkipThisVersionButton_Click(object sender, RoutedEventArgs e)
        {
            CloseWithChoice(ZaltefenUpdater.AppUpdateUserPromptChoices.SkipThisVersion);
        }

        /// <summary>
        /// The choice must be set before Close, because the updater's Closed handler reads
        /// UserPromptChoice.
        /// </summary>
        private void CloseWithChoice(ZaltefenUpdater.AppUpdateUserPromptChoices choice)
        {
            UserPromptChoice = choice;
            Close();
        }
    }
}
