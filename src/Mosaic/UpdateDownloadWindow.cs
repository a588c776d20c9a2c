/*
 * A window that cancels or installs an update. Both buttons call the owning MainWindow, which must
 * be one, and then close.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mosaic
{
	public partial class UpdateDownloadWindow : Window
	{
		public UpdateDownloadWindow()
		{
			InitializeComponent();
		}

		private void CancelDownload(object sender, RoutedEventArgs e)
		{
			((MainWindow)base.Owner).NoOp();
			Close();
		}

		private void InstallUpdate(object sender, RoutedEventArgs e)
		{
			((MainWindow)base.Owner).InstallUpdate();
			Close();
		}
	}
}
