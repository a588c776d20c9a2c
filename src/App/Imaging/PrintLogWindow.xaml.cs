/*
 * Window that shows text in SourceTextBox and copies it to the clipboard when its button handler
 * runs.
 */
using System.Windows;

namespace App.Imaging
{
    /// <summary>
    /// Interaction logic for PrintLogWindow.xaml
    /// </summary>
    public partial class CopyTextWindow : Window
    {
        public CopyTextWindow()
        {
            InitializeComponent();
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Copies the box's whole text, not just the selection.
            Clipboard.SetText(SourceTextBox.Text);
        }
    }
}
