/*
 * Window that sets its checkbox from a stored flag on startup and can delete a stored key, then
 * switches the status line's visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Imaging
{
    /// <summary>
    /// Interaction logic for SizeManagementDialog.xaml
    /// </summary>
    public partial class CustomSizesWindow : Window
    {
        public CustomSizesWindow()
        {
            InitializeComponent();
            // Reads the same key that GettingStartedWindow writes, so both windows share one flag.
            bool showGettingStarted = EncryptedSettingsStore.GetBool(PackedStringReader.ReadString(2267));
            // The flag becomes 1 or 0 and is compared with a packed integer. The box is checked
            // only when the two are equal.
            DontShowAgainCheckBox.IsChecked = new bool?((showGettingStarted ? 1 : 0) == PackedDataReader.ReadInt32(1228));
            // Visibility comes from a packed integer cast to the enum. The delete handler later
            // applies a different packed value.
            StatusTextBlock.Visibility = (Visibility)PackedDataReader.ReadInt32(1232);
        }

        private void deleteAllCustomSizesButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes the entry under the string read at 2584 without asking for confirmation.
            EncryptedSettingsStore.RemoveKey(PackedStringReader.ReadString(2584));
            StatusTextBlock.Visibility = (Visibility)PackedDataReader.ReadInt32(1208);
        }
    }
}
