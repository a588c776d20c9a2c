using System.Reflection;
using System.Windows;

namespace Mosaic
{
	public partial class AboutWindow : Window
	{
		public AboutWindow()
		{
			InitializeComponent();
			AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
			TitleText.Text = assemblyName.Name;
			VersionText.Text = "Version " + assemblyName.Version.ToString();
		}

		private void closeAbout(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
