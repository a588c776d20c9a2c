/*
 * A preferences window for the getting-started flag and for clearing stored custom sizes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mosaic
{
	public partial class PreferencesWindow : Window
	{
		public PreferencesWindow()
		{
			InitializeComponent();
			bool gettingStartedHidden = PersistentStore.GetBool(AppConstants.GettingStartedHiddenKey);
			// The store keeps "hidden" while the checkbox means "show", so the value is negated.
			showAtStartupCheckBox.IsChecked = !gettingStartedHidden;
			clearedMessage.Visibility = Visibility.Hidden;
		}

		private void changeGettingStartedCheckbox(object sender, RoutedEventArgs e)
		{
			// An unchecked or indeterminate checkbox both count as hidden.
			bool gettingStartedHidden = showAtStartupCheckBox.IsChecked != true;
			PersistentStore.SetBool(AppConstants.GettingStartedHiddenKey, gettingStartedHidden);
		}

		private void deleteAllCustomSizesButton_Click(object sender, RoutedEventArgs e)
		{
			// Deletes every stored custom size under one key, then shows the confirmation.
			PersistentStore.RemoveValue(AppConstants.CustomSizesKey);
			clearedMessage.Visibility = Visibility.Visible;
		}
	}
}
