/*
 * Holds the code-behind of a WPF main window that hosts a collage canvas (a TileGrid held as
 * CanvasBase), a zoom view and an update checker. The constructor builds the collage and the
 * undo/redo state, loads the XAML controls, links three child controls back to the window and
 * refreshes the UI. It then opens a package file named on the command line, if one is given. The
 * zoom handlers keep zoomFactor, the zoom slider, the origin and the zoom grid's visibility in
 * step, and a zoom of exactly 1.0 means the plain view. Update checks run asynchronously through
 * WebClient and are gated by the collage's IsDragging flag and a 15-hour interval.
 */
namespace App.Imaging
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System.Xml.Serialization;



    public partial class MainWindow2 : Window
    {

        string appcastUrl;

        /// <summary>
        /// The collage model. The constructor creates it as a TileGrid and hands it this window as
        /// its ActiveTool, and the status text and the IsDragging gate in CheckForUpdates are both
        /// read from it.
        /// </summary>
        CanvasBase collage;

        ArrayList collageSizeOptions;

        /// <summary>
        /// Current zoom, taken from ZoomLevelSlider. Exactly 1.0 is the unzoomed state, in which
        /// ZoomGrid is hidden.
        /// </summary>
        double zoomFactor;

        /// <summary>
        /// Zoom origin, which goes back to (0, 0) whenever the zoom is reset.
        /// </summary>
        Point origin;

        Rect viewportBounds;

        ToggleState dragState;
        Point mouseDownPoint;
        Point currentPoint;
        Point previousPoint;
        Rect imageBounds;

        /// <summary>
        /// Set by the constructor to true when it runs on a background thread, as reported by
        /// Thread.IsBackground, and false otherwise.
        /// </summary>
        bool isInitializing = false;
        bool allowClose = false;

        /// <summary>
        /// Undo and redo histories of ImageContext snapshots. The constructor replaces both with
        /// fresh empty lists.
        /// </summary>
        List<ImageContext> undoSnapshots
                                 = new List<ImageContext>();
        List<ImageContext> redoSnapshots
                                 = new List<ImageContext>();

        string detail = null;
        CopyTextWindow tipsDialog;
        bool tipsShown;
        /// <summary>
        /// Whether the current update check was requested explicitly. CheckForUpdates stores it in
        /// a field, so the value outlives the call that starts the asynchronous download.
        /// </summary>
        bool showMessages = false;

        UpdateDownloadWindow setupWindow = null;
        string expectedHash = null;
        string setupUrl;
        /// <summary>
        /// Starts at the window's construction time.
        /// </summary>
        DateTime lastSnapshotTime;

        internal System.Windows.Controls.Grid contentGrid;
        internal System.Windows.Controls.Menu MainMenu;
        internal System.Windows.Controls.Separator MenuSeparator;
        internal System.Windows.Controls.MenuItem FileMenuItem;
        internal System.Windows.Controls.MenuItem undoMenuItem;
        internal System.Windows.Controls.MenuItem redoMenuItem;
        internal System.Windows.Controls.TabControl mainTabs;
        internal System.Windows.Controls.TabItem GeneralTab;
        internal System.Windows.Controls.Button BrowseButton;
        internal System.Windows.Controls.ComboBox tileSizeCombo;
        internal System.Windows.Controls.Button ResetButton;
        internal System.Windows.Controls.ListBox fileListBox;
        internal System.Windows.Controls.Label StatusLabel2;
        internal System.Windows.Controls.TabItem AdvancedTab;
        internal System.Windows.Controls.ComboBox ModeComboBox;
        internal System.Windows.Controls.RadioButton LeftAlignRadio;
        internal System.Windows.Controls.RadioButton RightAlignRadio;
        internal System.Windows.Controls.ComboBox SizeComboBox;
        internal System.Windows.Controls.StackPanel qualityPanel;
        internal System.Windows.Controls.Label TitleLabel;
        internal System.Windows.Controls.Button ApplyButton;
        internal System.Windows.Controls.Button CancelButton;
        internal System.Windows.Controls.Button SaveButton;
        internal System.Windows.Controls.Button ExitButton;
        internal System.Windows.Controls.StackPanel compressionPanel;
        internal System.Windows.Controls.Label NameLabel;
        internal System.Windows.Controls.Button ThemeBrowseButton;
        internal System.Windows.Controls.Button ThemeResetButton;
        internal System.Windows.Controls.StackPanel metadataPanel;
        internal System.Windows.Controls.Label PathLabel;
        internal System.Windows.Controls.Button LanguageButton;
        internal System.Windows.Controls.Button LanguageResetButton;
        internal System.Windows.Controls.StackPanel layoutPanel;
        internal System.Windows.Controls.ComboBox CellSizeComboBox;
        internal SideView2 imageBrowser;
        internal System.Windows.Controls.Button ZoomInButton;
        internal System.Windows.Controls.Button ZoomOutButton;
        internal System.Windows.Controls.Slider CellSpacingSlider;
        internal System.Windows.Controls.StackPanel OptionsPanel;
        internal System.Windows.Controls.ComboBox BackgroundComboBox;
        internal System.Windows.Controls.Button ToggleButton;
        internal System.Windows.Shapes.Rectangle BackgroundSwatch;
        internal System.Windows.Controls.Slider ZoomSlider;
        internal System.Windows.Controls.Slider SizeSlider;
        internal System.Windows.Controls.CheckBox BoldCheckBox;
        internal System.Windows.Controls.CheckBox ItalicCheckBox;
        internal System.Windows.Controls.StackPanel ButtonPanel;
        internal System.Windows.Controls.Label StatusLabel;
        internal System.Windows.Controls.Button DetailsButton;
        internal System.Windows.Controls.Button RetryButton;
        internal System.Windows.Controls.Border TopBorder;
        internal System.Windows.Controls.Button purchaseButton;
        internal System.Windows.Controls.Border BottomBorder;
        internal DrawingCanvas HexagonCanvas;
        internal System.Windows.Controls.Border PrimaryBorder;
        internal System.Windows.Controls.Border SecondaryBorder;
        internal System.Windows.Controls.Button CloseButton;
        internal System.Windows.Controls.Grid ZoomGrid;
        internal System.Windows.Controls.Button ZoomResetButton;
        internal DragSourceElement dragSource;
        internal System.Windows.Controls.Slider ZoomLevelSlider;
        internal System.Windows.Controls.Primitives.StatusBar MainStatusBar;
        internal System.Windows.Controls.ProgressBar progressBar;
        internal System.Windows.Controls.Label progressLabel;

        bool isInitialized;

        /// Инит
        public MainWindow2()
        {

            isInitializing = System.Threading.Thread.CurrentThread.IsBackground;


            undoSnapshots = new List<ImageContext>();
            redoSnapshots = new List<ImageContext>();

            lastSnapshotTime = DateTime.Now;


            collageSizeOptions = new ArrayList();


            // The collage is created and linked to this window before InitializeComponent loads
            // the XAML controls.
            collage = new TileGrid();

            collage.ActiveTool = this;
            zoomFactor = 1.0;
            origin = new Point(0, 0);

            // InitializeComponent assigns the internal control fields. The ParentWindow
            // assignments below depend on it, since HexagonCanvas, imageBrowser and dragSource
            // stay null until it has run.
            InitializeComponent();
            ReloadFormatList();
            PopulateFileList();

            HexagonCanvas.ParentWindow = this;
            imageBrowser.ParentWindow = this;
            dragSource.ParentWindow = this;

            FillFormatCombo();
            UpdateOptionsVisibility();
            ApplyViewState();
            RefreshView();
            UpdateLicenseMenu();
            ShowVersionInfo();

            // Проверка на blob параметры
            if (Environment.GetCommandLineArgs().FirstOrDefault(arg
                                                                      => arg
                                                                         == "-blob") != null)
            {
                // The path is the first argument after the executable's own path that is neither
                // the executable-name literal nor the "-blob" switch. The comparison is ordinal and
                // case-sensitive.
                string blobPath
                            = Environment.GetCommandLineArgs().Skip(1)
                                 .FirstOrDefault(arg
                                                      => arg
                                                         != @"TurboMosaic.exe" && arg != "-blob");
                // If the switch is given with no other argument, blobPath is null and no package
                // is opened. Example: the arguments app.exe -blob D:\a.bin yield D:\a.bin.
                if (blobPath != null)
                {
                    try
                    {
                        // The whole file is read into memory and passed to OpenPackage together
                        // with its path.
                        byte[] data = System.IO.File.ReadAllBytes(blobPath);
                        OpenPackage(data, blobPath);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and then rethrown, so a file that fails to load
                        // aborts construction of the window.
                        DrawingHelper.LogMessage(ex.ToString());
                        throw ex;
                    }
                }
            }
        }

        public void UpdateLicenseMenu()
        {
            // Only CodeLevel.Registered hides the separator and the file menu item, and any other
            // status shows them. Calling this again refreshes the menu from the current license
            // status.
            CodeLevel licenseStatus = LicenseManager.GetLicenseStatus();

            if (licenseStatus == CodeLevel.Registered)
            {
                MenuSeparator.Visibility = Visibility.Collapsed;
                FileMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                MenuSeparator.Visibility = Visibility.Visible;
                FileMenuItem.Visibility = Visibility.Visible;
            }
        }

        public string GetStatusText()
        {
            // Delegates to the collage, so the text reflects the collage's state at the moment of
            // the call.
            return collage.GetStatusText();
        }

        public void ResetZoom()
        {
            // Returns to the plain view: the factor and the slider go back to 1, the origin to (0,
            // 0), ZoomGrid is hidden and the status panel is reset. Setting the slider to 1 when
            // it already holds 1 raises no value change in WPF.
            zoomFactor = 1.0;

            ZoomLevelSlider.Value = 1;
            origin = new Point(0, 0);

            ZoomGrid.Visibility = Visibility.Collapsed;

            ResetStatusPanel();
        }

        void zoomerZoomView(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The value is compared exactly with 1.0. A slider value of 1.0 resets the zoom, while
            // any other value, even 1.01, shows ZoomGrid. ResetStatusPanel runs afterwards in both
            // cases, so on the reset path it runs twice.
            zoomFactor = ZoomLevelSlider.Value;

            if (zoomFactor == 1.0)
            {
                ResetZoom();
            }
            else
            {
                ZoomGrid.Visibility = Visibility.Visible;
            }

            ResetStatusPanel();
            // The canvas is invalidated so it redraws with the current zoom state.
            HexagonCanvas.InvalidateVisual();
        }

        void closeZoomView(object sender, RoutedEventArgs e)
        {
            ResetZoom();
            HexagonCanvas.InvalidateVisual();
        }

        void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            CheckForUpdates(true);
        }

        public void CheckForUpdates(bool forceCheck)
        {
            showMessages = forceCheck;

            if ( !collage.IsDragging) // Если проверка вообще включена
            {
                bool isCheckDue = false; // Проверять обновления или нет
                System.TimeSpan sinceLastCheck = IntervalProvider.GetTimeSinceLastCheck();
                // TimeSpan(0, 15, 0, 0, 0) is 0 days and 15 hours. The test is strict, so a check
                // is not yet due at exactly 15:00:00 since the last one but is due at 15:00:01. A
                // forced check ignores the interval.
                if (sinceLastCheck > new TimeSpan(0, 15, 0, 0, 0))
                {
                    isCheckDue = true;
                }
                if (showMessages || isCheckDue) // Если проверка обязательна
                {
                    try
                    {
                        // DownloadDataAsync returns at once, and the result arrives through
                        // DownloadDataCompleted. The catch only sees errors raised while the
                        // request is being started, because failures during the download are
                        // reported through the completed event's arguments.
                        WebClient client = new WebClient();
                        client.DownloadDataCompleted += DownloadAppcastDataCompleted;
                        client.DownloadDataAsync(new Uri("https://updates.example/buildsvn.xml"));
                    }
                    catch (System.Exception ex)
                    {
                        DrawingHelper.LogMessage("Checking of updates is canceled.");
                        DrawingHelper.LogMessage(ex.ToString());
                    }
                }
            }
            else
            {
                if (collage.IsDragging && showMessages)
                {
                    // The message appears only for a forced check. Automatic checks made while
                    // IsDragging is set stay silent.
                    string messageText = "Проверка обновлений отключена. Пожалуйста, замените файл rotate.xml новым файлом и перезапустите приложение.";
                    string captionText = "Обновление программы";
                    System.Windows.MessageBoxButton buttons
                                = System.Windows.MessageBoxButton.OK;
                    System.Windows.MessageBoxImage icon
                                = System.Windows.MessageBoxImage.Information;


                    System.Windows.MessageBoxResult result
                                = System.Windows.MessageBox.Show(messageText, captionText, buttons, icon);
                }
            }
        }
    }
}
