using System.Windows;
using System.Windows.Controls;

namespace Mosaic
{
	public partial class PreferencesWindow : Window
	{
		public PreferencesWindow()
		{
			InitializeComponent();
			bool flag = PersistentStore.GetBool(AppConstants.GettingStartedHiddenKey);
			showAtStartupCheckBox.IsChecked = !flag;
			clearedMessage.Visibility = Visibility.Hidden;
		}

		private void changeGettingStartedCheckbox(object sender, RoutedEventArgs e)
		{
			bool flag = showAtStartupCheckBox.IsChecked != true;
			PersistentStore.SetBool(AppConstants.GettingStartedHiddenKey, flag);
		}

		private void deleteAllCustomSizesButton_Click(object sender, RoutedEventArgs e)
		{
			PersistentStore.RemoveValue(AppConstants.CustomSizesKey);
			clearedMessage.Visibility = Visibility.Visible;
		}
	}
}
