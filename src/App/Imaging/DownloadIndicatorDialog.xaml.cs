/*
 * Dialog whose two buttons hand control back to the owning MainWindow2 and then close it: one
 * calls DoNothing, the other RunSetupAndExit.
 */
using System.Windows;

namespace App.Imaging
{
    /// <summary>
    /// Interaction logic for DownloadIndicatorDialog.xaml
    /// </summary>
    public partial class UpdateDownloadWindow : Window
    {
        public UpdateDownloadWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both handlers cast Owner to MainWindow2, so Owner must be set to one before the dialog
        /// is shown.
        /// </summary>
        private void CancelDownload(object sender, RoutedEventArgs e)
        {
            ((MainWindow2)Owner).DoNothing();
            Close();
        }

        private void InstallUpdate(object sender, RoutedEventArgs e)
        {
            ((MainWindow2)Owner).RunSetupAndExit();
            Close();
        }
    }
}
