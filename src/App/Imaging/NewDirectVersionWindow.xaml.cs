/*
 * Runs a WPF dialog that takes a name and email address, checks the address, posts both with
 * further form fields to a remote endpoint, and reports the outcome through the owner window. The
 * constructor calls loadInfo once; it hides the status labels and shows the opt-out checkbox only
 * while a stored integer setting is below 1. joinList builds a field dictionary, turns it into a
 * query string and sends it as a form-encoded POST. On HTTP 200 it saves a flag in
 * EncryptedSettingsStore, then hides the window and calls one of two boxes on the MainWindow2
 * owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace App.Imaging
{
    public partial class MailingListWindow : System.Windows.Window
    {

        public MailingListWindow()
        {
            InitializeComponent();



            // loadInfo must run after InitializeComponent, because it uses the named controls that
            // call creates.
            loadInfo();

        }

        void loadInfo()
        {
            errorLabel.Visibility = System.Windows.Visibility.Hidden;
            progressLabel.Visibility = System.Windows.Visibility.Hidden;



            int storedValue = EncryptedSettingsStore.GetInt(PackedStringReader.ReadString(6530));
            // A stored value of 1 or higher hides the checkbox, and any lower value shows it.
            if (storedValue >= 1) {
                dontShowAgainBox.Visibility = System.Windows.Visibility.Hidden;
            }
            else {
                dontShowAgainBox.Visibility = System.Windows.Visibility.Visible;
            }


        }

        void joinList(object sender, RoutedEventArgs e)
        {

            string name = nameTextBox.Text;
            string email = emailTextBox.Text;


            // A null or rejected address shows the error label and returns before any control is
            // disabled, so the user can correct it and try again.
            if (email == null || !DrawingHelper.IsValidEmail(email))
            {
                this.errorLabel.Visibility = Visibility.Visible;

                return;
            }

            this.errorLabel.Visibility = Visibility.Hidden;
            progressLabel.Visibility = Visibility.Visible;
            // Both buttons stay disabled for the rest of the request and are not re-enabled here,
            // because the window is hidden afterwards.
            remindLaterButton.IsEnabled = false;
            joinButton.IsEnabled = false;


            Dictionary<string, string> post_t = new Dictionary<string, string>();
            post_t.Add(PackedStringReader.ReadString(6641), PackedStringReader.ReadString(6644));
            post_t.Add(PackedStringReader.ReadString(6695), PackedStringReader.ReadString(6700));

            post_t.Add(PackedStringReader.ReadString(6721), email);
            post_t.Add(PackedStringReader.ReadString(6734), name);

            // This field's value depends on whether the license status equals an integer read from
            // PackedDataReader.
            if ((int)LicenseManager.GetLicenseStatus() == PackedDataReader.ReadInt32(1388))
            {
                post_t.Add(PackedStringReader.ReadString(6747), PackedStringReader.ReadString(6760));
            }
            else
            {
                post_t.Add(PackedStringReader.ReadString(6747), PackedStringReader.ReadString(6775));
            }
            // ifTrue stays false unless the response is HTTP 200, so exceptions and other statuses
            // both end in ShowInfoBox.
            bool ifTrue = false;
            string t = DateTime.Now.ToString(PackedStringReader.ReadString(6784));
            post_t.Add(PackedStringReader.ReadString(6805), t);
            post_t.Add(PackedStringReader.ReadString(6818), PackedStringReader.ReadString(6831));
            post_t.Add(PackedStringReader.ReadString(6852), DrawingHelper.GetIdentifierOrEmpty());
            post_t.Add(PackedStringReader.ReadString(6865), DrawingHelper.DefaultValue());
            post_t.Add(PackedStringReader.ReadString(6878), PackedStringReader.ReadString(6891));
            post_t.Add(PackedStringReader.ReadString(6904), PackedStringReader.ReadString(6935));

            string query = DrawingHelper.BuildQueryString(post_t);
            DrawingHelper.LogMessage(PackedStringReader.ReadString(6938) + query);




            try {


                WebRequest req = WebRequest.Create(PackedStringReader.ReadString(6965));
                req.Method = "POST";
                req.ContentType = "application/x-www-form-urlencoded";
                // The timeout is 6100 milliseconds; a request that runs past it throws, and the
                // catch below logs the exception.
                req.Timeout = 6100;
                byte[] post_content = Encoding.ASCII.GetBytes(query);
                req.ContentLength = post_content.Length;
                Stream send_s = req.GetRequestStream();
                send_s.Write(post_content, 0, post_content.Length);
                send_s.Close();
                WebResponse response = req.GetResponse();
                System.Net.HttpWebResponse httpStatus = (System.Net.HttpWebResponse)response;

                DrawingHelper.LogMessage(PackedStringReader.ReadString(7140) + httpStatus.StatusDescription);


                if (httpStatus.StatusCode == HttpStatusCode.OK)
                {
                    ifTrue = true;
                    EncryptedSettingsStore.SetBool(PackedStringReader.ReadString(7157), true);
                }
                else
                {
                    ifTrue = false;
                }
                response.Close();
            }
            catch (Exception ex)
            {
                DrawingHelper.LogMessage(ex.ToString());
            }
 
  
            // The window is hidden, not closed, before the owner shows its follow-up box.
            Hide();
            if (ifTrue)
            {
                ((MainWindow2)Owner).ShowWarningBox();
            }
            else
            {
                ((MainWindow2)Owner).ShowInfoBox();
            }
            
        }

        void remindMeLater(object sender, RoutedEventArgs e)
        {
            Hide();
     
        }

        private void dontShowAgainCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            string settingKey = PackedStringReader.ReadString(7192);
            // A null IsChecked, as from an indeterminate three-state box, is stored as false.
            EncryptedSettingsStore.SetBool(settingKey, dontShowAgainBox.IsChecked ?? false);

        }
    }
}
