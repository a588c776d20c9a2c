#pragma warning disable 1591

namespace App.Imaging {
    
    
    public class MainWindow3 : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.TextBlock TitleText;
        
        internal System.Windows.Controls.TextBlock VersionText;
        
        private bool isLoaded;
        
        public MainWindow3()
        {
            InitializeComponent();

            CodeLevel status = LicenseManager.GetLicenseStatus();

            if ((int)status == PackedDataReader.ReadInt32(1492))
            {
                VersionText.Text = PackedStringReader.ReadString(7832);
            }
            else if ((int)status == PackedDataReader.ReadInt32(1496))
            {
                VersionText.Text = PackedStringReader.ReadString(7923);
            }
            else if ((int)status == PackedDataReader.ReadInt32(1500))
            {
                VersionText.Text = PackedStringReader.ReadString(8075);
            }
            else if ((int)status == PackedDataReader.ReadInt32(1504))
            {
                VersionText.Text = PackedStringReader.ReadString(8217);
            }
            else if ((int)status == PackedDataReader.ReadInt32(1508))
            {
                VersionText.Text = PackedStringReader.ReadString(8351);
            }

            TitleText.Text = PackedStringReader.ReadString(8476) + DrawingHelper.ComputeIdentifier();
        }
        
        private void credits_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(PackedStringReader.ReadString(7658));
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (isLoaded)
            {
                return;
            }
            isLoaded = true;
            System.Uri resourceLocater = new System.Uri(PackedStringReader.ReadString(7753), System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
            this.TitleText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 2:
            this.VersionText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 3:
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(credits_Click);
            return;
            }
            this.isLoaded = true;
        }
    }
}

#pragma warning restore 1591
