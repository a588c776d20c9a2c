/*
 * Shows an update prompt whose message is built from the online and current versions and, when a
 * link is given, loads release notes into an embedded browser. Installing hands off to the owner's
 * DownloadUpdate, while reminding later only hides the window.
 */
using System;
using System.Windows;

namespace Mosaic
{
    public partial class UpdateWindow : System.Windows.Window
    {
        public UpdateWindow(string onlineVersion,string currentVersion,string releaseNotesLink)
        {

            InitializeComponent();
            descriptionText.Text = string.Concat(new string[] {
                PackedStringReader.ReadString(7485),
                onlineVersion,
                PackedStringReader.ReadString(7510),
                currentVersion,
                PackedStringReader.ReadString(7571)
            });

            // A null link leaves the browser empty; a string that is not an absolute URI makes the
            // Uri constructor throw.
            if (releaseNotesLink!=null) {
                releaseNotesBrowser.Source = new Uri(releaseNotesLink);
            }


        }

        public UpdateWindow()
        {
            InitializeComponent();
        }

        void installUpdate(object sender, RoutedEventArgs e)
        {
            // Owner must be a MainWindow, or the cast throws after hiding.
            Hide();
            ((MainWindow)Owner).DownloadUpdate();
        }

        void remindMeLater(object sender, RoutedEventArgs e)
        {
            Hide();
        }

    }
}
