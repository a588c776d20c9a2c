/*
 * A startup help window with a quick-start link and a checkbox that stores whether to hide it.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace Mosaic
{
	public partial class GettingStartedWindow : Window
	{
		public GettingStartedWindow()
		{
			InitializeComponent();
		}

		private void viewQuickStart(object sender, RoutedEventArgs e)
		{
			Process.Start("https://www.photo-tiles.example/help.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_quickstart#quick-start-video");
		}

		private void closeGettingStarted(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void dontShowAgainCheckbox_Checked(object sender, RoutedEventArgs e)
		{
			// Stores the checkbox state under the same key that PreferencesWindow reads and
			// inverts.
			PersistentStore.SetBool(AppConstants.GettingStartedHiddenKey, dontShowCheckBox.IsChecked.Value);
		}
	}
}
