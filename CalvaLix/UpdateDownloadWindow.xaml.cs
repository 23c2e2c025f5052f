using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using ElriBex;

namespace CalvaLix
{
    /// <summary>
    /// Downloads the installer of the update with its progress and checks its DSA signature against the public key
    /// that the updated assembly carries ([assembly: AssemblyMetadata("DsaPublicKey", "&lt;DSAKeyValue&gt;...")]).
    /// InstallerPath is set only when the check passed.
    /// </summary>
    public partial class UpdateDownloadWindow : Window
    {
        /// <summary>
        /// The updated assembly must carry metadata under this key. Without it DsaPublicKey is null
        /// and verification always fails.
        /// </summary>
        public const string DsaPublicKeyMetadata = "DsaPublicKey";

        private readonly string AppName;
        private readonly string DownloadLink;
        private readonly string DsaSignature;
        private readonly string DsaPublicKey;
        private readonly string DownloadPath;
        private WebClient Downloader;

        public string InstallerPath { get; private set; }

        public UpdateDownloadWindow(string appName, Version latestVersion, Assembly assemblyToUpdate, string downloadLink, string dsaSignature, ImageSource appIcon)
        {
            InitializeComponent();

            AppName = appName;
            DownloadLink = downloadLink;
            DsaSignature = dsaSignature;
            // Null when the key is absent; if the key appears more than once, the first value
            // wins.
            DsaPublicKey = assemblyToUpdate.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Where(metadata => metadata.Key == DsaPublicKeyMetadata)
                .Select(metadata => metadata.Value)
                .FirstOrDefault();
            // The GUID ("N" form, 32 hex digits) keeps repeated downloads of the same version
            // apart, e.g. "App 2.1 <32 hex>.msi" in the temp folder.
            DownloadPath = Path.Combine(Path.GetTempPath(), appName + " " + latestVersion + " " + Guid.NewGuid().ToString("N") + ".msi");
            if (appIcon != null)
            {
                Icon = appIcon;
            }

            StatusText.Text = "Downloading " + appName + " " + latestVersion + "...";
        }

        private void UpdateDownloadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Downloader = new WebClient();
                // WebClient raises its async events on the thread that started the download, here
                // the UI thread, so the progress bar can be set directly.
                Downloader.DownloadProgressChanged += (s, args) => DownloadProgress.Value = args.ProgressPercentage;
                Downloader.DownloadFileCompleted += Downloader_DownloadFileCompleted;
                Downloader.DownloadFileAsync(new Uri(DownloadLink), DownloadPath);
            }
            catch (Exception ex)
            {
                ShowFailure("Unable to download the update.", ex);
            }
        }

        private void Downloader_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Downloader is cleared first so that the Close below does not trigger CancelAsync in
            // the Closing handler on a finished download.
            Downloader.Dispose();
            Downloader = null;

            // Cancellation only comes from the Closing handler. The window is already closing, so
            // only the partial file is removed.
            if (e.Cancelled)
            {
                DeleteDownload();
                return;
            }

            if (e.Error != null)
            {
                ShowFailure("Unable to download the update.", e.Error);
                return;
            }

            if (!ZaltefenUpdater.VerifyInstallerSigning(DownloadPath, DsaSignature, DsaPublicKey))
            {
                ShowFailure("The downloaded update could not be verified and will not be installed. Contact " + ZaltefenUpdater.SupportContact + ".", null);
                return;
            }

            // Only a verified file is handed out; the updater installs only when InstallerPath is
            // not empty.
            InstallerPath = DownloadPath;
            Close();
        }

        /// <summary>
        /// Keeps the window open with the message and turns Cancel into Close. InstallerPath stays
        /// null, so nothing is installed.
        /// </summary>
        private void ShowFailure(string message, Exception ex)
        {
            JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: " + message + (ex == null ? "" : "  Exception: " + ex.Message), JalriLixLogger.JalriLixLoggingLevel.Error);
            DeleteDownload();
            Title = AppName + " Update";
            StatusText.Text = message;
            CancelButton.Content = "Close";
        }

        private void DeleteDownload()
        {
            try
            {
                File.Delete(DownloadPath);
            }
            catch (Exception ex)
            {
                JalriLixLogger.WriteLine("[UX] [Update] [SQUPDATER] ERROR: Unable to delete the download.  Exception: " + ex.Message, JalriLixLogger.JalriLixLoggingLevel.Error);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing during a download cancels it; the completed handler then deletes the partial
        /// file.
        /// </summary>
        private void UpdateDownloadWindow_Closing(object sender, CancelEventArgs e)
        {
            if (Downloader != null)
            {
                Downloader.CancelAsync();
            }
        }
    }
}
