using System.Windows;

namespace Mosaic
{
	public partial class RegisterWindow : Window
	{
		public RegisterWindow()
		{
			InitializeComponent();
		}

		private void registerApp(object sender, RoutedEventArgs e)
		{
			string regCode = LicenseKeyBox.Text.Trim();
			if (regCode.Length == 0)
			{
				MessageBox.Show("Please enter your registration code.", "Register", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			if (!LicenseChecker.ValidateRegCode(regCode))
			{
				MessageBox.Show("The registration code is not valid. Please check it and try again.", "Register", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			LicenseChecker.SaveRegCode(regCode);
			MessageBox.Show("Thank you for registering.", "Register", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			Close();
		}

		private void continueUsingLicensed(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
