using System.Windows;

namespace Mosaic
{
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// MainWindow opens the project given as the first argument.
			if (e.Args.Length > 0)
			{
				this.Properties["FileToLoad"] = e.Args[0];
			}
		}

		private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
		{
			((MainWindow)this.MainWindow).OnSessionEnding(e);
		}
	}
}
