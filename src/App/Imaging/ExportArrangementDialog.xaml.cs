/*
 * Window whose one handler puts the owning MainWindow2's arrangement text on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Imaging
{
	/// <summary>
	/// Interaction logic for ExportArrangementDialog.xaml
	/// </summary>
	public partial class ArrangementWindow : Window
	{
		public ArrangementWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Owner must be a MainWindow2. The window stays open after copying.
		/// </summary>
		private void CopyArrangementToPasteboard(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(((MainWindow2)Owner).GetArrangementText());
		}
	}
}
