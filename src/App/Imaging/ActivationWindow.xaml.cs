/*
 * Shows the application's license state in a WPF dialog and lets the user enter a license key. On
 * load, ShowLicenseStatus gets a CodeLevel from LicenseManager and compares it with integers read
 * from PackedDataReader at fixed offsets. One branch sets the status text and button visibility
 * straight away. The other looks up a stored value in EncryptedSettingsStore, keyed by the license
 * payload, and falls back to the trial check. registerApp parses the typed key and saves it when
 * its edition passes. It then redraws the status, shows a result line and asks the owning
 * MainWindow2 to refresh.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace App.Imaging
{
    public partial class ActivationWindow : Window
    {
        public ActivationWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowLicenseStatus();
        }

        private void ShowLicenseStatus()
        {
            // ResultText's visibility is reset on every redraw, so registerApp must set its own
            // result visibility after calling this method, not before.
            ResultText.Visibility = (Visibility)PackedDataReader.ReadInt32(1236);

            // Populate the dialog box with information from the license status check.
            CodeLevel licenseStatus = LicenseManager.GetLicenseStatus();

            // If the status differs from the value at offset 1240 but matches none of the four
            // values below, StatusLabel keeps whatever content it already had, while the message
            // and all five buttons are still updated.
            if ((int)licenseStatus != PackedDataReader.ReadInt32(1240)) {
                if ((int)licenseStatus == PackedDataReader.ReadInt32(1244)) {
                    StatusLabel.Content = PackedStringReader.ReadString(2732);
                } else if ((int)licenseStatus == PackedDataReader.ReadInt32(1248)) {
                    StatusLabel.Content = PackedStringReader.ReadString(2807);
                } else if ((int)licenseStatus == PackedDataReader.ReadInt32(1252)) {
                    StatusLabel.Content = PackedStringReader.ReadString(2890);
                } else if ((int)licenseStatus == PackedDataReader.ReadInt32(1256)) {
                    StatusLabel.Content = PackedStringReader.ReadString(2981);
                }
                MessageText.Text = PackedStringReader.ReadString(3082);
                ContinueButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1260);
                ActivateButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1264);
                RegisterButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1268);
                TrialButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1272);
                PurchaseButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1276);
                return;
            }

            // Check how many trial images have been made.
            string payload = LicenseManager.ReadLicensePayload();
            // If the dictionary or the payload is null, or the payload is not a key, noOfImages
            // stays null and only the trial check or the final branch can apply.
            Dictionary<string, string> licenseInfo = EncryptedSettingsStore.GetDictionary(PackedStringReader.ReadString(3330));
            string noOfImages = null;
            if (licenseInfo != null && payload != null) {
                if (licenseInfo.ContainsKey(payload)) {
                    noOfImages = licenseInfo[payload];
                }
            }

            // These two strings, read at offsets 3395 and 3803, are also compared against the
            // edition result in registerApp, so the same values drive both places.
            if (noOfImages != null && noOfImages == PackedStringReader.ReadString(3395)) {
                StatusLabel.Content = PackedStringReader.ReadString(3398);
                MessageText.Text = PackedStringReader.ReadString(3421);
            } else if (noOfImages != null && noOfImages == PackedStringReader.ReadString(3803)) {
                StatusLabel.Content = PackedStringReader.ReadString(3806);
                MessageText.Text = PackedStringReader.ReadString(3875);
            } else if (LicenseManager.IsTrialActive()) {
                StatusLabel.Content = PackedStringReader.ReadString(4123);
                // The integer read at offset 1280 fills the {0} placeholder of the format string
                // read at offset 4178.
                MessageText.Text = string.Format(PackedStringReader.ReadString(4178), PackedDataReader.ReadInt32(1280));
            } else {
                StatusLabel.Content = PackedStringReader.ReadString(4394);
                MessageText.Text = PackedStringReader.ReadString(4433);
            }

            ContinueButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1284);
            ActivateButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1288);
            RegisterButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1292);
            TrialButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1296);
            PurchaseButton.Visibility = (Visibility)PackedDataReader.ReadInt32(1300);
        }

        private void registerApp(object sender, RoutedEventArgs e) {
            string licenseKey = LicenseKeyBox.Text;
            // The key is passed through SanitizeText before parsing, so ParseLicenseData never
            // sees the raw box text.
            licenseKey = DrawingHelper.SanitizeText(licenseKey);
            // A null result is treated as an invalid key and shows the same text (offset 6036) as
            // an unrecognised edition. On every path the method ends by calling
            // UpdateLicenseStatus on Owner cast to MainWindow2, so the dialog must be opened with
            // such an owner.
            Dictionary<string, object> licenseLog = LicenseManager.ParseLicenseData(licenseKey);

            if (licenseLog != null) {
                // The cast and indexer throw if the parsed data lacks this key or holds a
                // non-string under it.
                string dataLog = (string)licenseLog[PackedStringReader.ReadString(4867)];
                string message = LicenseManager.GetProductEdition(dataLog);

                // Only the two edition strings at offsets 4932 and 4935 cause the key to be saved.
                // Any other result leaves the stored license unchanged.
                if (PackedStringReader.ReadString(4932) == message || PackedStringReader.ReadString(4935) == message) {
                    // Saving comes before ShowLicenseStatus, so the redraw runs after the new key
                    // has been stored.
                    LicenseManager.SaveLicense(dataLog);
                    ShowLicenseStatus();
                    LicenseKeyBox.Text = "";
                    ResultText.Foreground = new SolidColorBrush(Colors.Green);
                    ResultText.Visibility = (Visibility)PackedDataReader.ReadInt32(1304);

                    // The level used for the result text comes from the parsed key data, not from
                    // GetLicenseStatus.
                    CodeLevel license_status = (CodeLevel)licenseLog[PackedStringReader.ReadString(4938)];

                    if ((int)license_status == PackedDataReader.ReadInt32(1308)) {
                        ResultText.Text = PackedStringReader.ReadString(5003);
                    } else if ((int)license_status == PackedDataReader.ReadInt32(1312)) {
                        ResultText.Text = PackedStringReader.ReadString(5157);
                    } else if ((int)license_status == PackedDataReader.ReadInt32(1316)) {
                        ResultText.Text = PackedStringReader.ReadString(5319);
                    } else if ((int)license_status == PackedDataReader.ReadInt32(1320)) {
                        ResultText.Text = PackedStringReader.ReadString(5489);
                    }
                } else {
                    if (PackedStringReader.ReadString(3395) == message) {
                        ResultText.Text = PackedStringReader.ReadString(5669);
                    } else if (PackedStringReader.ReadString(3803) == message) {
                        ResultText.Text = PackedStringReader.ReadString(5782);
                    } else {
                        ResultText.Text = PackedStringReader.ReadString(6036);
                    }
                    ResultText.Foreground = new SolidColorBrush(Colors.Red);
                    ResultText.Visibility = (Visibility)PackedDataReader.ReadInt32(1324);
                }
            } else {
                ResultText.Text = PackedStringReader.ReadString(6036);
                ResultText.Foreground = new SolidColorBrush(Colors.Red);
                ResultText.Visibility = (Visibility)PackedDataReader.ReadInt32(1328);
            }
            ((MainWindow2)Owner).UpdateLicenseStatus();
        }

        /// <summary>
        /// Closing the dialog is this handler's only action.
        /// </summary>
        private void trial(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Closing the dialog is this handler's only action, the same as the trial handler.
        /// </summary>
        private void continueUsingLicensed(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void goToWebStore(object sender, RoutedEventArgs e)
        {
            // Starts a process from the string read at offset 6143. The dialog stays open
            // afterwards.
            System.Diagnostics.Process.Start(PackedStringReader.ReadString(6143));
        }
    }
}
