#pragma warning disable 1591

namespace App.Imaging {
    
    
    /// <summary>
    /// App
    /// </summary>
    public class LauncherApp : System.Windows.Application {
        
        private bool isLoaded;
        
        public LauncherApp()
        {
        }
        
        private void App_SessionEnding(object sender, System.Windows.SessionEndingCancelEventArgs e)
        {
            ((MainWindow2)this.MainWindow).HandleSessionEnding(e);
        }
        
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            System.String caption = PackedStringReader.ReadString(8493);
            System.String messageStr = PackedStringReader.ReadString(8691) + DrawingHelper.ComputeIdentifier() + PackedStringReader.ReadString(8752);
            if (e != null)
            {
                if (e.Exception != null)
                {
                    messageStr = messageStr + e.Exception.Message;
                }
            }

            System.Diagnostics.Debug.Fail(messageStr);
            System.Windows.MessageBox.Show(messageStr, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }

        ///  <summary>
        ///  Application Entry Point.
        ///  </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main()
        {
            App.Imaging.LauncherApp app = new App.Imaging.LauncherApp();
            app.InitializeApplication();
            app.Run();
        }

        /// <summary>
        /// On startup
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            System.String[] arguments = System.Environment.GetCommandLineArgs();
            if (arguments.Length > PackedDataReader.ReadInt32(1520))
            {
                System.String launchMode = arguments[PackedDataReader.ReadInt32(1524)];
                if (launchMode == PackedStringReader.ReadString(8788))
                {
                    this.Properties[PackedStringReader.ReadString(8813)] = launchMode;
                }
            }
        }

        /// <summary>
        /// InitializeApplication
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeApplication()
        {
            if (isLoaded)
            {
                return;
            }
            isLoaded = true;
            SessionEnding += new System.Windows.SessionEndingCancelEventHandler(App_SessionEnding);
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);
            this.StartupUri = new System.Uri(PackedStringReader.ReadString(8834), System.UriKind.Relative);
            System.Uri resourceLocater = new System.Uri(PackedStringReader.ReadString(8865), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }
}

#pragma warning restore 1591
