/*
 * A window showing a path in pathText, which the Copy button puts on the clipboard.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mosaic
{
	public partial class PicturesNotFoundWindow : Window
	{
		public PicturesNotFoundWindow()
		{
			InitializeComponent();
		}

		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			Clipboard.SetText(pathText.Text);
		}
	}
}
