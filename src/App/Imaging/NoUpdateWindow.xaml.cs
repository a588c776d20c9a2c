using System;
using System.Windows;

namespace App.Imaging
{
    public partial class UpdateAvailableWindow : System.Windows.Window
    {
        public UpdateAvailableWindow(string ver,string ver2,string donAImg)
        {

            InitializeComponent();
            // string.Concat treats a null version as empty text.
            descriptionText.Text = string.Concat(new string[] {
                PackedStringReader.ReadString(7485),
                ver,
                PackedStringReader.ReadString(7510),
                ver2,
                PackedStringReader.ReadString(7571)
            });

            // A non-null value must be an absolute URI, or the Uri constructor throws.
            if (donAImg!=null) {
                releaseNotesBrowser.Source = new Uri(donAImg);
            }


        }

        public UpdateAvailableWindow()
        {
            InitializeComponent();
        }

        void installUpdate(object sender, RoutedEventArgs e)
        {
            // Owner must be a MainWindow2, or the cast throws after hiding.
            Hide();
            ((MainWindow2)Owner).StartSetupDownload();
        }

        void remindMeLater(object sender, RoutedEventArgs e)
        {
            Hide();
        }

    }
}
