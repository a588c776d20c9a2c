/*
 * Window with three handlers. One starts a process from a packed string, one closes the window,
 * and one saves the checkbox state to the encrypted settings store.
 */
using System.Diagnostics;
using System.Windows;

namespace App.Imaging
{
    /// <summary>
    /// Interaction logic for GettingStarted.xaml
    /// </summary>
    public partial class GettingStartedWindow : Window
    {
        public GettingStartedWindow()
        {
            InitializeComponent();
        }

        private void viewQuickStart(object sender, RoutedEventArgs e)
        {
            // The string read at index 2009 goes straight to Process.Start, which hands it to the
            // shell.
            Process.Start(PackedStringReader.ReadString(2009));
        }

        private void closeGettingStarted(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void dontShowAgainCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // CustomSizesWindow's constructor reads this same key to set its own checkbox.
            string keyName = PackedStringReader.ReadString(2267);
            bool? x = DontShowAgainCheckBox.IsChecked;
            EncryptedSettingsStore.SetBool(keyName, x.Value);
        }
    }
}
