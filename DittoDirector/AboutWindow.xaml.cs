using System.Reflection;
using System.Windows;

namespace DittoDirector
{
    /// <summary>
    /// The product name and version, and the user's own check for updates.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow(DittoDirectorNative.DittoDirectorNative dittoNative)
        {
            InitializeComponent();

            Assembly assembly = Assembly.GetExecutingAssembly();
            // The assembly must carry an AssemblyProductAttribute, or this line throws.
            ProductNameText.Text = assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            VersionText.Text = "Version " + assembly.GetName().Version;
        }

        private void CheckForUpdatesButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes true as forceCheck to mark this as the user's own check. Unlike the startup
            // check, it skips the registry and admin conditions.
            App.CheckForUpdatesAsync(Dispatcher, true);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
