/*
 * A dialog whose button copies the owning MainWindow's picture-arrangement text to the clipboard.
 * Its Owner must be a MainWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mosaic
{
	public partial class ExportArrangementWindow : Window
	{
		public ExportArrangementWindow()
		{
			InitializeComponent();
		}

		private void CopyArrangementToPasteboard(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(((MainWindow)base.Owner).GetPictureArrangementText());
		}
	}
}
