/*
 * Runs the main window of a photo mosaic editor. It holds one MosaicEditorBase (a MosaicGrid or a
 * MosaicGenerator) in the collage field, passes control events, mouse gestures and menu commands
 * to it, redraws the three views, and calls SyncControlsFromCollage to copy the collage's settings
 * back into the controls. Long jobs run on BackgroundWorker threads between ShowBusy and HideBusy:
 * adding pictures, opening, generating, saving and exporting. Designs are stored as a 202-byte
 * header with two hashes, followed by a JSON body. SerializeDocument writes that layout and
 * LoadDocument checks it. MarkDocumentDirty takes JSON snapshots for undo and redo, and a separate
 * update check downloads an appcast, a setup file and its SHA-1 digest.
 */
namespace Mosaic {
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using Newtonsoft.Json;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    using System.Windows.Threading;
    using System;
    using System.IO;
    using Microsoft.Win32;
    using System.Linq;
    using System.Text;
    using System.Windows.Interop;
    using System.Windows.Markup;
    using BitMiracle.LibJpeg.Classic;
    
    
    public partial class MainWindow : System.Windows.Window {
        
        // Set while the controls are synchronised from the collage, so that their change handlers do nothing.
        private bool isSyncingControls = true;
        
        /// <summary>
        /// Full path of the open design file. Null means the document is untitled: Save then falls
        /// through to Save As, and the title and the save prompt show "Untitled".
        /// </summary>
        private string documentPath;
        
        /// <summary>
        /// The mosaic being edited; almost every handler reads or changes it. SetCollage swaps it
        /// for another instance and refreshes every view. LoadDocument also puts a bare MosaicGrid
        /// here while a file is being opened.
        /// </summary>
        private MosaicEditorBase collage;
        
        /// <summary>
        /// PrintSize entries in the same order as the items of collageSizeCombo, so a combo index
        /// is also an index into this list. ReloadCollageSizes refills both together, and
        /// GetCollageSizeIndex searches it.
        /// </summary>
        private System.Collections.ArrayList collageSizes;
        
        /// <summary>
        /// Zoom multiplier of the main view. At 1 the whole mosaic fits the view and the zoom
        /// overview is hidden. Other values come from zoomSlider.
        /// </summary>
        private double zoomFactor = 1;
        
        /// <summary>
        /// Point of the mosaic kept at the middle of the main view, as fractions of the mosaic's
        /// width and height. (0.5, 0.5) is the mosaic's centre; DragZoomFocus clamps it so the
        /// visible part stays on the mosaic.
        /// </summary>
        private System.Windows.Point zoomCenter = new System.Windows.Point(0.5, 0.5);
        
        /// <summary>
        /// Part of the zoomed mosaic that the main view shows, as fractions of its size.
        /// DrawMosaicView sets it, and DrawZoomView and the zoom mouse handlers read it.
        /// </summary>
        private System.Windows.Rect zoomFocusRect;
        
        /// <summary>
        /// On only while a left-button press that began inside the focus rectangle of the zoom
        /// overview is held. Only in that state do pointer moves pan the zoom.
        /// </summary>
        private ToggleState zoomDragState;
        
        /// <summary>
        /// Point of the last press in the zoom overview, relative to the mosaic drawn there.
        /// </summary>
        private System.Windows.Point zoomDragStart;
        
        /// <summary>
        /// Latest pointer position in the zoom overview. Together with zoomPreviousPoint it gives
        /// the step of each drag move.
        /// </summary>
        private System.Windows.Point zoomCurrentPoint;

        /// <summary>
        /// Pointer position before the latest move, in the same coordinates as zoomCurrentPoint.
        /// </summary>
        private System.Windows.Point zoomPreviousPoint;

        /// <summary>
        /// Rectangle that the mosaic occupies inside the zoom overview, set by each DrawZoomView.
        /// The zoom mouse handlers subtract its origin and divide by its size, so they depend on
        /// the overview having been drawn at least once.
        /// </summary>
        private System.Windows.Rect zoomViewRect;
        
        /// <summary>
        /// True between ShowBusy and HideBusy. While it is set, Window_Closing and OnSessionEnding
        /// cancel, and a pending status-hide leaves the label visible.
        /// </summary>
        private bool isBusy;
        
        /// <summary>
        /// Lists the pictures that could not be found while opening a design. It is kept here so
        /// that Window_Loaded can show it when the file was opened before the window appeared.
        /// </summary>
        private PicturesNotFoundWindow picturesNotFoundWindow;
        
        /// <summary>
        /// Set once the missing-pictures window has been shown, so neither LoadDocument nor
        /// Window_Loaded shows it a second time.
        /// </summary>
        private bool picturesNotFoundShown;
        
        /// <summary>
        /// True when the user asked for the update check. Only then are up-to-date, newer-version
        /// and download-error results reported in a message box.
        /// </summary>
        private bool isManualUpdateCheck = false;
        
        /// <summary>
        /// Text of the last exception caught while exporting, appended to the export error message.
        /// It is never cleared, so a later failure that records no text still shows the earlier
        /// one.
        /// </summary>
        private string lastExportError;
        
        /// <summary>
        /// Progress dialog of the update download. DownloadSetupProgressCallback writes its status
        /// label, and DownloadSetupFileCompleted enables its install button.
        /// </summary>
        private UpdateDownloadWindow updateDownloadWindow;
        
        /// <summary>
        /// SHA-1 digest text read from the appcast's enclosure. DownloadSetupFileCompleted compares
        /// it case-sensitively with the lowercase hex digest of the downloaded file.
        /// </summary>
        private string updateShasum;
        
        /// <summary>
        /// Address of the setup file, read from the appcast and used by DownloadUpdate.
        /// </summary>
        private string updateUrl;
        
        /// <summary>
        /// Builds the window around an empty MosaicGrid. InitializeComponent has to run before any
        /// line that touches a named control, so the renderers of the three views are attached
        /// after it and the controls are filled from the collage last. If the application holds a
        /// FileToLoad property, that file is read and opened. A read failure is logged and thrown
        /// again, so the constructor fails.
        /// </summary>
        public MainWindow() {
            this.collageSizes = new System.Collections.ArrayList();
            this.collage = new MosaicGrid();
            this.collage.OwnerWindow = this;
            this.zoomFactor = 1D;
            this.zoomCenter = new System.Windows.Point(0.5D, 0.5D);
            GeometryHelpers.Initialize();
            this.InitializeComponent();
            // ReloadCollageSizes also fills the size combo, so collageSizes and the combo items
            // start out in step.
            this.ReloadCollageSizes();
            this.RefreshImageBrowser();
            this.mosaicView.Renderer = this;
            this.backgroundView.Renderer = this;
            this.zoomView.Renderer = this;
            this.FillCollageSizeCombo();
            this.UpdatePanelsForCollageType();
            // The first sync ends by clearing isSyncingControls. The field starts out true, so
            // change events raised while InitializeComponent sets up the controls do nothing.
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
            this.UpdateExportMenuVisibility();
            this.UpdateTitle();
            if ((System.Windows.Application.Current.Properties["FileToLoad"] != null)) {
                System.String fileToLoad = System.Windows.Application.Current.Properties["FileToLoad"].ToString();
                if ((fileToLoad != null)) {
                    try {
                        // The whole file is read into memory. LoadDocument checks it and then
                        // loads its pictures on a worker thread.
                        byte[] fileBytes = System.IO.File.ReadAllBytes(fileToLoad);
                        this.LoadDocument(fileBytes, fileToLoad);
                    }
                    catch (System.Exception ex) {
                        GeometryHelpers.Log(ex.ToString());
                        throw ex;
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows the arrangement export menu item and its separator only for the Professional
        /// license state; every other state hides both.
        /// </summary>
        public void UpdateExportMenuVisibility() {
            LicenseState2 licenseState = LicenseChecker.GetDefaultStatus();
            if ((licenseState == LicenseState2.Professional)) {
                this.exportSeparator.Visibility = System.Windows.Visibility.Visible;
                this.exportArrangementMenuItem.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.exportSeparator.Visibility = System.Windows.Visibility.Collapsed;
                this.exportArrangementMenuItem.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Returns the collage's picture arrangement as text, the same text that
        /// ExportPictureArrangement_Click shows.
        /// </summary>
        public System.String GetPictureArrangementText() {
            return this.collage.ExportArrangement();
        }
        
        /// <summary>
        /// Returns the main view to fit-to-window: zoom 1, centre at the middle of the mosaic,
        /// overview hidden. Setting zoomSlider.Value raises zoomerZoomView only when the value
        /// changes. That handler sees 1 and calls back here once, and by then the slider no longer
        /// changes, so the calls end.
        /// </summary>
        public void ResetZoom() {
            this.zoomFactor = 1;
            this.zoomSlider.Value = 1;
            this.zoomCenter = new System.Windows.Point(0.5, 0.5);
            this.zoomGrid.Visibility = System.Windows.Visibility.Collapsed;
            this.InvalidateZoomView();
        }
        
        /// <summary>
        /// Follows the zoom slider. Any value other than 1 shows the zoom overview; exactly 1 also
        /// resets the centre, so zooming fully out always recentres the mosaic. The main view is
        /// redrawn because ComputeZoomOffset depends on zoomFactor.
        /// </summary>
        private void zoomerZoomView(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            this.zoomFactor = this.zoomSlider.Value;
            if ((this.zoomFactor == 1)) {
                this.ResetZoom();
            }
            else {
                this.zoomGrid.Visibility = System.Windows.Visibility.Visible;
            }
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
        }
        
        /// <summary>
        /// Close button of the zoom overview. It resets the zoom and redraws the main view at
        /// fit-to-window.
        /// </summary>
        private void closeZoomView(object sender, System.Windows.RoutedEventArgs e) {
            this.ResetZoom();
            this.mosaicView.InvalidateVisual();
        }
        
        /// <summary>
        /// Menu entry for a manual check. Passing true makes the result show even when the running
        /// version is current.
        /// </summary>
        private void CheckForUpdates_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.CheckForUpdates(true);
        }
        
        /// <summary>
        /// Starts an appcast download only when nothing is unsaved and either the user asked or
        /// TrialMarker reports an age over 20 hours. DownloadAppcastDataCompleted handles the
        /// result later. With unsaved changes, a manual check only asks the user to save and an
        /// automatic one does nothing. Exceptions while starting the download are logged and not
        /// shown.
        /// </summary>
        public void CheckForUpdates(bool isManual) {
            this.isManualUpdateCheck = isManual;
            if ((this.collage.HasUnsavedChanges == false)) {
                bool isCheckDue = false;
                System.TimeSpan markerAge = TrialMarker.GetMarkerAge();
                // new TimeSpan(0, 20, 0, 0) is zero days and 20 hours. CompareTo is positive only
                // when the marker is older than that.
                if ((markerAge.CompareTo(new System.TimeSpan(0, 20, 0, 0)) > 0)) {
                    isCheckDue = true;
                }
                if ((this.isManualUpdateCheck || isCheckDue)) {
                    try {
                        // Download the appcast file. It is parsed and the version checked once the download completes.
                        System.Net.WebClient webClient = new System.Net.WebClient();
                        // WebClient raises this event on the synchronization context that was
                        // current when the download started, here the UI thread. That is why the
                        // handler can show dialogs and set fields used by other handlers.
                        webClient.DownloadDataCompleted += new System.Net.DownloadDataCompletedEventHandler(this.DownloadAppcastDataCompleted);
                        webClient.DownloadDataAsync(new System.Uri("https://storage.googleapis.com/example-updates/AppDownloads/turbomosaic_sub_windows_appcast.xml"));
                    }
                    catch (System.Exception ex) {
                        GeometryHelpers.Log("Exception in update");
                        GeometryHelpers.Log(ex.ToString());
                    }
                }
            }
            else {
                if ((this.collage.HasUnsavedChanges && this.isManualUpdateCheck)) {
                    System.String caption = "Save";
                    System.String message = "Please save your mosaic and try again.";
                    System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK;
                    System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Asterisk;
                    System.Windows.MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
                }
            }
        }
        
        /// <summary>
        /// Reads the first rss/channel/item of the appcast. The enclosure gives the online version,
        /// the setup URL and the expected digest, and an optional releaseNotesLink element gives
        /// the notes link. A newer online version opens UpdateWindow whether the check was manual
        /// or not. Equal or older versions, and failed downloads, are reported only for manual
        /// checks. Any exception, such as a missing node or attribute or an unparsable version, is
        /// logged and not shown.
        /// </summary>
        private void DownloadAppcastDataCompleted(object sender, System.Net.DownloadDataCompletedEventArgs e) {
            try {
                if ((e.Cancelled == false && e.Error == null && e.Result != null)) {
                    // The appcast bytes are decoded as UTF-8 and logged in full before they are
                    // parsed.
                    System.String appcastXml = System.Text.Encoding.UTF8.GetString(e.Result);
                    GeometryHelpers.Log("=======Downloaded appcast============");
                    GeometryHelpers.Log(appcastXml);
                    GeometryHelpers.Log("===================");
                    System.Xml.XmlDocument appcastDocument = new System.Xml.XmlDocument();
                    // With no resolver, LoadXml does not fetch external resources such as DTDs
                    // named in the downloaded text.
                    appcastDocument.XmlResolver = null;
                    appcastDocument.LoadXml(appcastXml);
                    System.String itemPath = "rss/channel/item";
                    // SelectSingleNode returns the first match, so only the channel's first item
                    // is read. If no item exists, the next line throws and the catch below logs
                    // it.
                    System.Xml.XmlNode itemNode = appcastDocument.SelectSingleNode(itemPath);
                    System.Xml.XmlNode enclosureNode = itemNode.SelectSingleNode("enclosure");
                    System.String onlineVersionText = enclosureNode.Attributes["sparkle:version"].Value;
                    GeometryHelpers.Log("Online Version:" + onlineVersionText);
                    // updateUrl and updateShasum are stored before the versions are compared and
                    // stay set even when no update is needed. DownloadUpdate and the digest check
                    // read them later.
                    this.updateUrl = enclosureNode.Attributes["url"].Value;
                    this.updateShasum = enclosureNode.Attributes["shasum"].Value;
                    System.Xml.XmlNode releaseNotesNode = itemNode.SelectSingleNode("releaseNotesLink");
                    System.String releaseNotesLink = null;
                    // The release notes link is optional; when the element is missing, null is
                    // passed to UpdateWindow.
                    if (((releaseNotesNode != null) 
                                && (releaseNotesNode.InnerText != null))) {
                        releaseNotesLink = releaseNotesNode.InnerText.Trim();
                    }
                    // System.Version parses dotted numbers such as "3.2.1" and throws on other
                    // text, which leads to the catch below.
                    System.Version onlineVersion = new System.Version(onlineVersionText);
                    // The running version comes from the version of the executing assembly.
                    System.Version currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    // The marker is created once the appcast has parsed and before the versions
                    // are compared, whatever the comparison turns out to be.
                    TrialMarker.CreateMarker();
                    if ((currentVersion.CompareTo(onlineVersion) < 0)) {
                        GeometryHelpers.Log("=================== Requires Update =============");
                        UpdateWindow updateWindow = new UpdateWindow(onlineVersionText, currentVersion.ToString(), releaseNotesLink);
                        updateWindow.Owner = this;
                        // ShowDialog keeps this handler waiting until the update window closes.
                        updateWindow.ShowDialog();
                    }
                    else {
                        if ((currentVersion.CompareTo(onlineVersion) == 0)) {
                            GeometryHelpers.Log("=================== Up to Date =============");
                            if (this.isManualUpdateCheck) {
                                System.String caption = "You're up-to-date!";
                                System.String message = ("TurboMosaic " 
                                            + (currentVersion.ToString() + " is currently the newest version available."));
                                System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK;
                                System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Asterisk;
                                System.Windows.MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
                            }
                        }
                        else {
                            if (this.isManualUpdateCheck) {
                                System.String caption = "You're running a newer version!";
                                System.String message = (("TurboMosaic " 
                                                + (currentVersion.ToString() + " is newer than the version available online:")) 
                                                + onlineVersionText);
                                System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK;
                                System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Asterisk;
                                System.Windows.MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
                            }
                        }
                    }
                }
                else {
                    // Cancelled, failed or empty downloads end up here, and automatic checks stay
                    // silent about them.
                    if (this.isManualUpdateCheck) {
                        System.String caption = "Update Error!";
                        System.String message = "An error occured in retrieving update information. Please try again later.";
                        System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK;
                        System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Asterisk;
                        System.Windows.MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
                    }
                }
            }
            catch (System.Exception ex) {
                GeometryHelpers.Log("Exception in DownloadAppcastDataCompleted");
                GeometryHelpers.Log(ex.ToString());
            }
        }
        
        /// <summary>
        /// Downloads the setup file from updateUrl to GetSetupFilePath, then shows
        /// UpdateDownloadWindow modally. The progress and completion events are posted to the UI
        /// thread, which runs them only once the modal window's message loop pumps. So
        /// updateDownloadWindow is already assigned when they arrive. An exception while starting
        /// is logged, and the window is then never shown.
        /// </summary>
        public void DownloadUpdate() {
            // Download the update and show the progress until the download is done.
            try {
                System.Net.WebClient webClient = new System.Net.WebClient();
                webClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(this.DownloadSetupFileCompleted);
                webClient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(this.DownloadSetupProgressCallback);
                System.String downloadLocation = this.GetSetupFilePath();
                webClient.DownloadFileAsync(new System.Uri(this.updateUrl), downloadLocation);
                this.updateDownloadWindow = new UpdateDownloadWindow();
                this.updateDownloadWindow.Owner = this;
                this.updateDownloadWindow.ShowDialog();
            }
            catch (System.Exception ex) {
                GeometryHelpers.Log("Exception in downloadUpdate");
                GeometryHelpers.Log(ex.ToString());
            }
        }
        
        /// <summary>
        /// Shows the received byte count with a unit. The count is divided by 1024 while it is at
        /// least 1024, stopping at GB. For example, 5,400,000 bytes becomes 5273.44 KB, then 5.15
        /// MB, and the 0.## format shows it as "5.15 MB". The total size is not used, so no
        /// percentage appears.
        /// </summary>
        private void DownloadSetupProgressCallback(object sender, System.Net.DownloadProgressChangedEventArgs e) {
            System.String[] suffixes = new System.String[] {
                    "B",
                    "KB",
                    "MB",
                    "GB"};
            System.Double size = ((System.Double)(e.BytesReceived));
            System.Int32 suffixIndex = 0;
            while ((size >= 1024)) {
                // The check keeps suffixIndex within the four suffixes, so 1024 GB or more is
                // still shown in GB.
                if (((suffixIndex + 1) 
                            >= suffixes.Length)) {
                    break;
                }
                size = (size / 1024);
                suffixIndex = (suffixIndex + 1);
            }
            System.String bytesReceived = string.Format("{0:0.##} {1}", size, suffixes[suffixIndex]);
            this.updateDownloadWindow.statusLabel.Content = ("Downloading Update... " 
                        + (bytesReceived + " downloaded."));
        }
        
        /// <summary>
        /// Fixed location of the downloaded setup program under the local application data folder.
        /// DownloadUpdate, the digest check and InstallUpdate must all use this same path, and each
        /// download overwrites the previous file.
        /// </summary>
        private System.String GetSetupFilePath() {
            System.String localAppDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            return System.IO.Path.Combine(localAppDataFolder, "TurboMosaicSetup.exe");
        }
        
        /// <summary>
        /// Checks the finished download. The file is hashed with SHA-1, and the digest is written
        /// as lowercase hex without dashes and compared with updateShasum. Only an exact match
        /// enables the install button and reports completion. A cancelled or failed download, a
        /// mismatch or any exception shows the error status instead and leaves the button as it
        /// was.
        /// </summary>
        private void DownloadSetupFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e) {
            System.Boolean hadError = false;
            try {
                if ((e.Cancelled == false && e.Error == null)) {
                    System.String fileLocation = this.GetSetupFilePath();
                    System.String sha1String = null;
                    using (FileStream fileStream = System.IO.File.OpenRead(fileLocation)) {
                        System.Security.Cryptography.SHA1Managed sha1 = new System.Security.Cryptography.SHA1Managed();
                        System.Byte[] hash = sha1.ComputeHash(fileStream);
                        // BitConverter gives pairs such as "3F-A0-..."; removing the dashes and
                        // lowering the case turns that into "3fa0...".
                        sha1String = System.BitConverter.ToString(hash).Replace("-", string.Empty);
                        sha1String = sha1String.ToLower();
                        GeometryHelpers.Log("shasum:" + sha1String);
                    }
                    // string.Equals is ordinal and case-sensitive, so the appcast digest has to be
                    // lowercase hex to match.
                    if (this.updateShasum.Equals(sha1String)) {
                        this.updateDownloadWindow.installButton.IsEnabled = true;
                        this.updateDownloadWindow.statusLabel.Content = "Downloading Update... Download Completed.";
                    }
                    else {
                        hadError = true;
                    }
                }
                else {
                    hadError = true;
                }
            }
            catch (System.Exception ex) {
                hadError = true;
                GeometryHelpers.Log("Exception in DownloadSetupFileCompleted");
                GeometryHelpers.Log(ex.ToString());
            }
            if (hadError) {
                this.updateDownloadWindow.statusLabel.Content = "Download Error... Try Again Later.";
            }
        }
        
        public void NoOp() {
        }
        
        /// <summary>
        /// Starts the setup program from the same path the download used, then shuts the
        /// application down.
        /// </summary>
        public void InstallUpdate() {
            System.String fileLocation = this.GetSetupFilePath();
            System.Diagnostics.Process.Start(fileLocation);
            System.Windows.Application.Current.Shutdown();
        }
        
        /// <summary>
        /// Name shown in the title and in the save prompt: "Untitled" for a new document, otherwise
        /// the file name without its folder.
        /// </summary>
        private System.String GetDocumentDisplayName() {
            if ((this.documentPath == null)) {
                return "Untitled";
            }
            return System.IO.Path.GetFileName(this.documentPath);
        }
        
        /// <summary>
        /// The title is a fixed prefix, the document name and a trailing asterisk while the collage
        /// has unsaved changes. It is not updated automatically, so code that changes documentPath
        /// or HasUnsavedChanges calls it afterwards.
        /// </summary>
        private void UpdateTitle() {
            this.Title = ("TurboMosaic - " 
                        + (this.GetDocumentDisplayName() + ((this.collage.HasUnsavedChanges == true) ? "*" : "")));
        }
        
        /// <summary>
        /// Files or folders dropped from the shell onto the picture list are added as tile
        /// pictures. Other drag data is ignored, and the true argument also accepts data converted
        /// to the file-drop format.
        /// </summary>
        private void imageBrowser_Drop(object sender, System.Windows.DragEventArgs e) {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
                System.String[] filenames = e.Data.GetData(System.Windows.DataFormats.FileDrop, true) as System.String[];
                if (((filenames != null) 
                            && (filenames.Length > 0))) {
                    this.AddTilePictures(filenames);
                }
            }
        }
        
        /// <summary>
        /// Only logs the size change with a timestamp.
        /// </summary>
        private void myDrawingView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e) {
            GeometryHelpers.Log(("myDrawingView_SizeChanged" 
                            + GeometryHelpers.GetTimestamp()));
        }
        
        /// <summary>
        /// Enters the busy state. The whole main grid is disabled so that no other command can
        /// start, the progress bar appears, and the status label shows message or is hidden when
        /// message is null. isBusy keeps the window from closing until HideBusy.
        /// </summary>
        public void ShowBusy(string message) {
            this.isBusy = true;
            this.progressBar.Visibility = System.Windows.Visibility.Visible;
            if ((message != null)) {
                this.statusLabel.Content = message;
                this.statusLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.statusLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.mainGrid.IsEnabled = false;
        }
        
        /// <summary>
        /// Leaves the busy state and shows message, or hides the label when message is null. A
        /// worker then waits ten seconds off the UI thread. Its completion handler runs back on the
        /// UI thread and hides the label only if no new busy state has begun meanwhile.
        /// </summary>
        public void HideBusy(string message) {
            this.isBusy = false;
            this.mainGrid.IsEnabled = true;
            this.progressBar.Visibility = System.Windows.Visibility.Collapsed;
            if ((message != null)) {
                this.statusLabel.Content = message;
                this.statusLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else {
                this.statusLabel.Visibility = System.Windows.Visibility.Collapsed;
            }
            // Hide the status message after a while, unless another operation has started meanwhile.
            System.ComponentModel.BackgroundWorker hideWorker = new System.ComponentModel.BackgroundWorker();
            hideWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object sender, System.ComponentModel.DoWorkEventArgs e) {
                        System.Threading.Thread.Sleep(10000);
                    });
            hideWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
                        if ((this.isBusy == false)) {
                            this.statusLabel.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    });
            hideWorker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Stores a custom print size through PrintSize.SaveCustomSize and rebuilds the size list
        /// and the combo, so the new size can be selected. LoadDocument uses this to give a
        /// document's own size an entry in the combo.
        /// </summary>
        public void AddCollageSize(PrintSize size) {
            PrintSize.SaveCustomSize(size);
            this.ReloadCollageSizes();
        }
        
        /// <summary>
        /// Renders rows top to top + stripHeight of a width × height mosaic into its own 96-dpi
        /// bitmap. The visual is shifted up by top so the strip starts at y 0, and the last strip
        /// is cut to the rows that remain. For height 1000, strip 300 and top 900, the bitmap is
        /// 100 rows high. DrawMosaic gets the full size, the strip bounds, the worker and the
        /// progress range to report into.
        /// </summary>
        private System.Windows.Media.Imaging.RenderTargetBitmap RenderStrip(int width, int height, int top, int stripHeight, System.ComponentModel.BackgroundWorker worker, double progressBegin, double progressRange) {
            int actualStripHeight = stripHeight;
            if (((top + stripHeight) > height)) {
                actualStripHeight = (height - top);
            }
            System.Windows.Media.DrawingVisual stripVisual = new System.Windows.Media.DrawingVisual();
            stripVisual.Transform = new System.Windows.Media.TranslateTransform(0D, -top);
            this.collage.DrawMosaic(stripVisual, width, height, top, actualStripHeight, true, worker, progressBegin, progressRange);
            System.Windows.Media.Imaging.RenderTargetBitmap stripBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, actualStripHeight, 96D, 96D, System.Windows.Media.PixelFormats.Pbgra32);
            stripBitmap.Render(stripVisual);
            return stripBitmap;
        }
        
        /// <summary>
        /// Renders the whole mosaic into a bitmap of width × height pixels whose dpi equals the
        /// collage resolution, reporting progress between 5 and 95. Below 96 dpi the mosaic is
        /// drawn 96/resolution times larger, straight into a bitmap at that dpi: at 72 dpi, a
        /// 1000-pixel-wide bitmap covers 1333.3 device-independent units, the width that is drawn.
        /// At exactly 96 dpi the first render is returned. Above 96 dpi, that render is drawn
        /// again, scaled by 96/resolution, into a bitmap at the target dpi.
        /// </summary>
        private System.Windows.Media.Imaging.RenderTargetBitmap RenderFullBitmap(int width, int height, System.ComponentModel.BackgroundWorker worker) {
            if ((this.collage.Resolution < 96)) {
                System.Windows.Media.Imaging.RenderTargetBitmap lowResolutionBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, this.collage.Resolution, this.collage.Resolution, System.Windows.Media.PixelFormats.Pbgra32);
                System.Windows.Media.DrawingVisual lowResolutionVisual = new System.Windows.Media.DrawingVisual();
                this.collage.DrawMosaic(lowResolutionVisual, (width * (96D / this.collage.Resolution)), (height * (96D / this.collage.Resolution)), 0D, (height * (96D / this.collage.Resolution)), true, worker, 5D, 90D);
                lowResolutionBitmap.Render(lowResolutionVisual);
                return lowResolutionBitmap;
            }
            System.Windows.Media.DrawingVisual mosaicVisual = new System.Windows.Media.DrawingVisual();
            this.collage.DrawMosaic(mosaicVisual, width, height, 0D, height, true, worker, 5D, 90D);
            System.Windows.Media.Imaging.RenderTargetBitmap screenBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96D, 96D, System.Windows.Media.PixelFormats.Pbgra32);
            screenBitmap.Render(mosaicVisual);
            if ((this.collage.Resolution == 96)) {
                return screenBitmap;
            }
            System.Windows.Media.Imaging.RenderTargetBitmap resolutionBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, this.collage.Resolution, this.collage.Resolution, System.Windows.Media.PixelFormats.Pbgra32);
            System.Windows.Media.DrawingVisual scaledVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext dc = scaledVisual.RenderOpen()) {
                // A 1000-pixel bitmap at 300 dpi covers only 320 units, so scaling the 1000-unit
                // render by 96/300 lands one source pixel on each target pixel.
                dc.PushTransform(new System.Windows.Media.ScaleTransform((96D / this.collage.Resolution), (96D / this.collage.Resolution)));
                dc.DrawImage(screenBitmap, new System.Windows.Rect(0D, 0D, width, height));
            }
            resolutionBitmap.Render(scaledVisual);
            return resolutionBitmap;
        }
        
        /// <summary>
        /// Renders the full mosaic at the given pixel size and returns an encoder holding it as a
        /// single frame. No worker is passed, so no progress is reported, and saving the encoder is
        /// left to the caller.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapEncoder EncodeMosaic(string saveType, double quality, int width, int height, bool includeMetadata) {
            GeometryHelpers.CollectGarbage();
            System.Windows.Media.Imaging.RenderTargetBitmap mosaicBitmap = this.RenderFullBitmap(width, height, null);
            return this.CreateEncoder(mosaicBitmap, quality, saveType, includeMetadata);
        }
        
        /// <summary>
        /// Picks the encoder from the exact save-type label that GetSaveType produces: JPEG, PNG or
        /// TIFF. JPEG and TIFF get application, title, subject, comment and keyword metadata, and
        /// PNG gets an empty metadata block. When includeMetadata is false, the metadata is left
        /// out altogether. The bitmap becomes one frame with a single Pbgra32 colour context.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapEncoder CreateEncoder(System.Windows.Media.Imaging.RenderTargetBitmap bitmap, double quality, string saveType, bool includeMetadata) {
            System.Windows.Media.Imaging.BitmapEncoder encoder = null;
            System.Windows.Media.Imaging.BitmapMetadata metadata = null;
            if (saveType.Equals("JPEG (.jpg)")) {
                System.Windows.Media.Imaging.JpegBitmapEncoder jpegEncoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                // Quality is a fraction: 0.85 gives level 85. The cast truncates, so 0.999 gives
                // 99, and values that come out below 1, such as 0.004, are raised to 1.
                int qualityLevel = ((int)((100D * quality)));
                if ((qualityLevel < 1)) {
                    qualityLevel = 1;
                }
                jpegEncoder.QualityLevel = qualityLevel;
                encoder = jpegEncoder;
                metadata = new System.Windows.Media.Imaging.BitmapMetadata("jpg");
                metadata.ApplicationName = "TurboMosaic from www.photo-tiles.example";
                metadata.Title = "Made using TurboMosaic from www.photo-tiles.example ";
                metadata.Subject = "Made using TurboMosaic from www.photo-tiles.example ";
                metadata.Comment = "Made using TurboMosaic from www.photo-tiles.example ";
                System.Collections.Generic.List<string> keywords = new System.Collections.Generic.List<string>();
                keywords.Add("TurboMosaic");
                metadata.Keywords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(keywords);
            }
            else {
                if (saveType.Equals("PNG (.png)")) {
                    encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                    metadata = new System.Windows.Media.Imaging.BitmapMetadata("png");
                }
                else {
                    if (saveType.Equals("TIFF (.tiff)")) {
                        System.Windows.Media.Imaging.TiffBitmapEncoder tiffEncoder = new System.Windows.Media.Imaging.TiffBitmapEncoder();
                        tiffEncoder.Compression = System.Windows.Media.Imaging.TiffCompressOption.Default;
                        encoder = tiffEncoder;
                        metadata = new System.Windows.Media.Imaging.BitmapMetadata("tiff");
                        metadata.ApplicationName = "TurboMosaic from www.photo-tiles.example";
                        metadata.Title = "Made using TurboMosaic from www.photo-tiles.example ";
                        metadata.Subject = "Made using TurboMosaic from www.photo-tiles.example ";
                        metadata.Comment = "Made using TurboMosaic from www.photo-tiles.example ";
                        System.Collections.Generic.List<string> keywords = new System.Collections.Generic.List<string>();
                        keywords.Add("TurboMosaic");
                        metadata.Keywords = new System.Collections.ObjectModel.ReadOnlyCollection<string>(keywords);
                    }
                }
            }
            System.Windows.Media.ColorContext colorContext = new System.Windows.Media.ColorContext(System.Windows.Media.PixelFormats.Pbgra32);
            System.Collections.Generic.List<System.Windows.Media.ColorContext> colorContexts = new System.Collections.Generic.List<System.Windows.Media.ColorContext>();
            colorContexts.Add(colorContext);
            if ((includeMetadata == false)) {
                metadata = null;
            }
            System.Windows.Media.Imaging.BitmapFrame frame = System.Windows.Media.Imaging.BitmapFrame.Create(bitmap, null, metadata, new System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.ColorContext>(colorContexts));
            encoder.Frames.Add(frame);
            GeometryHelpers.CollectGarbage();
            return encoder;
        }
        
        /// <summary>
        /// Shows the grid controls (rows, columns and cell size) for a grid layout and the hexagon
        /// controls for a hexagon layout. Any other layout type leaves the panels as they are.
        /// </summary>
        public void UpdatePanelsForCollageType() {
            if (this.collage.LayoutType.Equals("grid")) {
                this.gridPanel.Visibility = System.Windows.Visibility.Visible;
                this.columnPanel.Visibility = System.Windows.Visibility.Visible;
                this.hexagonPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.cellSizePanel.Visibility = System.Windows.Visibility.Visible;
                return;
            }
            if (this.collage.LayoutType.Equals("hexagon")) {
                this.gridPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.columnPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.hexagonPanel.Visibility = System.Windows.Visibility.Visible;
                this.cellSizePanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
        // Adds the pictures in the given files and directories. Pictures that have already been added are skipped.
        public void AddTilePictures(string[] files) {
            // MarkDocumentDirty(true, false) takes an undo snapshot right away, before any picture
            // is added, so Undo returns to the list as it was.
            this.MarkDocumentDirty(true, false, "addImagesFromDirectoriesOrFiles");
            this.ShowBusy("Adding Tile Pictures... This will take a few minutes.");
            System.ComponentModel.BackgroundWorker imageScannerWorker = new System.ComponentModel.BackgroundWorker();
            imageScannerWorker.WorkerReportsProgress = true;
            imageScannerWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.AddImagesWorker_ProgressChanged);
            // Runs on a worker thread. Each path is either a folder, whose files directly inside
            // it are tried without searching subfolders, or a file; paths that are neither are
            // skipped. A file is kept when LoadTileImage returns a bitmap and the path is not
            // already in this batch. All kept paths and bitmaps go to the collage in one AddImages
            // call at the end.
            imageScannerWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object sender, System.ComponentModel.DoWorkEventArgs e) {
                        System.Collections.ArrayList addedPaths = new System.Collections.ArrayList();
                        System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage> addedImages = new System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();
                        if (((files != null) 
                                    && (files.Length != 0))) {
                            foreach (string path in files) {
                                if (System.IO.Directory.Exists(path)) {
                                    string[] directoryFiles = System.IO.Directory.GetFiles(path);
                                    foreach (string directoryFile in directoryFiles) {
                                        // The size tier counts the pictures already in the collage
                                        // plus those kept so far in this batch, so a large batch
                                        // switches to smaller thumbnails as it grows. With 1990
                                        // pictures already present, the 11th new picture sees 2000
                                        // and is loaded at 48 pixels.
                                        System.Windows.Media.Imaging.BitmapImage tilePicture = this.LoadTileImage(directoryFile, (this.collage.ImageNames.Count + addedPaths.Count));
                                        if (((tilePicture != null) 
                                                    && (addedPaths.Contains(directoryFile) == false))) {
                                            addedPaths.Add(directoryFile);
                                            addedImages.Add(directoryFile, tilePicture);
                                        }
                                        // Progress carries the number of pictures kept so far, not
                                        // a percentage, and the status label shows it as a count.
                                        if ((addedPaths.Count > 0)) {
                                            imageScannerWorker.ReportProgress(addedPaths.Count);
                                        }
                                    }
                                }
                                else {
                                    if (System.IO.File.Exists(path)) {
                                        System.Windows.Media.Imaging.BitmapImage tilePicture = this.LoadTileImage(path, (this.collage.ImageNames.Count + addedPaths.Count));
                                        if (((tilePicture != null) 
                                                    && (addedPaths.Contains(path) == false))) {
                                            addedPaths.Add(path);
                                            addedImages.Add(path, tilePicture);
                                        }
                                        if ((addedPaths.Count > 0)) {
                                            imageScannerWorker.ReportProgress(addedPaths.Count);
                                        }
                                    }
                                }
                            }
                        }
                        this.collage.AddImages(addedPaths, addedImages, null);
                    });
            // Back on the UI thread, the picture list, the main view and the controls are
            // refreshed from the collage before the busy state ends with a status message.
            imageScannerWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
                        this.RefreshImageBrowser();
                        this.mosaicView.InvalidateVisual();
                        this.SyncControlsFromCollage();
                        this.RefreshPlaceholder();
                        GeometryHelpers.CollectGarbage();
                        this.HideBusy("Added Tile Pictures");
                    });
            imageScannerWorker.RunWorkerAsync();
        }
        
        /// <summary>
        /// The progress value is the count of pictures kept so far, appended to the status text.
        /// </summary>
        private void AddImagesWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
            this.statusLabel.Content = ("Adding Tile Pictures..." 
                        + (e.ProgressPercentage + ""));
        }
        
        /// <summary>
        /// Removes the pictures at the given positions in collage.ImageNames, after taking an
        /// immediate undo snapshot, then refreshes the zoom overview, the picture list, the main
        /// view and the controls.
        /// </summary>
        public void RemoveTiles(System.Collections.ArrayList indexes) {
            GeometryHelpers.CollectGarbage();
            this.MarkDocumentDirty(true, false, "removePictures");
            this.collage.RemoveImages(indexes);
            this.InvalidateZoomView();
            this.RefreshImageBrowser();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
            GeometryHelpers.CollectGarbage();
        }
        
        /// <summary>
        /// Shown by each failed check in LoadDocument.
        /// </summary>
        public void ShowCorruptFileError() {
            System.Windows.MessageBox.Show("This file is corrupt and can't be opened.", "File couldn\'t be opened", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
        }
        
        /// <summary>
        /// Builds the design file. Bytes 0 to 7 hold the file identifier, byte 8 the format version
        /// 5, byte 9 the value 1, and bytes 10 to 41 a 32-character header text; bytes 42 to 169
        /// stay zero. A hash of bytes 0 to 169 goes at 170 and a hash of the JSON at 186, and the
        /// JSON starts at 202. The array is therefore 202 bytes plus the JSON length, and the
        /// layout only fits 16-byte hashes, which is the length LoadDocument compares.
        /// </summary>
        public byte[] SerializeDocument() {
            byte[] fileIdentifier = GeometryHelpers.ToBytes("");
            byte[] jsonData = this.collage.SerializeToBytes();
            byte[] jsonDataHash = GeometryHelpers.ComputeHash(jsonData);
            // The header text is "202,<JSON length>," padded with '0' characters to 32. For 5000
            // bytes of JSON, "202,5000," is 9 characters and gets 23 zeros. The loader splits on
            // commas and reads only the first two fields, so the padding is never parsed as a
            // number.
            System.String header = ("202," 
                        + (jsonData.Length + ","));
            System.String headerPadding = "00000000000000000000000000000000";
            // Substring(0, 32 - length) needs the header to be 32 characters or fewer; even a
            // 10-digit length gives only 15.
            header = (header + headerPadding.Substring(0, (32 - header.Length)));
            byte[] headerBytes = System.Text.Encoding.UTF8.GetBytes(header);
            byte[] document = new byte[(202 + jsonData.Length)];
            System.Int32 offset = 0;
            System.Array.Copy(fileIdentifier, 0, document, offset, fileIdentifier.Length);
            // The signature field is 8 bytes long whatever the signature's own length.
            offset = (offset + 8);
            // Byte 8 is the format version that LoadDocument compares against 5. Byte 9 is written
            // as 1 and is not read by LoadDocument.
            document[offset] = 5;
            offset = (offset + 1);
            document[offset] = 1;
            offset = (offset + 1);
            System.Array.Copy(headerBytes, 0, document, offset, headerBytes.Length);
            offset = (offset + headerBytes.Length);
            // Skips the zero-filled bytes 42 to 169, which brings the offset to 170.
            offset = (offset + 128);
            // The header hash covers bytes 0 to 169: the identifier, the two version bytes, the
            // header text and the zero block. Changing any of them makes LoadDocument reject the
            // file.
            byte[] headerBlock = new byte[170];
            System.Array.Copy(document, 0, headerBlock, 0, 170);
            byte[] headerBlockHash = GeometryHelpers.ComputeHash(headerBlock);
            System.Array.Copy(headerBlockHash, 0, document, offset, headerBlockHash.Length);
            offset = (offset + headerBlockHash.Length);
            System.Array.Copy(jsonDataHash, 0, document, offset, jsonDataHash.Length);
            offset = (offset + jsonDataHash.Length);
            System.Array.Copy(jsonData, 0, document, offset, jsonData.Length);
            offset = (offset + jsonData.Length);
            return document;
        }
        
        /// <summary>
        /// Maps a layout type name from saved JSON to a new, empty editor: "grid" gives MosaicGrid
        /// and "hexagon" gives MosaicGenerator. Any other name throws, so the method never returns
        /// null. Undo, Redo and LoadDocument all build editors through here.
        /// </summary>
        private MosaicEditorBase CreateCollageFor(string layoutType) {
            MosaicEditorBase newCollage = null;
            if (layoutType.Equals("grid")) {
                newCollage = new MosaicGrid();
            }
            else {
                if (layoutType.Equals("hexagon")) {
                    newCollage = new MosaicGenerator();
                }
                else {
                    throw new System.Exception(("getNewCollageFor: unknown collage str" + layoutType));
                }
            }
            return newCollage;
        }
        
        /// <summary>
        /// Rebuilds collageSizes from PrintSize.GetAllSizes and refills the combo so the list and
        /// the items keep the same order. Clearing the items drops the combo selection, and
        /// changeCollageSize ignores the resulting index of -1. The next SyncControlsFromCollage
        /// restores the selection.
        /// </summary>
        public void ReloadCollageSizes() {
            this.collageSizes.Clear();
            this.collageSizes.AddRange(PrintSize.GetAllSizes());
            this.FillCollageSizeCombo();
        }
        
        /// <summary>
        /// Adds one combo item per size, showing its DisplayText, in list order.
        /// </summary>
        private void FillCollageSizeCombo() {
            this.collageSizeCombo.Items.Clear();
            foreach (PrintSize size in this.collageSizes) {
                System.Windows.Controls.ComboBoxItem comboBoxItem = new System.Windows.Controls.ComboBoxItem();
                comboBoxItem.Content = size.DisplayText;
                this.collageSizeCombo.Items.Add(comboBoxItem);
            }
        }
        
        // Restores a mosaic from the bytes of a saved design file.
        // filePath: the path of the design file
        public void LoadDocument(byte[] file, string filePath) {
            // Rejects files shorter than the 202-byte header before any offset is read. The checks
            // then run in order: the identifier prefix, the version byte, the header hash and the
            // JSON hash. The first check that fails shows the corrupt-file or upgrade message and
            // returns.
            if (((file != null) 
                        && (file.Length >= 202))) {
                // The identifier is compared over its own length only, starting at byte 0.
                byte[] bytesToCheck = GeometryHelpers.ToBytes("");
                if ((GeometryHelpers.BytesEqual(bytesToCheck, 0, bytesToCheck.Length, file, 0, bytesToCheck.Length) == false)) {
                    this.ShowCorruptFileError();
                    return;
                }
                // Versions up to 5 open. A larger value gets an upgrade message instead of the
                // corrupt-file one.
                byte version = file[8];
                if ((version > 5)) {
                    System.Windows.MessageBox.Show("This file has been created using a more recent version of TurboMosaic than yours. Please download and install the latest version of TurboMosaic from www.photo-tiles.example to open this file.", "Update to latest version of TurboMosaic", System.Windows.MessageBoxButton.OK);
                    return;
                }
                // The first 16 bytes of the hash of bytes 0 to 169 must equal bytes 170 to 185.
                if ((GeometryHelpers.BytesEqual(file, 170, 16, GeometryHelpers.ComputeHashRange(file, 0, 170), 0, 16) == false)) {
                    this.ShowCorruptFileError();
                    return;
                }
                // The header text at bytes 10 to 41 gives the JSON start and length, and it is
                // read only after the header hash has matched. Convert.ToInt32 throws on a field
                // that is not a number.
                System.String header = System.Text.Encoding.UTF8.GetString(file, 10, 32);
                System.String[] headerFields = header.Split(new char[] {
                            ','});
                System.Int32 jsonStart = System.Convert.ToInt32(headerFields[0]);
                System.Int32 jsonLength = System.Convert.ToInt32(headerFields[1]);
                // The hash of the JSON range must equal bytes 186 to 201.
                byte[] jsonHash = GeometryHelpers.ComputeHashRange(file, jsonStart, jsonLength);
                if ((GeometryHelpers.BytesEqual(file, 186, 16, jsonHash, 0, 16) == false)) {
                    this.ShowCorruptFileError();
                    return;
                }
                System.String json = System.Text.Encoding.UTF8.GetString(file, jsonStart, jsonLength);
                // The JSON is read as a loose dictionary. Its "cs" entry names the layout type,
                // which picks the editor class.
                System.Collections.Generic.Dictionary<System.Object, System.Object> saveData = ((System.Collections.Generic.Dictionary<System.Object, System.Object>)(Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(System.Collections.Generic.Dictionary<System.Object, System.Object>))));
                System.String layoutType = ((System.String)(saveData["cs"]));
                MosaicEditorBase loadedCollage = this.CreateCollageFor(layoutType);
                if ((loadedCollage == null)) {
                    this.ShowCorruptFileError();
                    return;
                }
                // Settings come from the save data; the worker below loads the pictures
                // themselves.
                loadedCollage.LoadSaveData(saveData);
                loadedCollage.OwnerWindow = this;
                // LoadTileImage returns null for any path already in this.collage.ImageNames.
                // Replacing the window's collage first means the document's paths are checked
                // against this new MosaicGrid rather than against loadedCollage, whose names
                // already hold them.
                this.collage = new MosaicGrid();
                // The worker walks the document's picture names by index, and failedIndexes
                // records positions in that list.
                System.Collections.ArrayList filePaths = loadedCollage.ImageNames;
                System.Collections.ArrayList failedIndexes = new System.Collections.ArrayList();
                this.ShowBusy("Opening...");
                System.Collections.Generic.List<string> failedFiles = new System.Collections.Generic.List<string>();
                System.ComponentModel.BackgroundWorker openWorker = new System.ComponentModel.BackgroundWorker();
                openWorker.WorkerReportsProgress = true;
                openWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.OpeningFileAddImagesWorker_ProgressChanged);
                // Runs on a worker thread. Every saved path is loaded and stored in
                // loadedCollage.LoadedImages under its path. A path that gives no bitmap is
                // recorded both by index and by name.
                openWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object sender, System.ComponentModel.DoWorkEventArgs e) {
                            int loadedCount = 0;
                            for (int i = 0; (i < filePaths.Count); i = (i + 1)) {
                                string imagePath = ((string)(filePaths[i]));
                                // The size tier uses the document's whole picture count, so every
                                // picture of a 3000-picture design is loaded at 48 pixels.
                                System.Windows.Media.Imaging.BitmapImage tilePicture = this.LoadTileImage(imagePath, loadedCollage.ImageNames.Count);
                                if ((tilePicture != null)) {
                                    loadedCount = (loadedCount + 1);
                                    loadedCollage.LoadedImages[imagePath] = tilePicture;
                                }
                                else {
                                    failedIndexes.Add(i);
                                    failedFiles.Add(imagePath);
                                }
                                // Progress carries the number of pictures loaded so far.
                                if ((loadedCount > 0)) {
                                    openWorker.ReportProgress(loadedCount);
                                }
                            }
                        });
                // Runs on the UI thread. Missing pictures are removed from the document and the
                // background image is loaded, with 1000 in the place where LoadTileImage passes
                // its pixel limit. Missing files are listed, and the document's size and
                // resolution are checked before it replaces the window's collage.
                openWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
                            GeometryHelpers.CollectGarbage();
                            this.HideBusy("Opened Mosaic");
                            bool hasMissingFiles = false;
                            if ((failedIndexes.Count > 0)) {
                                hasMissingFiles = true;
                                // MarkDocumentDirty acts on this.collage, which is still the
                                // placeholder MosaicGrid, and records no undo state. That is why
                                // loadedCollage is marked changed separately below.
                                this.MarkDocumentDirty(false, false, "a1");
                                // Removal happens here, after every load has finished, so the
                                // recorded indexes still match the list the worker walked.
                                loadedCollage.RemoveImages(failedIndexes);
                            }
                            if ((loadedCollage.BackgroundImagePath != null)) {
                                System.Windows.Media.Imaging.BitmapImage backgroundImage = GeometryHelpers.LoadBitmap(loadedCollage.BackgroundImagePath, false, 1000);
                                if ((backgroundImage != null)) {
                                    loadedCollage.BackgroundImage = backgroundImage;
                                    this.InvalidateBackground();
                                }
                                else {
                                    failedFiles.Add(loadedCollage.BackgroundImagePath);
                                    hasMissingFiles = true;
                                    this.MarkDocumentDirty(false, false, "a2");
                                    loadedCollage.BackgroundImagePath = null;
                                    loadedCollage.BackgroundImage = null;
                                }
                            }
                            if (hasMissingFiles) {
                                // Missing files are listed in sorted order, one per line.
                                failedFiles.Sort();
                                System.Text.StringBuilder missingFilesText = new System.Text.StringBuilder();
                                foreach (string missingFile in failedFiles) {
                                    missingFilesText.Append(missingFile);
                                    missingFilesText.Append("\n");
                                }
                                this.picturesNotFoundWindow = new PicturesNotFoundWindow();
                                this.picturesNotFoundWindow.pathText.Text = missingFilesText.ToString();
                                // If the window is not loaded yet, the dialog is only created here
                                // and Window_Loaded shows it later. picturesNotFoundShown limits
                                // it to one showing.
                                if ((this.IsLoaded && (this.picturesNotFoundShown == false))) {
                                    GeometryHelpers.Log("show from setupWithJsonDataFromDocument");
                                    this.picturesNotFoundWindow.Owner = this;
                                    this.picturesNotFoundWindow.ShowDialog();
                                    this.picturesNotFoundShown = true;
                                }
                                // Once anything has been dropped, the document no longer matches
                                // the file, so loadedCollage is marked as having unsaved changes.
                                loadedCollage.HasUnsavedChanges = true;
                            }
                            // Width and height must each be between 64 and 45000 pixels and the
                            // resolution between 36 and 600. A design outside these bounds is
                            // rejected as corrupt after its pictures have been loaded, and the
                            // placeholder MosaicGrid stays as the window's collage.
                            if (((loadedCollage.MosaicWidth >= 64) 
                                        && ((loadedCollage.MosaicWidth <= 45000) 
                                        && ((loadedCollage.MosaicHeight >= 64) 
                                        && ((loadedCollage.MosaicHeight <= 45000) 
                                        && ((loadedCollage.Resolution >= 36) 
                                        && (loadedCollage.Resolution <= 600))))))) {
                                // The document's size is stored as a custom pixel size so that the
                                // size combo has an entry to select for it.
                                PrintSize documentSize = new PrintSize(loadedCollage.MosaicWidth, loadedCollage.MosaicHeight, MeasureUnit.Pixels, loadedCollage.Resolution, true, null);
                                this.AddCollageSize(documentSize);
                                this.SetCollage(loadedCollage);
                                // documentPath and the title change only on this successful path.
                                this.documentPath = filePath;
                                this.UpdateTitle();
                                GeometryHelpers.CollectGarbage();
                                return;
                            }
                            this.ShowCorruptFileError();
                        });
                openWorker.RunWorkerAsync();
            }
            else {
                this.ShowCorruptFileError();
            }
        }
        
        /// <summary>
        /// The progress value is the count of pictures loaded so far.
        /// </summary>
        private void OpeningFileAddImagesWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
            this.statusLabel.Content = ("Opening. Adding Pictures..." 
                        + (e.ProgressPercentage + ""));
        }
        
        public void InvalidateBackground() {
            this.backgroundView.InvalidateVisual();
        }
        
        public void InvalidateZoomView() {
            this.zoomView.InvalidateVisual();
        }
        
        /// <summary>
        /// Lists the loaded bitmaps in ImageNames order and skips names that have no loaded image.
        /// Positions in this list therefore match ImageNames indexes only when every name has a
        /// bitmap. Drag-and-drop passes these list positions to the collage.
        /// </summary>
        private void RefreshImageBrowser() {
            this.imageBrowser.Items.Clear();
            if (((this.collage != null) 
                        && (this.collage.ImageNames != null))) {
                foreach (string imageName in this.collage.ImageNames) {
                    if (this.collage.LoadedImages.ContainsKey(imageName)) {
                        this.imageBrowser.Items.Add(this.collage.LoadedImages[imageName]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Switches to the first tab so the picture list is visible, then opens the picture picker.
        /// </summary>
        private void addImagesButtonClickedFromToolbar(object sender, System.Windows.RoutedEventArgs e) {
            this.mainTabs.SelectedIndex = 0;
            this.addImagesButtonClicked(sender, e);
        }
        
        /// <summary>
        /// Lets the user pick several picture files, starting in the Pictures folder, and adds
        /// them. A cancelled dialog adds nothing.
        /// </summary>
        private void addImagesButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
            dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            dlg.Title = "Select Photos";
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.Multiselect = true;
            dlg.ValidateNames = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            if (((result == true) 
                        && dlg.FileNames.Length > 0)) {
                this.AddTilePictures(dlg.FileNames);
            }
        }
        
        /// <summary>
        /// Adds one of two bundled sample sets chosen in sampleTilesCombo; indexes 1 and 2 name two
        /// zip files in a folder beside the executable. The combo is set back to 0 first. That
        /// raises this handler again while the flag is clear, but the nested call reads index 0 and
        /// adds nothing. The zip is extracted under the Pictures folder, and the pictures are added
        /// only when the expected folder exists there.
        /// </summary>
        private void addSampleTilePictures(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            System.String exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            GeometryHelpers.Log("exepath11:" + exePath);
            System.Int32 selectedIndex = sampleTilesCombo.SelectedIndex;
            sampleTilesCombo.SelectedIndex = 0;
            if (((exePath != null) 
                        && (exePath.Trim().Length > 0))) {
                System.String appContainerDir = System.IO.Directory.GetParent(exePath).FullName;
                GeometryHelpers.Log("overallAppContainerDirectory11:" + appContainerDir);
                System.String sampleTilePicturesDir = System.IO.Path.Combine(appContainerDir, "SampleTilePicturesP1");
                System.String zipPath = null;
                if ((selectedIndex == 1)) {
                    zipPath = System.IO.Path.Combine(sampleTilePicturesDir, "TurboMosaic-Sample-400-Tile-Pictures-P1.zip");
                }
                else {
                    if ((selectedIndex == 2)) {
                        zipPath = System.IO.Path.Combine(sampleTilePicturesDir, "TurboMosaic-Sample-600-Tile-Pictures-P1.zip");
                    }
                }
                GeometryHelpers.Log("zipPath:" + zipPath);
                if (((zipPath != null) 
                            && (zipPath.Length > 0))) {
                    System.String myPicturesDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                    System.String expandedZipPath = System.IO.Path.Combine(myPicturesDirectory, "TurboMosaic-Sample-Tile-Pictures-Dont-Modify-P1");
                    try {
                        // ExtractToDirectory throws when a file it would write already exists, for
                        // example from an earlier extraction. The error is ignored, and the
                        // existing folder is used.
                        System.IO.Compression.ZipFile.ExtractToDirectory(zipPath, expandedZipPath);
                    }
                    catch (System.Exception) {
                    }
                    System.String extractedDirPath = null;
                    if ((selectedIndex == 1)) {
                        extractedDirPath = System.IO.Path.Combine(expandedZipPath, "TurboMosaic-Sample-400-Tile-Pictures-P1");
                    }
                    else {
                        if ((selectedIndex == 2)) {
                            extractedDirPath = System.IO.Path.Combine(expandedZipPath, "TurboMosaic-Sample-600-Tile-Pictures-P1");
                        }
                    }
                    if (((extractedDirPath != null) 
                                && (extractedDirPath.Length > 0))) {
                        if (System.IO.Directory.Exists(extractedDirPath)) {
                            this.AddTilePictures(new System.String[] {
                                        extractedDirPath});
                        }
                    }
                }
            }
        }
        
        // Returns null when the picture has already been added or could not be opened.
        private System.Windows.Media.Imaging.BitmapImage LoadTileImage(string file, int numberOfExistingImages) {
            // Paths are compared as exact, case-sensitive strings against the names in the
            // window's current collage.
            foreach (string imageName in this.collage.ImageNames) {
                if (imageName.Equals(file)) {
                    // already added
                    return null;
                }
            }
            // Thumbnails shrink as the collection grows: below 2000 existing pictures they are
            // limited to 64 pixels, below 4000 to 48, and from 4000 on to 32. For example, 3500
            // existing pictures give 48.
            int maxPixels = 64;
            if ((numberOfExistingImages < 2000)) {
                maxPixels = 64;
            }
            else {
                if ((numberOfExistingImages < 4000)) {
                    maxPixels = 48;
                }
                else {
                    maxPixels = 32;
                }
            }
            return GeometryHelpers.LoadBitmap(file, false, maxPixels);
        }
        
        /// <summary>
        /// Finds the ImageNames index of each selected bitmap by comparing references with
        /// LoadedImages, then removes those pictures. The indexes come out in selection order, not
        /// sorted. Every name in ImageNames must have an entry in LoadedImages, or the dictionary
        /// lookup throws.
        /// </summary>
        private void removeImageButtonClicked(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            System.Collections.ArrayList selectedIndexes = new System.Collections.ArrayList();
            for (int i = 0; (i < this.imageBrowser.SelectedItems.Count); i = (i + 1)) {
                for (int j = 0; (j < this.collage.ImageNames.Count); j = (j + 1)) {
                    if ((this.imageBrowser.SelectedItems[i] == this.collage.LoadedImages[((string)(this.collage.ImageNames[j]))])) {
                        selectedIndexes.Add(j);
                    }
                }
            }
            this.RemoveTiles(selectedIndexes);
        }
        
        /// <summary>
        /// The Delete key removes the selected pictures. The remove handler does not use its sender
        /// or event arguments, so nulls are passed.
        /// </summary>
        private void imageBrowser_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            GeometryHelpers.Log(("imageBrowser_KeyDown" 
                            + GeometryHelpers.GetTimestamp()));
            if ((e.Key == System.Windows.Input.Key.Delete)) {
                this.removeImageButtonClicked(null, null);
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Maps the type combo to a layout: 0 is a grid, 1 a rotated hexagon, 2 a hexagon, 3
        /// circles and 4 diamonds, where the last four are MosaicGenerator shapes. A new editor is
        /// built only when the layout type or the shape differs from the current one, and an undo
        /// snapshot is taken first. GetCollageTypeIndex holds the inverse mapping and has to change
        /// along with this one.
        /// </summary>
        private void changeCollageType(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            MosaicEditorBase newCollage = null;
            if ((this.collageTypeCombo.SelectedIndex == 0)) {
                if ((this.collage.LayoutType.Equals("grid") == false)) {
                    this.MarkDocumentDirty(true, false, "changeCollageType");
                    newCollage = new MosaicGrid();
                }
            }
            else {
                if ((this.collageTypeCombo.SelectedIndex == 2)) {
                    if ((this.collage.LayoutType.Equals("hexagon") == false)) {
                        this.MarkDocumentDirty(true, false, "changeCollageType");
                        MosaicGenerator hexagonCollage = new MosaicGenerator();
                        hexagonCollage.Shape = TileShape.Hexagon;
                        newCollage = hexagonCollage;
                    }
                    else {
                        if ((((MosaicGenerator)(this.collage)).Shape != TileShape.Hexagon)) {
                            this.MarkDocumentDirty(true, false, "changeCollageType");
                            MosaicGenerator hexagonCollage = new MosaicGenerator();
                            hexagonCollage.Shape = TileShape.Hexagon;
                            newCollage = hexagonCollage;
                        }
                    }
                }
                else {
                    if ((this.collageTypeCombo.SelectedIndex == 1)) {
                        if ((this.collage.LayoutType.Equals("hexagon") == false)) {
                            this.MarkDocumentDirty(true, false, "changeCollageType");
                            MosaicGenerator hexagonCollage = new MosaicGenerator();
                            hexagonCollage.Shape = TileShape.RotatedHexagon;
                            newCollage = hexagonCollage;
                        }
                        else {
                            if ((((MosaicGenerator)(this.collage)).Shape != TileShape.RotatedHexagon)) {
                                this.MarkDocumentDirty(true, false, "changeCollageType");
                                MosaicGenerator hexagonCollage = new MosaicGenerator();
                                hexagonCollage.Shape = TileShape.RotatedHexagon;
                                newCollage = hexagonCollage;
                            }
                        }
                    }
                    else {
                        if ((this.collageTypeCombo.SelectedIndex == 3)) {
                            if ((this.collage.LayoutType.Equals("hexagon") == false)) {
                                this.MarkDocumentDirty(true, false, "changeCollageType");
                                MosaicGenerator hexagonCollage = new MosaicGenerator();
                                hexagonCollage.Shape = TileShape.Circle;
                                newCollage = hexagonCollage;
                            }
                            else {
                                if ((((MosaicGenerator)(this.collage)).Shape != TileShape.Circle)) {
                                    this.MarkDocumentDirty(true, false, "changeCollageType");
                                    MosaicGenerator hexagonCollage = new MosaicGenerator();
                                    hexagonCollage.Shape = TileShape.Circle;
                                    newCollage = hexagonCollage;
                                }
                            }
                        }
                        else {
                            if ((this.collageTypeCombo.SelectedIndex == 4)) {
                                if ((this.collage.LayoutType.Equals("hexagon") == false)) {
                                    this.MarkDocumentDirty(true, false, "changeCollageType");
                                    MosaicGenerator hexagonCollage = new MosaicGenerator();
                                    hexagonCollage.Shape = TileShape.Diamond;
                                    newCollage = hexagonCollage;
                                }
                                else {
                                    if ((((MosaicGenerator)(this.collage)).Shape != TileShape.Diamond)) {
                                        this.MarkDocumentDirty(true, false, "changeCollageType");
                                        MosaicGenerator hexagonCollage = new MosaicGenerator();
                                        hexagonCollage.Shape = TileShape.Diamond;
                                        newCollage = hexagonCollage;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Picking the layout already in use leaves the document untouched and not marked as
            // changed.
            if ((newCollage == null)) {
                return;
            }
            // Settings are copied first, then the names, bitmaps and crops are added, and only
            // then is the layout recalculated with both in place.
            newCollage.CopyFrom(this.collage);
            newCollage.AddImages(this.collage.ImageNames, this.collage.LoadedImages, this.collage.ImageCrops);
            newCollage.RecalculateLayout(false);
            this.SetCollage(newCollage);
        }
        
        /// <summary>
        /// Replaces the collage, points it back at this window, and refreshes the picture list, the
        /// panels, the controls and all three views. Code that builds a new editor goes through
        /// here so that the views, which draw this.collage, show the new one.
        /// </summary>
        private void SetCollage(MosaicEditorBase newCollage) {
            newCollage.OwnerWindow = this;
            this.collage = newCollage;
            this.RefreshImageBrowser();
            this.UpdatePanelsForCollageType();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.InvalidateBackground();
        }
        
        private void todo(object sender, System.Windows.RoutedEventArgs e) {
        }
        
        /// <summary>
        /// Opens the collage's preview for grid and hexagon layouts; any other layout type does
        /// nothing.
        /// </summary>
        private void cropSelectedImage(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            if ((this.collage.LayoutType.Equals("grid") || (this.collage.LayoutType.Equals("hexagon") == true))) {
                this.collage.OpenPreview();
            }
        }
        
        /// <summary>
        /// Generates the mosaic on a worker thread after taking an immediate undo snapshot.
        /// GenerateMosaic returns null on success, which clears NeedsGeneration and IsModified.
        /// Otherwise its dictionary supplies the message and the title under two fixed keys, and
        /// NeedsGeneration is left as it was. The views and controls are refreshed either way.
        /// </summary>
        private void generateMosaicLayout(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "generateMosaicLayout");
            this.ShowBusy("Generating Mosaic. This will take a few minutes...");
            System.ComponentModel.BackgroundWorker generateWorker = new System.ComponentModel.BackgroundWorker();
            generateWorker.WorkerReportsProgress = true;
            generateWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object workerSender, System.ComponentModel.DoWorkEventArgs workArgs) {
                        // GenerateMosaic receives the worker, and the values it reports are shown
                        // as percentages by GenerateMosaicWorker_ProgressChanged.
                        Dictionary<System.String, System.String> generateErrors = this.collage.GenerateMosaic(generateWorker);
                        workArgs.Result = generateErrors;
                    });
            generateWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.GenerateMosaicWorker_ProgressChanged);
            generateWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object completedSender, System.ComponentModel.RunWorkerCompletedEventArgs completedArgs) {
                        GeometryHelpers.CollectGarbage();
                        // Reading Result rethrows any exception the worker raised, wrapped in a
                        // TargetInvocationException.
                        Dictionary<System.String, System.String> errors = ((Dictionary<System.String, System.String>)(completedArgs.Result));
                        if ((errors == null)) {
                            this.collage.NeedsGeneration = false;
                            this.collage.IsModified = false;
                            this.HideBusy("Mosaic Generated.");
                        }
                        else {
                            this.HideBusy(null);
                            System.Windows.MessageBox.Show(this, errors["GENERATE_MOSAIC_ERROR_MESSAGE_KEY"], errors["GENERATE_MOSAIC_ERROR_TITLE_KEY"], MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        this.mosaicView.InvalidateVisual();
                        this.SyncControlsFromCollage();
                        this.RefreshPlaceholder();
                    });
            generateWorker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Unlike the picture-loading handlers, this handler shows the progress value as a
        /// percentage.
        /// </summary>
        private void GenerateMosaicWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
            this.statusLabel.Content = (("Generating Mosaic... " 
                            + (e.ProgressPercentage + "")) 
                            + "%");
        }
        
        /// <summary>
        /// Switches to the second tab, then opens the main-picture picker.
        /// </summary>
        private void changeBackgroundImageCalledFromToolbar(object sender, System.Windows.RoutedEventArgs e) {
            this.mainTabs.SelectedIndex = 1;
            this.changeBackgroundImage(sender, e);
        }
        
        /// <summary>
        /// Sets a single main picture. A new picture also drops the main-picture crop and resets
        /// the generated mosaic. If the dialog is cancelled, nothing is marked or recorded.
        /// </summary>
        private void changeBackgroundImage(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Image Files (.jpeg, .jpg, .png, .bmp, .tiff, .gif)|*.jpeg;*.jpg;*.png;*.bmp;*.tiff;*.tif;*.gif";
            dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
            dlg.Title = "Select Main Picture";
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.Multiselect = false;
            dlg.ValidateNames = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            if (((result == true) 
                        && dlg.FileNames.Length > 0)) {
                this.MarkDocumentDirty(true, false, "changeBackgroundImage");
                string fileName = dlg.FileName;
                this.collage.SetBackgroundImage(fileName);
                this.collage.MainImageCrop = null;
                this.collage.ResetMosaic();
                this.InvalidateZoomView();
                this.InvalidateBackground();
                this.mosaicView.InvalidateVisual();
                this.SyncControlsFromCollage();
                this.RefreshPlaceholder();
            }
        }
        
        private void cropMainPhoto(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.collage.OpenCropDialog();
        }
        
        /// <summary>
        /// Slider handlers take a throttled snapshot with MarkDocumentDirty(true, true), so a
        /// single drag that fires many value changes records at most one undo step every two
        /// seconds. The value goes straight into the collage, and only the main view is redrawn.
        /// </summary>
        private void changeCellColorization(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "changeCellColorization");
            this.collage.CellColorization = this.cellColorizationSlider.Value;
            this.mosaicView.InvalidateVisual();
        }
        
        /// <summary>
        /// Same throttled pattern as the colorization slider, applied to the main-picture overlay.
        /// </summary>
        private void changeMainPhotoOverlay(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "changeMainPhotoOverlay");
            this.collage.MainImageOverlay = this.mainPhotoOverlaySlider.Value;
            this.mosaicView.InvalidateVisual();
        }
        
        /// <summary>
        /// A checkbox change records an immediate undo step, stores the setting and resets the
        /// generated mosaic, and then everything is redrawn and resynced.
        /// </summary>
        private void changeAllowCellMirroring(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "changeAllowCellMirroring");
            this.collage.AllowCellMirroring = allowCellMirroringCheck.IsChecked == true;
            this.collage.ResetMosaic();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Same pattern as the mirroring checkbox, for the use-all-pictures setting.
        /// </summary>
        private void changeUseAllPictures(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "changeUseAllPictures");
            this.collage.UseAllPictures = useAllPicturesCheck.IsChecked == true;
            this.collage.ResetMosaic();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Raises the duplicate spacing by one, with no upper bound here, and resets the generated
        /// mosaic.
        /// </summary>
        private void increaseDuplicateSpacing(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "increaseDuplicateSpacing");
            this.collage.DuplicateSpacing = (this.collage.DuplicateSpacing + 1);
            this.collage.ResetMosaic();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Lowers the duplicate spacing by one but never below 0. At 0 it stays 0, yet an undo step
        /// and a reset still happen.
        /// </summary>
        private void decreaseDuplicateSpacing(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "decreaseDuplicateSpacing");
            int spacing = (this.collage.DuplicateSpacing - 1);
            if ((spacing < 0)) {
                spacing = 0;
            }
            this.collage.DuplicateSpacing = spacing;
            this.collage.ResetMosaic();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Landscape applies orientation 0 and portrait applies orientation 1. If neither radio is
        /// checked nothing is applied, but the undo step and the redraw still happen.
        /// </summary>
        private void changeOrientation(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "changeOrientation");
            if ((this.landscapeRadio.IsChecked == true)) {
                this.collage.ApplyOrientation(0);
            }
            else {
                if ((this.portraitRadio.IsChecked == true)) {
                    this.collage.ApplyOrientation(1);
                }
            }
            this.InvalidateBackground();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Applies the size picked in the combo, except that the entry flagged IsCustomPrompt opens
        /// the custom-size dialog instead. Index -1, as after the combo is refilled, is ignored.
        /// </summary>
        private void changeCollageSize(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            if ((this.collageSizeCombo.SelectedIndex < 0)) {
                return;
            }
            PrintSize selectedSize = ((PrintSize)(this.collageSizes[this.collageSizeCombo.SelectedIndex]));
            if (selectedSize.IsCustomPrompt) {
                this.ShowCustomSizeDialog();
            }
            else {
                this.ChangeCollageSizeTo(selectedSize);
            }
        }
        
        /// <summary>
        /// Toolbar entry to the same custom-size dialog.
        /// </summary>
        private void setCustomSize(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.ShowCustomSizeDialog();
        }
        
        /// <summary>
        /// Opens the custom-size dialog with the current width, height and resolution. If the
        /// dialog is not confirmed, the controls are synced again, so the size combo moves back
        /// from the custom entry to the current size.
        /// </summary>
        private void ShowCustomSizeDialog() {
            CustomSizeWindow customSizeWindow = new CustomSizeWindow(this.collage.MosaicWidth, this.collage.MosaicHeight, this.collage.Resolution);
            customSizeWindow.Owner = this;
            System.Nullable<bool> dialogResult = customSizeWindow.ShowDialog();
            if ((dialogResult != true)) {
                this.SyncControlsFromCollage();
                this.RefreshPlaceholder();
            }
        }
        
        /// <summary>
        /// Applies a print size to the collage after an immediate undo snapshot, then redraws the
        /// background, main and zoom views, since all three are fitted to the mosaic's shape.
        /// </summary>
        public void ChangeCollageSizeTo(PrintSize size) {
            this.MarkDocumentDirty(true, false, "changeCollageSizeTo");
            this.collage.ApplySizeSettings(size);
            this.InvalidateBackground();
            this.mosaicView.InvalidateVisual();
            this.InvalidateZoomView();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// The cell-size combo sits on the grid panel, which UpdatePanelsForCollageType shows only
        /// for grid layouts. The collage is therefore cast to MosaicGrid and given the selected
        /// aspect preset index.
        /// </summary>
        private void changeCellSize(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            if ((this.cellSizeCombo.SelectedIndex < 0)) {
                return;
            }
            this.MarkDocumentDirty(true, false, "changeCellSize");
            ((MosaicGrid)(this.collage)).SetAspectPreset(this.cellSizeCombo.SelectedIndex);
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Five GrowGrid calls share one throttled undo snapshot, so this button steps five times
        /// as far as increaseHexagonPositions.
        /// </summary>
        private void fastIncreaseHexagonPositions(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "fastIncreaseHexagonPositions");
            ((MosaicGenerator)(this.collage)).GrowGrid();
            ((MosaicGenerator)(this.collage)).GrowGrid();
            ((MosaicGenerator)(this.collage)).GrowGrid();
            ((MosaicGenerator)(this.collage)).GrowGrid();
            ((MosaicGenerator)(this.collage)).GrowGrid();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// One GrowGrid step with a throttled snapshot; the hexagon label is refreshed by the sync.
        /// </summary>
        private void increaseHexagonPositions(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "increaseHexagonPositions");
            ((MosaicGenerator)(this.collage)).GrowGrid();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Five ShrinkGrid calls under one throttled snapshot, the counterpart of the fast
        /// increase.
        /// </summary>
        private void fastDecreaseHexagonPositions(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "fastDecreaseHexagonPositions");
            ((MosaicGenerator)(this.collage)).ShrinkGrid();
            ((MosaicGenerator)(this.collage)).ShrinkGrid();
            ((MosaicGenerator)(this.collage)).ShrinkGrid();
            ((MosaicGenerator)(this.collage)).ShrinkGrid();
            ((MosaicGenerator)(this.collage)).ShrinkGrid();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// One ShrinkGrid step with a throttled snapshot.
        /// </summary>
        private void decreaseHexagonPositions(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "decreaseHexagonPositions");
            ((MosaicGenerator)(this.collage)).ShrinkGrid();
            this.InvalidateZoomView();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// The spacing is set through MosaicEffectBase, so the current collage has to derive from
        /// it. Like the other sliders, it takes a throttled snapshot.
        /// </summary>
        private void changeCellSpacing(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, true, "changeCellSpacing");
            ((MosaicEffectBase)(this.collage)).CellSpacing = this.cellSpacingSlider.Value;
            this.mosaicView.InvalidateVisual();
        }
        
        /// <summary>
        /// Background combo: 0 is a solid colour, 1 an image and 2 transparent. GetBackgroundIndex
        /// gives the inverse during sync, which also enables the colour button only for a solid
        /// colour.
        /// </summary>
        private void changeBackgroundIs(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            if ((this.backgroundTypeCombo.SelectedIndex < 0)) {
                return;
            }
            this.MarkDocumentDirty(true, false, "changeBackgroundIs");
            if ((this.backgroundTypeCombo.SelectedIndex == 0)) {
                this.collage.BackgroundMode = BackgroundKind.SolidColor;
            }
            else {
                if ((this.backgroundTypeCombo.SelectedIndex == 1)) {
                    this.collage.BackgroundMode = BackgroundKind.Image;
                }
                else {
                    if ((this.backgroundTypeCombo.SelectedIndex == 2)) {
                        this.collage.BackgroundMode = BackgroundKind.Transparent;
                    }
                }
            }
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// The undo step and the dirty flag are recorded before the colour dialog opens, so they
        /// remain even if it is cancelled. A confirmed colour updates the collage, the main view
        /// and the swatch.
        /// </summary>
        private void changeBackgroundColor(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "changeBackgroundColor");
            ColorPickerControl.ColorPickerDialog dialog = new ColorPickerControl.ColorPickerDialog();
            dialog.StartingColor = this.collage.BackgroundColor;
            dialog.Owner = this;
            System.Nullable<bool> dialogResult = dialog.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value) {
                this.collage.BackgroundColor = dialog.SelectedColor;
                this.mosaicView.InvalidateVisual();
                this.backgroundColorSwatch.Fill = new System.Windows.Media.SolidColorBrush(this.collage.BackgroundColor);
            }
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Deletes whatever the collage has selected, then refreshes the picture list together with
        /// the view and the controls.
        /// </summary>
        private void removeSelectedPictureOrText(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            this.MarkDocumentDirty(true, false, "removeSelectedPictureOrText");
            this.collage.DeleteSelectedItem();
            this.RefreshImageBrowser();
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Counts every picture name, including any that has no loaded bitmap and so is not shown
        /// in the list.
        /// </summary>
        public void UpdateTileCountLabel() {
            this.tileCountLabel.Content = (this.collage.ImageNames.Count + " Tile Pictures");
        }
        
        /// <summary>
        /// Applies a crop. If options holds the main-photo key, the main picture is cropped and the
        /// background, zoom and main views are redrawn. Otherwise the ratio and region go to the
        /// selected tile, and with no tile selected (index below 0) nothing changes. Only the
        /// branch that runs records an undo step.
        /// </summary>
        public void CropSelectedTo(double ratio, ImageCropRegion cropRegion, System.Collections.Generic.Dictionary<string, object> options) {
            if (((options != null) 
                        && options.ContainsKey("TC_CROP_MAIN_PHOTO_KEY"))) {
                this.MarkDocumentDirty(true, false, "cropSelectedTo");
                this.collage.SetMainImageCrop(cropRegion);
                this.InvalidateBackground();
                this.InvalidateZoomView();
                this.mosaicView.InvalidateVisual();
                this.SyncControlsFromCollage();
                this.RefreshPlaceholder();
                return;
            }
            if ((this.collage.SelectedCellIndex >= 0)) {
                this.MarkDocumentDirty(true, false, "cropSelectedTo");
                this.collage.SetSelectedTileCrop(ratio, cropRegion);
                this.mosaicView.InvalidateVisual();
                this.SyncControlsFromCollage();
                this.RefreshPlaceholder();
            }
        }
        
        /// <summary>
        /// Row changes apply only to grid layouts, while the controls are synced in every case. The
        /// new count is one more than RowCount and is passed to SetRowCount without any bound here.
        /// </summary>
        private void increaseRowCount(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            if (this.collage.LayoutType.Equals("grid")) {
                this.MarkDocumentDirty(true, true, "increaseRowCount");
                int rowCount = (((MosaicGrid)(this.collage)).RowCount + 1);
                ((MosaicGrid)(this.collage)).SetRowCount(rowCount);
                this.InvalidateZoomView();
                this.mosaicView.InvalidateVisual();
            }
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Same as increaseRowCount with one row fewer, again passed without a lower bound here.
        /// </summary>
        private void decreaseRowCount(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            if (this.collage.LayoutType.Equals("grid")) {
                this.MarkDocumentDirty(true, true, "decreaseRowCount");
                int rowCount = (((MosaicGrid)(this.collage)).RowCount - 1);
                ((MosaicGrid)(this.collage)).SetRowCount(rowCount);
                this.InvalidateZoomView();
                this.mosaicView.InvalidateVisual();
            }
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Edits the font of the selected caption. The dialog starts from its family, weight and
        /// style at a fixed preview size of 14, and only those three values are copied back. The
        /// undo step is recorded only when the dialog is confirmed, just before the change.
        /// </summary>
        private void selectFontButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (this.isSyncingControls) {
                return;
            }
            CaptionSettings selectedItem = this.collage.GetSelectedItem();
            if ((selectedItem != null)) {
                FontDialogWindow fontDialog = new FontDialogWindow();
                fontDialog.Owner = this;
                fontDialog.FontFamily = new System.Windows.Media.FontFamily(selectedItem.FontFamilyName);
                fontDialog.FontSize = 14D;
                fontDialog.FontWeight = selectedItem.FontWeight;
                fontDialog.FontStyle = selectedItem.FontStyle;
                fontDialog.ShowDialog();
                if ((fontDialog.DialogResult == true)) {
                    this.MarkDocumentDirty(true, false, "selectFontButton_Click");
                    selectedItem.FontFamilyName = fontDialog.FontFamily.Source;
                    selectedItem.FontWeight = fontDialog.FontWeight;
                    selectedItem.FontStyle = fontDialog.FontStyle;
                }
                this.mosaicView.InvalidateVisual();
                this.SyncControlsFromCollage();
                this.RefreshPlaceholder();
            }
        }
        
        // Returns the largest rectangle with the mosaic's aspect ratio that fits centred in the given bounds.
        public System.Windows.Rect ComputeFitRect(System.Windows.Rect bounds) {
            // Compares height-to-width ratios. A mosaic flatter than the bounds fills the width
            // and is centred vertically; otherwise it fills the height and is centred
            // horizontally. For an 800 × 800 view and a 4000 × 3000 mosaic, 0.75 is less than 1,
            // so the result is (0, 100, 800, 600).
            double mosaicWidth = this.collage.MosaicWidth;
            double mosaicHeight = this.collage.MosaicHeight;
            System.Windows.Point origin;
            System.Windows.Size size;
            if (((mosaicHeight / mosaicWidth) < (bounds.Height / bounds.Width))) {
                size = new System.Windows.Size(bounds.Width, ((bounds.Width / mosaicWidth) * mosaicHeight));
                origin = new System.Windows.Point(0D, ((bounds.Height - size.Height) / 2D));
            }
            else {
                size = new System.Windows.Size(((bounds.Height / mosaicHeight) * mosaicWidth), bounds.Height);
                origin = new System.Windows.Point(((bounds.Width - size.Width) / 2D), 0D);
            }
            return new System.Windows.Rect(origin.X, origin.Y, size.Width, size.Height);
        }
        
        // Returns the offset at which the zoomed mosaic is drawn so that the zoom centre stays in the middle.
        private System.Windows.Point ComputeZoomOffset(System.Windows.Rect bounds) {
            // The result is the point of the zoomed canvas shown at the view's top-left: the zoom
            // centre in zoomed units, minus half the fitted size and the fit origin. For an 800 ×
            // 600 view, a 4000 × 3000 mosaic, zoom 2 and centre (0.5, 0.5), the fit is 800 × 600
            // at (0, 0), the zoomed canvas is 1600 × 1200, and the offset is (400, 300). At zoom 1
            // in an 800 × 800 view it is (0, −100), which centres the letterboxed canvas.
            System.Windows.Rect fitRect = this.ComputeFitRect(bounds);
            double zoomedWidth = (fitRect.Width * this.zoomFactor);
            double zoomedHeight = (fitRect.Height * this.zoomFactor);
            double halfWidth = (fitRect.Width / 2D);
            double halfHeight = (fitRect.Height / 2D);
            System.Windows.Point zoomedCenter = new System.Windows.Point((zoomedWidth * this.zoomCenter.X), (zoomedHeight * this.zoomCenter.Y));
            return new System.Windows.Point(((-(halfWidth - zoomedCenter.X)) - fitRect.X), ((-(halfHeight - zoomedCenter.Y)) - fitRect.Y));
        }
        
        /// <summary>
        /// Draws the main view: a light grey background clipped to the view, holding the mosaic at
        /// its fitted size times zoomFactor, shifted by minus the zoom offset and clipped to its
        /// own bounds. It also stores the visible part of the zoomed canvas in zoomFocusRect, as
        /// fractions of its size, and asks the overview to redraw. In the zoom-2 example of
        /// ComputeZoomOffset, the visible rectangle (400, 300, 800, 600) gives (0.25, 0.25, 0.5,
        /// 0.5).
        /// </summary>
        public void DrawMosaicView(System.Windows.Media.VisualCollection visuals, double width, double height) {
            visuals.Clear();
            // Draw the bigger canvas background.
            System.Windows.Media.DrawingVisual canvasWantedOnScreenDrawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext dc = canvasWantedOnScreenDrawingVisual.RenderOpen())
            {
                dc.DrawRectangle(System.Windows.Media.Brushes.LightGray, null, new Rect(0, 0, width, height));
            }
            // Vital Note: Clip : Sets the clipping region. Everything inside of the clipping region is shown.
            // Everything outside of the clipping region is not shown.
            canvasWantedOnScreenDrawingVisual.Clip = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, width, height));
            // Start: Set up zoom and offset items using zoom
            Point defaultOffsetPoint = ComputeZoomOffset(new System.Windows.Rect(0, 0, width, height));
            Rect wantedOnScreenRect = new System.Windows.Rect(defaultOffsetPoint.X, defaultOffsetPoint.Y, width, height);
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, width, height));
            double widthAfterTranslate = transformedOnScreenCanvasRect.Width * zoomFactor;
            double heightAfterTranslate = transformedOnScreenCanvasRect.Height * zoomFactor;
            Rect canvasAfterTranslateRect = new System.Windows.Rect(0, 0, widthAfterTranslate, heightAfterTranslate);
            Rect wantedIntersectedRect = new System.Windows.Rect(wantedOnScreenRect.X, wantedOnScreenRect.Y, wantedOnScreenRect.Width, wantedOnScreenRect.Height);
            // Intersecting keeps the fractions within 0 to 1 when the view shows empty space
            // beside the canvas. At zoom 1, the 800 × 800 view at offset (0, −100) meets the 800 ×
            // 600 canvas in (0, 0, 800, 600), which gives (0, 0, 1, 1).
            wantedIntersectedRect.Intersect(canvasAfterTranslateRect);
            this.zoomFocusRect = new System.Windows.Rect(wantedIntersectedRect.X / widthAfterTranslate, wantedIntersectedRect.Y / heightAfterTranslate, wantedIntersectedRect.Width / widthAfterTranslate, wantedIntersectedRect.Height / heightAfterTranslate);
            InvalidateZoomView();
            // Add canvasDrawingVisual to original translated ContainerVisual.
            System.Windows.Media.ContainerVisual originalContainerVisual = new System.Windows.Media.ContainerVisual();
            originalContainerVisual.Offset = new System.Windows.Vector(-defaultOffsetPoint.X, -defaultOffsetPoint.Y);
            System.Windows.Media.ContainerVisual translatedContainerVisual = new System.Windows.Media.ContainerVisual();
            translatedContainerVisual.Clip = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, widthAfterTranslate, heightAfterTranslate));
            // The zoomed size is passed both as the drawing size and as the strip height, so the
            // whole mosaic is drawn at screen size with no worker; the container's clip keeps it
            // within the canvas.
            this.collage.DrawMosaic(translatedContainerVisual, widthAfterTranslate, heightAfterTranslate, 0, heightAfterTranslate, false, null, 0, 100);
            originalContainerVisual.Children.Add(translatedContainerVisual);
            // Now add original translated ContainerVisual to canvasDrawingVisual
            canvasWantedOnScreenDrawingVisual.Children.Add(originalContainerVisual);
            // Finally add canvasDrawingVisual to the drawing context.
            visuals.Add(canvasWantedOnScreenDrawingVisual);
        }
        
        /// <summary>
        /// Draws only the main picture, fitted and centred on white, with no zoom applied.
        /// </summary>
        public void DrawBackgroundView(System.Windows.Media.VisualCollection visuals, double width, double height) {
            visuals.Clear();
            // Draw the bigger canvas background.
            System.Windows.Media.DrawingVisual canvasWantedOnScreenDrawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext dc = canvasWantedOnScreenDrawingVisual.RenderOpen()) {
                dc.DrawRectangle(System.Windows.Media.Brushes.White, null, new Rect(0, 0, width, height));
            }
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, width, height));
            // Add canvasDrawingVisual to original translated ContainerVisual.
            System.Windows.Media.ContainerVisual originalContainerVisual = new System.Windows.Media.ContainerVisual();
            originalContainerVisual.Offset = new System.Windows.Vector(transformedOnScreenCanvasRect.X, transformedOnScreenCanvasRect.Y);
            System.Windows.Media.ContainerVisual translatedContainerVisual = new System.Windows.Media.ContainerVisual();
            translatedContainerVisual.Clip = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, transformedOnScreenCanvasRect.Width, transformedOnScreenCanvasRect.Height));
            this.collage.DrawMainImageLayer(translatedContainerVisual, transformedOnScreenCanvasRect.Width, transformedOnScreenCanvasRect.Height, 1, false);
            originalContainerVisual.Children.Add(translatedContainerVisual);
            // Now add original translated ContainerVisual to canvasDrawingVisual
            canvasWantedOnScreenDrawingVisual.Children.Add(originalContainerVisual);
            // Finally add canvasDrawingVisual to the drawing context.
            visuals.Add(canvasWantedOnScreenDrawingVisual);
        }
        
        /// <summary>
        /// Draws the zoom overview: the main picture fitted to the overview, with a translucent
        /// black layer over everything outside the zoomFocusRect part and a yellow outline around
        /// it. The fitted rectangle is recorded in zoomViewRect for the mouse handlers.
        /// zoomFocusRect is whatever value the last DrawMosaicView left.
        /// </summary>
        public void DrawZoomView(System.Windows.Media.VisualCollection visuals, double width, double height) {
            visuals.Clear();
            System.Windows.Media.DrawingVisual canvasWantedOnScreenDrawingVisual = new System.Windows.Media.DrawingVisual();
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, width, height));
            this.zoomViewRect = transformedOnScreenCanvasRect;
            Rect transformedOnScreenCanvasRect_untranslated = new System.Windows.Rect(0, 0, transformedOnScreenCanvasRect.Width, transformedOnScreenCanvasRect.Height);
            System.Windows.Media.ContainerVisual originalContainerVisual = new System.Windows.Media.ContainerVisual();
            originalContainerVisual.Offset = new System.Windows.Vector(transformedOnScreenCanvasRect.X, transformedOnScreenCanvasRect.Y);
            System.Windows.Media.ContainerVisual translatedContainerVisual = new System.Windows.Media.ContainerVisual();
            translatedContainerVisual.Clip = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, transformedOnScreenCanvasRect.Width, transformedOnScreenCanvasRect.Height));
            this.collage.DrawMainImageLayer(translatedContainerVisual, transformedOnScreenCanvasRect.Width, transformedOnScreenCanvasRect.Height, 1, false);
            // Darken everything outside the zoomed area and outline the zoomed area.
            System.Windows.Media.DrawingVisual translated_drawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext dc = translated_drawingVisual.RenderOpen()) {
                Rect translated_focusedRect = new System.Windows.Rect((transformedOnScreenCanvasRect_untranslated.Width * this.zoomFocusRect.X), (transformedOnScreenCanvasRect_untranslated.Height * this.zoomFocusRect.Y), (transformedOnScreenCanvasRect_untranslated.Width * this.zoomFocusRect.Width), (transformedOnScreenCanvasRect_untranslated.Height * this.zoomFocusRect.Height));
                System.Windows.Media.Geometry geometry_canvasRect = new System.Windows.Media.RectangleGeometry(transformedOnScreenCanvasRect_untranslated);
                System.Windows.Media.Geometry geometry_focusedRect = new System.Windows.Media.RectangleGeometry(translated_focusedRect);
                // Exclude subtracts the focus rectangle from the canvas, so only the area around
                // it is darkened, at alpha 180 out of 255.
                System.Windows.Media.Geometry geometryGroup_focusedRect = new System.Windows.Media.CombinedGeometry(System.Windows.Media.GeometryCombineMode.Exclude, geometry_canvasRect, geometry_focusedRect);
                dc.DrawGeometry(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 0, 0, 0)), null, geometryGroup_focusedRect);
                dc.DrawRectangle(null, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Yellow, 3), translated_focusedRect);
            }
            originalContainerVisual.Children.Add(translatedContainerVisual);
            originalContainerVisual.Children.Add(translated_drawingVisual);
            canvasWantedOnScreenDrawingVisual.Children.Add(originalContainerVisual);
            // Finally add canvasDrawingVisual to the drawing context.
            visuals.Add(canvasWantedOnScreenDrawingVisual);
        }
        
        /// <summary>
        /// Places the dragged pictures, given as positions in the picture list, at the drop point,
        /// but only once the mosaic has been generated; before that it just asks for generation.
        /// Adding the zoom offset turns the drop point into zoomed-canvas coordinates, and the
        /// zoomed canvas size is passed along. The size is taken from mosaicView's actual size.
        /// </summary>
        private void PlaceDraggedImages(System.Collections.Generic.List<int> imagesViewCollectionSelectedIndexes, System.Windows.Point dropPosition, double width, double height) {
            if ((this.collage.NeedsGeneration == false)) {
                this.MarkDocumentDirty(true, false, "imageDraggedFromImagesCollectionViewIndexes");
                // Find the offset point using current zoom.
                Point defaultOffsetPoint = ComputeZoomOffset(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
                Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
                double widthAfterTranslateZooming = transformedOnScreenCanvasRect.Width * zoomFactor;
                double heightAfterTranslateZooming = transformedOnScreenCanvasRect.Height * zoomFactor;
                Point dropPosition_effective = new System.Windows.Point((dropPosition.X + defaultOffsetPoint.X), (dropPosition.Y + defaultOffsetPoint.Y));
                this.collage.AddCellAt(dropPosition_effective, widthAfterTranslateZooming, heightAfterTranslateZooming, imagesViewCollectionSelectedIndexes);
                this.mosaicView.InvalidateVisual();
                this.SyncControlsFromCollage();
                this.RefreshPlaceholder();
            }
            else {
                System.Windows.MessageBox.Show(this, "Please generate the mosaic.", "Generate Mosaic", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }
        
        /// <summary>
        /// Every press takes an immediate undo snapshot and marks the document changed, even when
        /// the collage ignores the click. The view point plus the zoom offset gives the point on
        /// the zoomed canvas, which the collage receives together with the zoomed canvas size.
        /// IsExportPending stays set until the button is released or the pointer leaves the view.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.MarkDocumentDirty(true, false, "onScreenDrawingView_MouseLeftButtonDown");
            this.collage.IsExportPending = true;
            System.Windows.Point relativeToOnScreenCanvasPoint = e.GetPosition(mosaicView);
            Point defaultOffsetPoint = ComputeZoomOffset(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            double widthAfterTranslateZooming = transformedOnScreenCanvasRect.Width * zoomFactor;
            double heightAfterTranslateZooming = transformedOnScreenCanvasRect.Height * zoomFactor;
            Point mousePosition_effective = new System.Windows.Point((relativeToOnScreenCanvasPoint.X + defaultOffsetPoint.X), (relativeToOnScreenCanvasPoint.Y + defaultOffsetPoint.Y));
            this.collage.HandleMouseDown(mosaicView, mousePosition_effective, widthAfterTranslateZooming, heightAfterTranslateZooming, e);
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// With the button held, a move marks the document changed without an undo step, because
        /// the press already took one, and goes to HandleMouseMove. Without the button it goes to
        /// TryHandleHover, and the window neither marks nor redraws.
        /// </summary>
        private void onScreenDrawingView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            System.Windows.Point relativeToOnScreenCanvasPoint = e.GetPosition(mosaicView);
            Point defaultOffsetPoint = ComputeZoomOffset(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            double widthAfterTranslateZooming = transformedOnScreenCanvasRect.Width * zoomFactor;
            double heightAfterTranslateZooming = transformedOnScreenCanvasRect.Height * zoomFactor;
            Point mousePosition_effective = new System.Windows.Point((relativeToOnScreenCanvasPoint.X + defaultOffsetPoint.X), (relativeToOnScreenCanvasPoint.Y + defaultOffsetPoint.Y));
            if ((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)) {
                this.MarkDocumentDirty(false, true, "onScreenDrawingView_MouseMove");
                this.collage.HandleMouseMove(mosaicView, mousePosition_effective, widthAfterTranslateZooming, heightAfterTranslateZooming);
                this.mosaicView.InvalidateVisual();
            }
            else {
                this.collage.TryHandleHover(mosaicView, mousePosition_effective, widthAfterTranslateZooming, heightAfterTranslateZooming);
            }
        }
        
        /// <summary>
        /// The release goes to the collage with the same coordinate conversion as the press, then
        /// the view is redrawn and the controls synced.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.collage.IsExportPending = false;
            System.Windows.Point relativeToOnScreenCanvasPoint = e.GetPosition(mosaicView);
            Point defaultOffsetPoint = ComputeZoomOffset(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            double widthAfterTranslateZooming = transformedOnScreenCanvasRect.Width * zoomFactor;
            double heightAfterTranslateZooming = transformedOnScreenCanvasRect.Height * zoomFactor;
            Point mousePosition_effective = new System.Windows.Point((relativeToOnScreenCanvasPoint.X + defaultOffsetPoint.X), (relativeToOnScreenCanvasPoint.Y + defaultOffsetPoint.Y));
            this.collage.HandleMouseUp(mosaicView, mousePosition_effective, widthAfterTranslateZooming, heightAfterTranslateZooming, e);
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Leaving the view ends any gesture. The collage receives a release at (−1000000,
        /// −1000000), far outside any canvas, together with a null event argument, so its
        /// HandleMouseUp has to accept null.
        /// </summary>
        private void onScreenDrawingView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            this.collage.IsExportPending = false;
            Rect transformedOnScreenCanvasRect = ComputeFitRect(new System.Windows.Rect(0, 0, mosaicView.ActualWidth, mosaicView.ActualHeight));
            double widthAfterTranslateZooming = transformedOnScreenCanvasRect.Width * zoomFactor;
            double heightAfterTranslateZooming = transformedOnScreenCanvasRect.Height * zoomFactor;
            this.collage.HandleMouseUp(mosaicView, new System.Windows.Point(-1000000, -1000000), widthAfterTranslateZooming, heightAfterTranslateZooming, null);
            this.mosaicView.InvalidateVisual();
            this.SyncControlsFromCollage();
            this.RefreshPlaceholder();
        }
        
        /// <summary>
        /// Inverse of the mapping in changeCollageType: 0 grid, 1 rotated hexagon, 2 hexagon, 3
        /// circle, 4 diamond. Any other case reports 0.
        /// </summary>
        public int GetCollageTypeIndex() {
            if (this.collage.LayoutType.Equals("grid")) {
                return 0;
            }
            if (this.collage.LayoutType.Equals("hexagon")) {
                if ((((MosaicGenerator)(this.collage)).Shape == TileShape.RotatedHexagon)) {
                    return 1;
                }
                if ((((MosaicGenerator)(this.collage)).Shape == TileShape.Hexagon)) {
                    return 2;
                }
                if ((((MosaicGenerator)(this.collage)).Shape == TileShape.Circle)) {
                    return 3;
                }
                if ((((MosaicGenerator)(this.collage)).Shape == TileShape.Diamond)) {
                    return 4;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// Finds the size entry that matches the mosaic in either orientation at the same
        /// resolution, so 3000 × 2000 at 300 dpi matches an entry of 2000 × 3000 at 300 dpi.
        /// Returns -1 when no entry matches, which leaves the combo with no selection.
        /// </summary>
        public int GetCollageSizeIndex() {
            for (int i = 0; (i < this.collageSizes.Count); i++) {
                PrintSize size = ((PrintSize)(this.collageSizes[i]));
                if ((((size.HeightPixels == this.collage.MosaicHeight) && (size.WidthPixels == this.collage.MosaicWidth)) || ((size.HeightPixels == this.collage.MosaicWidth) && (size.WidthPixels == this.collage.MosaicHeight))) && (size.Resolution == this.collage.Resolution)) {
                    return i;
                }
            }
            return (-1);
        }
        
        public void RefreshPlaceholder() {
        }
        
        /// <summary>
        /// Copies the collage state into the controls. Each control is assigned only when its value
        /// differs, which avoids needless change events, and the flag stops the events that do fire
        /// from acting. Grid-only and hexagon-only labels are updated only for their own layout.
        /// While NeedsGeneration is set, mosaicBorder is shown and previewBorder hidden, and
        /// otherwise the reverse.
        /// </summary>
        public void SyncControlsFromCollage() {
            this.isSyncingControls = true;
            if ((this.collageTypeCombo.SelectedIndex != this.GetCollageTypeIndex())) {
                this.collageTypeCombo.SelectedIndex = this.GetCollageTypeIndex();
            }
            if ((this.collageSizeCombo.SelectedIndex != this.GetCollageSizeIndex())) {
                this.collageSizeCombo.SelectedIndex = this.GetCollageSizeIndex();
            }
            // Wider than tall checks landscape and taller checks portrait; a square mosaic leaves
            // both radios unchecked.
            if ((this.collage.MosaicWidth > this.collage.MosaicHeight)) {
                if ((this.landscapeRadio.IsChecked != true)) {
                    this.landscapeRadio.IsChecked = true;
                }
                if ((this.portraitRadio.IsChecked != false)) {
                    this.portraitRadio.IsChecked = false;
                }
            }
            else {
                if ((this.collage.MosaicWidth < this.collage.MosaicHeight)) {
                    if ((this.landscapeRadio.IsChecked != false)) {
                        this.landscapeRadio.IsChecked = false;
                    }
                    if ((this.portraitRadio.IsChecked != true)) {
                        this.portraitRadio.IsChecked = true;
                    }
                }
                else {
                    if ((this.landscapeRadio.IsChecked != false)) {
                        this.landscapeRadio.IsChecked = false;
                    }
                    if ((this.portraitRadio.IsChecked != false)) {
                        this.portraitRadio.IsChecked = false;
                    }
                }
            }
            if (this.collage.LayoutType.Equals("grid")) {
                this.rowCountLabel.Content = ((MosaicGrid)(this.collage)).RowCount.ToString();
                this.columnCountLabel.Content = ((MosaicGrid)(this.collage)).ColumnCount.ToString();
                if ((this.cellSizeCombo.SelectedIndex != ((MosaicGrid)(this.collage)).GetAspectPresetIndex())) {
                    this.cellSizeCombo.SelectedIndex = ((MosaicGrid)(this.collage)).GetAspectPresetIndex();
                }
            }
            if (this.collage.LayoutType.Equals("hexagon")) {
                this.hexagonModeLabel.Content = ((MosaicGenerator)(this.collage)).GetCellCount();
            }
            if ((this.cellColorizationSlider.Value != this.collage.CellColorization)) {
                this.cellColorizationSlider.Value = this.collage.CellColorization;
            }
            if ((this.allowCellMirroringCheck.IsChecked != this.collage.AllowCellMirroring)) {
                this.allowCellMirroringCheck.IsChecked = this.collage.AllowCellMirroring;
            }
            if ((this.useAllPicturesCheck.IsChecked != this.collage.UseAllPictures)) {
                this.useAllPicturesCheck.IsChecked = this.collage.UseAllPictures;
            }
            this.duplicateSpacingLabel.Content = this.collage.DuplicateSpacing.ToString();
            if ((this.mainPhotoOverlaySlider.Value != this.collage.MainImageOverlay)) {
                this.mainPhotoOverlaySlider.Value = this.collage.MainImageOverlay;
            }
            if ((this.cellSpacingSlider.Value != ((MosaicEffectBase)(this.collage)).CellSpacing)) {
                this.cellSpacingSlider.Value = ((MosaicEffectBase)(this.collage)).CellSpacing;
            }
            if ((this.backgroundTypeCombo.SelectedIndex != this.collage.GetBackgroundIndex())) {
                this.backgroundTypeCombo.SelectedIndex = this.collage.GetBackgroundIndex();
            }
            this.backgroundColorButton.IsEnabled = (this.collage.BackgroundMode == BackgroundKind.SolidColor);
            this.backgroundColorSwatch.Fill = new System.Windows.Media.SolidColorBrush(this.collage.BackgroundColor);
            if ((this.collage.NeedsGeneration == true)) {
                this.mosaicBorder.Visibility = System.Windows.Visibility.Visible;
                this.previewBorder.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                this.mosaicBorder.Visibility = System.Windows.Visibility.Collapsed;
                this.previewBorder.Visibility = System.Windows.Visibility.Visible;
            }
            this.UpdateTileCountLabel();
            this.cropSelectedImageButton.IsEnabled = this.collage.IsSelectableLayout();
            this.isSyncingControls = false;
        }
        
        /// <summary>
        /// Asks Yes, No or Cancel about saving the current document, naming it the same way the
        /// title does.
        /// </summary>
        private System.Windows.MessageBoxResult AskSaveChanges() {
            System.String message = ("Save changes to " 
                        + (this.GetDocumentDisplayName() + "?"));
            System.String caption = "TurboMosaic";
            System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.YesNoCancel;
            System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Exclamation;
            return System.Windows.MessageBox.Show(this, message, caption, messageBoxButton, messageBoxImage);
        }
        
        /// <summary>
        /// A new document opens in a second instance of the executable, and this window keeps its
        /// own document.
        /// </summary>
        private void NewCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            GeometryHelpers.CollectGarbage();
            String exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            System.Diagnostics.Process.Start(exePath);
        }
        
        /// <summary>
        /// Opening a design also starts a second instance, with the chosen path in quotes as its
        /// only argument so that a path with spaces stays a single argument. This window's document
        /// is left as it is.
        /// </summary>
        private void OpenCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            GeometryHelpers.CollectGarbage();
            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Mosaic Design (.turbomosaic)|*.turbomosaic";
            dlg.InitialDirectory = GeometryHelpers.GetDocumentsFolder();
            dlg.Title = "Open Mosaic";
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.Multiselect = false;
            dlg.ValidateNames = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            if (((result == true) 
                        && dlg.FileNames.Length > 0)) {
                String exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                GeometryHelpers.Log("exepath:" + exePath);
                String arguments = string.Format("\"{0}\"", dlg.FileName);
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = exePath;
                startInfo.Arguments = arguments;
                System.Diagnostics.Process.Start(startInfo);
            }
        }
        
        // Save action. If this is a new file, call SaveAs
        private void SaveCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            GeometryHelpers.CollectGarbage();
            if ((this.documentPath == null)) {
                this.SaveAsCmdExecuted(sender, e);
            }
            else {
                this.SaveDocument(this.documentPath);
            }
            GeometryHelpers.CollectGarbage();
        }
        
        // Returns the save type that matches the extension of the given file name.
        private System.String GetSaveType(string fileName) {
            // A null name maps to JPEG, and so does any extension not listed, such as ".bmp". The
            // lowercased extension is compared, so ".JPG" also counts as JPEG. CreateEncoder,
            // SaveDocument and ExportMosaic match the returned labels exactly.
            if ((fileName == null)) {
                return "JPEG (.jpg)";
            }
            System.String extension = System.IO.Path.GetExtension(fileName).ToLower();
            System.String saveType = null;
            if ((".jpg".Equals(extension) 
                        || ".jpeg".Equals(extension))) {
                saveType = "JPEG (.jpg)";
            }
            else {
                if (".png".Equals(extension)) {
                    saveType = "PNG (.png)";
                }
                else {
                    if ((".tiff".Equals(extension) 
                                || ".tif".Equals(extension))) {
                        saveType = "TIFF (.tiff)";
                    }
                    else {
                        if (".turbomosaic".Equals(extension)) {
                            saveType = "Mosaic Design (.turbomosaic)";
                        }
                        else {
                            saveType = "JPEG (.jpg)";
                        }
                    }
                }
            }
            return saveType;
        }
        
        /// <summary>
        /// Saves on a worker thread and passes the outcome to the UI thread through the worker's
        /// result. Only a design-type name is written, as SerializeDocument's bytes in a single
        /// WriteAllBytes call. On success documentPath takes the name and the unsaved flag is
        /// cleared; on failure the flag stays set and a message asks for another location. A name
        /// of any other type writes nothing and ends the busy state without a message.
        /// </summary>
        private void SaveDocument(string fileName) {
            this.ShowBusy("Saving. This will take a few minutes...");
            System.ComponentModel.BackgroundWorker progressWorker = new System.ComponentModel.BackgroundWorker();
            progressWorker.WorkerReportsProgress = true;
            progressWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.SaveWorker_ProgressChanged);
            progressWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object sender, System.ComponentModel.DoWorkEventArgs e) {
                        GeometryHelpers.CollectGarbage();
                        System.String saveType = this.GetSaveType(fileName);
                        Dictionary<System.String, System.Object> result = new Dictionary<System.String, System.Object>();
                        result["saveType"] = saveType;
                        bool saveSuccess = false;
                        if (saveType.Equals("Mosaic Design (.turbomosaic)")) {
                            try {
                                byte[] documentBytes = this.SerializeDocument();
                                System.IO.File.WriteAllBytes(fileName, documentBytes);
                                saveSuccess = true;
                            }
                            catch (System.Exception) {
                                saveSuccess = false;
                            }
                        }
                        result["saveSuccess"] = saveSuccess;
                        result["filename"] = fileName;
                        e.Result = result;
                    });
            progressWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
                        GeometryHelpers.CollectGarbage();
                        Dictionary<System.String, System.Object> result = ((Dictionary<System.String, System.Object>)(e.Result));
                        System.String saveType = ((string)(result["saveType"]));
                        bool saveSuccess = ((bool)(result["saveSuccess"]));
                        if (saveType.Equals("Mosaic Design (.turbomosaic)")) {
                            if (saveSuccess) {
                                this.documentPath = fileName;
                                this.collage.HasUnsavedChanges = false;
                            }
                            else {
                                this.collage.HasUnsavedChanges = true;
                            }
                        }
                        if (saveSuccess) {
                            if (saveType.Equals("Mosaic Design (.turbomosaic)")) {
                                this.HideBusy("Saved");
                            }
                        }
                        else {
                            this.HideBusy(null);
                            if (saveType.Equals("Mosaic Design (.turbomosaic)")) {
                                System.Windows.MessageBox.Show("An error occured while saving this photo mosaic, please save to a different file location.", "Save to different location", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                            }
                        }
                        this.UpdateTitle();
                        GeometryHelpers.CollectGarbage();
                    });
            progressWorker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Exports the mosaic as an image file, or as a temporary JPEG that is then opened for
        /// printing. PNG and TIFF are refused above 15000 pixels on either side. A JPEG export
        /// first asks for a quality and stops if that dialog is cancelled. The worker exports in
        /// strips when the pixel count exceeds 104857600 or more than 200 distinct pictures are
        /// used, and renders one full bitmap otherwise.
        /// </summary>
        private void ExportMosaic(string fileName, bool toPrint) {
            System.String saveType = this.GetSaveType(fileName);
            // The condition passes for every type other than PNG and TIFF, and for those two only
            // when both sides are 15000 pixels or less. For example, 16000 × 9000 as PNG is
            // refused.
            if ((((saveType.Equals("PNG (.png)") == false) 
                        && (saveType.Equals("TIFF (.tiff)") == false)) 
                        || ((collage.MosaicWidth <= 15000) 
                        && (collage.MosaicHeight <= 15000)))) {
                double quality = 1;
                if (saveType.Equals("JPEG (.jpg)")) {
                    CompressionQualityWindow compressionQualityWindow = new CompressionQualityWindow();
                    compressionQualityWindow.Owner = this;
                    System.Nullable<bool> exportJpegQualityDialogBoxResult = compressionQualityWindow.ShowDialog();
                    if ((exportJpegQualityDialogBoxResult == true)) {
                        quality = compressionQualityWindow.Compression;
                    }
                    else {
                        return;
                    }
                }
                this.ShowBusy("Saving. This will take a few minutes...");
                System.ComponentModel.BackgroundWorker progressWorker = new System.ComponentModel.BackgroundWorker();
                progressWorker.WorkerReportsProgress = true;
                progressWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.SaveWorker_ProgressChanged);
                progressWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(delegate(object sender, System.ComponentModel.DoWorkEventArgs e) {
                                GeometryHelpers.CollectGarbage();
                                System.String extension = System.IO.Path.GetExtension(fileName).ToLower();
                                System.String exportType = this.GetSaveType(fileName);
                                // A JPEG export is given the .jpg extension, so "a.jpeg" and
                                // "a.bmp" both become "a.jpg", while a name without an extension
                                // stays as it is. The changed name goes into the result, so a
                                // print opens the file that was actually written.
                                if ((exportType.Equals("JPEG (.jpg)") && (extension.Equals(".jpg") == false))) {
                                    if (((extension != null) 
                                                && (extension.Length > 0))) {
                                        fileName = System.IO.Path.ChangeExtension(fileName, ".jpg");
                                    }
                                }
                                Dictionary<System.String, System.Object> result = new Dictionary<System.String, System.Object>();
                                result["saveType"] = exportType;
                                result["toPrint"] = toPrint;
                                bool saveSuccess = false;
                                try {
                                    // Both strip triggers apply only to a JPEG target; PNG and
                                    // TIFF always render the whole bitmap at once.
                                    if ((((this.collage.MosaicWidth * this.collage.MosaicHeight) > 104857600) 
                                                || (this.collage.CountDistinctImageNames() > 200)) 
                                                && exportType.Equals("JPEG (.jpg)")) {
                                        // Large mosaics are rendered and written in horizontal strips to limit memory use.
                                        saveSuccess = this.ExportJpegInStrips(this.collage.MosaicWidth, this.collage.MosaicHeight, this.collage.Resolution, fileName, quality, progressWorker);
                                    }
                                    else {
                                        System.Windows.Media.Imaging.RenderTargetBitmap mosaicBitmap = this.RenderFullBitmap(this.collage.MosaicWidth, this.collage.MosaicHeight, progressWorker);
                                        mosaicBitmap.Freeze();
                                        System.Windows.Media.Imaging.BitmapEncoder encoder = this.CreateEncoder(mosaicBitmap, quality, exportType, true);
                                        // FileMode.Create overwrites an existing file of the same
                                        // name.
                                        using (System.IO.FileStream outputStream = new System.IO.FileStream(fileName, System.IO.FileMode.Create)) {
                                            encoder.Save(outputStream);
                                        }
                                        saveSuccess = true;
                                    }
                                }
                                catch (System.Exception ex) {
                                    this.lastExportError = ex.ToString();
                                    saveSuccess = false;
                                }
                                result["saveSuccess"] = saveSuccess;
                                result["filename"] = fileName;
                                e.Result = result;
                            });
                // Runs on the UI thread. After a successful print export, the written file is
                // opened in its default application. The failure message differs depending on
                // whether it was a print, and both forms append lastExportError when it holds
                // text.
                progressWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(delegate(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
                                GeometryHelpers.CollectGarbage();
                                Dictionary<System.String, System.Object> result = ((Dictionary<System.String, System.Object>)(e.Result));
                                bool saveSuccess = ((bool)(result["saveSuccess"]));
                                bool printRequested = ((bool)(result["toPrint"]));
                                System.String exportedFileName = ((string)(result["filename"]));
                                if (saveSuccess) {
                                    this.HideBusy("Exported Successfully");
                                    if (printRequested) {
                                        System.Diagnostics.Process.Start(exportedFileName);
                                    }
                                }
                                else {
                                    this.HideBusy(null);
                                    if ((printRequested == false)) {
                                        System.Windows.MessageBox.Show(("An error occured while exporting this photo mosaic, please export to a different file location.\n\n" 
                                                        + ((this.lastExportError == null) ? "" : ("Error Detail For Support Team:\n\n" + lastExportError))), "Export to different location", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                    }
                                    else {
                                        System.Windows.MessageBox.Show(("An error occured while exporting this photo mosaic. Please export using File > Export As menu and print the exported file.\n\n" 
                                                        + ((this.lastExportError == null) ? "" : ("Error Detail For Support Team:\n\n" + lastExportError))), "An error occured while exporting this photo mosaic", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                                    }
                                }
                                GeometryHelpers.CollectGarbage();
                            });
                progressWorker.RunWorkerAsync();
            }
            else {
                System.Windows.MessageBox.Show(this, ("You can export a PNG or a TIFF image of a maximum size of " 
                                + ((15000 
                                + (" X " 
                                + (15000 
                                + (" pixels. You\'re trying to export an image of size " 
                                + (collage.MosaicWidth 
                                + (" X " 
                                + (collage.MosaicHeight + " pixels."))))))) + "\n\nPlease export as a JPEG image.")), "Please export as a JPEG image.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }
        
        /// <summary>
        /// Writes a JPEG strip by strip. Each strip is rendered, encoded to an in-memory JPEG at
        /// quality 100, decoded again with LibJpeg.Classic, and its scanlines are fed one at a time
        /// into a single compressor that writes the output file at the chosen quality and dpi. The
        /// compressor is set up from the first strip's decoded components and colour space, so
        /// every strip has to decode the same way. Any exception stores its text and returns false.
        /// </summary>
        private bool ExportJpegInStrips(int width, int height, int dpi, string filename, double quality, System.ComponentModel.BackgroundWorker worker) {
            // The strip height is the smaller of two limits. With more than 200 distinct pictures
            // it is a quarter of the height plus one, which gives at most four strips. With more
            // than 104857600 pixels it is the largest multiple of 16 whose rows stay within that
            // count. For width 20000 the loop passes 5232 and stops at 5248, since 104960000
            // pixels are too many, so 5232 rows are used.
            int maxStripHeightForImages = height;
            if ((collage.CountDistinctImageNames() > 200)) {
                maxStripHeightForImages = ((height / 4) 
                            + 1);
            }
            int maxStripHeightForPixels = height;
            if (((width 
                        * height) 
                        > 104857600)) {
                maxStripHeightForPixels = 0;
                while (((maxStripHeightForPixels 
                                * width) 
                                <= 104857600)) {
                    maxStripHeightForPixels = (maxStripHeightForPixels + 16);
                }
                maxStripHeightForPixels = (maxStripHeightForPixels - 16);
            }
            int maxStripHeight = 0;
            if ((maxStripHeightForImages < maxStripHeightForPixels)) {
                maxStripHeight = maxStripHeightForImages;
            }
            else {
                maxStripHeight = maxStripHeightForPixels;
            }
            // The strip count rounds up: height 12000 with 5232-row strips gives two full strips
            // plus a remainder, so three.
            int clippingRegionsCount = (height / maxStripHeight);
            if (((height 
                        % maxStripHeight) 
                        > 0)) {
                clippingRegionsCount = (clippingRegionsCount + 1);
            }
            // The fraction becomes a quality from 0 to 100, clamped at both ends; 0.9 gives 90.
            int jpegQuality = ((int)((quality * 100)));
            if ((jpegQuality < 0)) {
                jpegQuality = 0;
            }
            else {
                if ((jpegQuality > 100)) {
                    jpegQuality = 100;
                }
            }
            System.IO.FileStream outfile = null;
            try {
                jpeg_error_mgr errmgr = new jpeg_error_mgr();
                jpeg_compress_struct compress_cinfo = new jpeg_compress_struct(errmgr);
                outfile = new System.IO.FileStream(filename, System.IO.FileMode.Create);
                compress_cinfo.jpeg_stdio_dest(outfile);
                compress_cinfo.Image_width = width;
                compress_cinfo.Image_height = height;
                // Each strip gets an equal share of 90 percentage points, starting at 5. With
                // three strips each share is 30, so the strips begin at 5, 35 and 65. Rendering
                // reports within the first half of a share, and the later steps report at 65, 80
                // and 95 percent of it.
                double progressMax = ((90 
                            * ((double)(1) 
                            / ((double)(clippingRegionsCount)))));
                // Each strip is rendered, encoded to an in-memory JPEG, decoded again and appended to the output file.
                for (int clippingRegionNumber = 1; (clippingRegionNumber 
                            <= clippingRegionsCount); clippingRegionNumber = (clippingRegionNumber + 1)) {
                    GeometryHelpers.CollectGarbage();
                    int progressBegin = ((int)(((((double)(5)) 
                                    + ((clippingRegionNumber - 1) 
                                    * progressMax)))));
                    // A strip's top is its zero-based number times the strip height, and
                    // RenderStrip shortens the last strip to the rows that remain.
                    System.Windows.Media.Imaging.RenderTargetBitmap fragmentBitmap = this.RenderStrip(width, height, ((clippingRegionNumber - 1) 
                                    * maxStripHeight), maxStripHeight, worker, progressBegin, (progressMax 
                                    * 0.5));
                    fragmentBitmap.Freeze();
                    GeometryHelpers.CollectGarbage();
                    System.Windows.Media.Imaging.JpegBitmapEncoder tmpJpegBitmapEncoder = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                    // The in-memory copy is encoded at quality 100, so the chosen quality is
                    // applied only once, by the final compressor.
                    tmpJpegBitmapEncoder.QualityLevel = 100;
                    System.Windows.Media.ColorContext tmpColorContext = new System.Windows.Media.ColorContext(System.Windows.Media.PixelFormats.Pbgra32);
                    System.Collections.Generic.List<System.Windows.Media.ColorContext> colorContexts = new System.Collections.Generic.List<System.Windows.Media.ColorContext>();
                    colorContexts.Add(tmpColorContext);
                    System.Windows.Media.Imaging.BitmapFrame tmpBitmapFrame = BitmapFrame.Create(fragmentBitmap, null, null, new System.Collections.ObjectModel.ReadOnlyCollection<System.Windows.Media.ColorContext>(colorContexts));
                    tmpJpegBitmapEncoder.Frames.Add(tmpBitmapFrame);
                    System.IO.MemoryStream memstream = new MemoryStream();
                    tmpJpegBitmapEncoder.Save(memstream);
                    // The stream is rewound so that the decoder reads the strip from its start.
                    memstream.Seek(0, System.IO.SeekOrigin.Begin);
                    GeometryHelpers.Log(("jpeg memstream written for fragment:" 
                                    + clippingRegionNumber));
                    fragmentBitmap = null;
                    GeometryHelpers.CollectGarbage();
                    if ((worker != null)) {
                        worker.ReportProgress(((int)(((progressBegin + (progressMax * 0.65))))));
                    }
                    jpeg_error_mgr errmgrD = new jpeg_error_mgr();
                    jpeg_decompress_struct decompress_cinfo = new jpeg_decompress_struct(errmgrD);
                    decompress_cinfo.jpeg_stdio_src(memstream);
                    decompress_cinfo.jpeg_read_header(true);
                    decompress_cinfo.jpeg_start_decompress();
                    GeometryHelpers.Log(((("decompress_cinfo.Output_width=" 
                                    + (decompress_cinfo.Output_width + " decompress_cinfo.Output_height=")) 
                                    + (decompress_cinfo.Output_height + " decompress_cinfo.Output_components=")) 
                                    + decompress_cinfo.Output_components));
                    GeometryHelpers.Log(("Quality:" + jpegQuality));
                    if ((decompress_cinfo.Out_color_space == J_COLOR_SPACE.JCS_RGB)) {
                        GeometryHelpers.Log("decompress_cinfo.Out_color_space=JCS_RGB");
                    }
                    int row_stride = (decompress_cinfo.Output_width * decompress_cinfo.Output_components);
                    // First Time Setup of jpeg_compress_struct
                    if ((clippingRegionNumber == 1)) {
                        // The output's component count and colour space follow the first decoded
                        // strip. LibJpeg requires In_color_space to be set before
                        // jpeg_set_defaults, and quality and density have to be set before
                        // jpeg_start_compress writes the header.
                        compress_cinfo.Input_components = decompress_cinfo.Output_components;
                        compress_cinfo.In_color_space = decompress_cinfo.Out_color_space;
                        compress_cinfo.jpeg_set_defaults();
                        compress_cinfo.jpeg_set_quality(jpegQuality, true);
                        compress_cinfo.Density_unit = DensityUnit.DotsInch;
                        // Density is written in dots per inch, using the collage resolution cast
                        // to short.
                        compress_cinfo.X_density = ((short)(dpi));
                        compress_cinfo.Y_density = ((short)(dpi));
                        compress_cinfo.Write_JFIF_header = true;
                        // Compression starts only once, with Image_height already set to the full
                        // height, so the scanlines of all strips form one continuous image.
                        compress_cinfo.jpeg_start_compress(true);
                    }
                    GeometryHelpers.CollectGarbage();
                    if ((worker != null)) {
                        worker.ReportProgress(((int)(((progressBegin + (progressMax * 0.8)))))); 
                    }
                    // A single reusable row buffer of width times components bytes carries each
                    // scanline from the decoder to the compressor.
                    byte[][] sample = new byte[1][];
                    sample[0] = new byte[row_stride];
                    while ((decompress_cinfo.Output_scanline 
                                < decompress_cinfo.Output_height)) {
                        // jpeg_read_scanlines expects a byte[][]. We will read only one scanline.
                        decompress_cinfo.jpeg_read_scanlines(sample, 1);
                        // jpeg_write_scanlines expects a byte[][]. We will write only one scanline.
                        compress_cinfo.jpeg_write_scanlines(sample, 1);
                    }
                    outfile.Flush();
                    decompress_cinfo.jpeg_finish_decompress();
                    decompress_cinfo.jpeg_destroy();
                    memstream.Dispose();
                    memstream = null;
                    if ((worker != null)) {
                        worker.ReportProgress(((int)(((progressBegin + (progressMax * 0.95)))))); 
                    }
                    outfile.Flush();
                }
                GeometryHelpers.CollectGarbage();
                // jpeg_finish_compress runs only after every strip's rows have been written,
                // completing the file at the full height set before the loop.
                compress_cinfo.jpeg_finish_compress();
                compress_cinfo.jpeg_destroy();
                outfile.Dispose();
                GeometryHelpers.Log(("Output file written:" + filename));
            }
            catch (System.Exception ex) {
                this.lastExportError = ex.ToString();
                return false;
            }
            finally {
                // The finally block also disposes the stream when an exception stops the export
                // part way through.
                if ((outfile != null)) {
                    outfile.Dispose();
                }
            }
            return true;
        }
        
        /// <summary>
        /// Shows the worker's progress as a percentage, along with a note that the window may stop
        /// responding for a while.
        /// </summary>
        private void SaveWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
            this.statusLabel.Content = (("Saving... " 
                            + (e.ProgressPercentage + "")) 
                            + "%. Please leave the application open if it becomes unresponsive, it will become responsive again and save the mosaic.");
        }
        
        /// <summary>
        /// Allows export or printing only when both sides are within PrintSize.GetMaxDimension.
        /// Otherwise it offers an upgrade page and returns false whatever the user answers.
        /// </summary>
        private bool CheckExportSizeAllowed() {
            int maxDimensionForMembership = PrintSize.GetMaxDimension();
            if (((this.collage.MosaicHeight <= maxDimensionForMembership) 
                        && (this.collage.MosaicWidth <= maxDimensionForMembership))) {
                return true;
            }
            PrintSize.FromPixels(64, MeasureUnit.Pixels, this.collage.Resolution);
            PrintSize.FromPixels(maxDimensionForMembership, MeasureUnit.Pixels, this.collage.Resolution);
            System.String fullMessage = (("Width and Height should lie between " 
                        + (64 
                        + ("px and " 
                        + (maxDimensionForMembership 
                        + "px")))) + " for your edition of TurboMosaic.\n\nWould you like to upgrade?");
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(fullMessage, "Width and Height should lie between...", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);
            if ((result == System.Windows.MessageBoxResult.Yes)) {
                System.Diagnostics.Process.Start("https://www.photo-tiles.example/upgrade.html?utm_source=winapp&utm_medium=tm3winapp#edition");
            }
            return false;
        }
        
        /// <summary>
        /// The export checks run in order: the size limit, the license check and then generation,
        /// and the first one that fails stops the export. The suggested name is the document path
        /// without its extension plus a fixed suffix, or a fixed name in the documents folder for
        /// an untitled design.
        /// </summary>
        private void ExportAsCmdExecuted(object sender, System.Windows.RoutedEventArgs e) {
            if (this.CheckExportSizeAllowed() == false) {
                return;
            }
            // When LicenseChecker.CheckPiracy returns "0", a licensing web page is opened and
            // nothing is exported.
            if (("0".Equals(LicenseChecker.CheckPiracy()) == true)) {
                System.Diagnostics.Process.Start("https://licensing.photo-tiles.example/pr?app=tmwin");
                return;
            }
            if ((this.collage.NeedsGeneration == true)) {
                System.Windows.MessageBox.Show(this, "Please Generate Mosaic before Export.", "Generate Mosaic", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            GeometryHelpers.CollectGarbage();
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Set filename equal to original filename
            if ((this.documentPath == null)) {
                dlg.FileName = System.IO.Path.Combine(GeometryHelpers.GetDocumentsFolder(), "Untitled-TurboMosaic-Exported-Image");
            }
            else {
                // Substring removes the extension, so D:\work\beach.turbomosaic becomes
                // D:\work\beach followed by the suffix.
                dlg.FileName = (this.documentPath.Substring(0, (this.documentPath.Length 
                                - System.IO.Path.GetExtension(this.documentPath).Length)) + "-TurboMosaic-Exported-Image");
            }
            dlg.FilterIndex = 1;
            // A transparent background preselects PNG, the second filter entry, because JPEG has
            // no transparency.
            if (((this.collage != null) 
                        && (this.collage.BackgroundMode == BackgroundKind.Transparent))) {
                dlg.FilterIndex = 2;
            }
            dlg.Filter = "JPEG (.jpg, .jpeg)|*.jpg;*.jpeg;|PNG (.png)|*.png;|TIFF (.tiff, .tif)|*.tiff;*.tif";
            dlg.Title = "Export Mosaic Photo";
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.ValidateNames = true;
            dlg.AddExtension = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            if ((result == true)) {
                this.ExportMosaic(dlg.FileName, false);
            }
            GeometryHelpers.CollectGarbage();
        }
        
        /// <summary>
        /// Suggests the current path without its extension; AddExtension adds it back from the
        /// single design filter. SaveDocument does the writing.
        /// </summary>
        private void SaveAsCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            GeometryHelpers.CollectGarbage();
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Set filename equal to original filename
            if ((this.documentPath == null)) {
                dlg.FileName = System.IO.Path.Combine(GeometryHelpers.GetDocumentsFolder(), "Untitled");
            }
            else {
                dlg.FileName = this.documentPath.Substring(0, (this.documentPath.Length - System.IO.Path.GetExtension(this.documentPath).Length));
                dlg.FilterIndex = 1;
            }
            dlg.Filter = "Mosaic Design (.turbomosaic)|*.turbomosaic";
            dlg.Title = "Save Mosaic";
            dlg.CheckPathExists = true;
            dlg.DereferenceLinks = true;
            dlg.ValidateNames = true;
            dlg.AddExtension = true;
            System.Nullable<bool> result = dlg.ShowDialog();
            if ((result == true)) {
                this.SaveDocument(dlg.FileName);
            }
            GeometryHelpers.CollectGarbage();
        }
        
        /// <summary>
        /// Prints by exporting a JPEG to the temp folder and opening it in the system's default
        /// viewer, through the print path of ExportMosaic. The user has to confirm first, and the
        /// same size and generation checks as export apply.
        /// </summary>
        private void PrintCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            if (this.CheckExportSizeAllowed() == false) {
                return;
            }
            GeometryHelpers.CollectGarbage();
            if ((this.collage.NeedsGeneration == true)) {
                System.Windows.MessageBox.Show(this, "Please Generate Mosaic before Print.", "Generate Mosaic", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show("TurboMosaic would like to open this mosaic as a photo in the default photo viewer application on your system. You should then print the photo using the photo viewer application.", "Print Mosaic", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk);
            if ((result != System.Windows.MessageBoxResult.OK)) {
                return;
            }
            // A new GUID in each name keeps a repeated print from writing over a file that is
            // still open in the viewer.
            string fileToPrint = (System.IO.Path.GetTempPath() + ("TurboMosaic-print-this-file-" 
                        + (System.Guid.NewGuid().ToString() + ".jpg")));
            this.ExportMosaic(fileToPrint, true);
        }
        
        private void CloseCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            GeometryHelpers.CollectGarbage();
            this.Close();
        }
        
        private void HelpCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://www.photo-tiles.example/help.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_help");
        }
        
        private void UndoCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.Undo();
        }
        
        private void RedoCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            this.Redo();
        }
        
        /// <summary>
        /// Refuses to close while busy. With unsaved changes, Yes starts a save and cancels this
        /// close, so the window stays open while the save worker runs and has to be closed again
        /// afterwards. Cancel keeps the window open, and No closes it without saving.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (this.isBusy) {
                e.Cancel = true;
                return;
            }
            if ((this.collage.HasUnsavedChanges == true)) {
                System.Windows.MessageBoxResult result = this.AskSaveChanges();
                switch (result) {
                    case System.Windows.MessageBoxResult.Yes:
                        this.SaveCmdExecuted(null, null);
                        e.Cancel = true;
                        return;
                    case System.Windows.MessageBoxResult.Cancel:
                        e.Cancel = true;
                        return;
                    default:
                        return;
                }
            }
        }
        
        /// <summary>
        /// Applies the same rules as Window_Closing when the user session ends, and the Yes branch
        /// cancels the session end as well.
        /// </summary>
        public void OnSessionEnding(System.Windows.SessionEndingCancelEventArgs e) {
            if (this.isBusy) {
                e.Cancel = true;
                return;
            }
            if ((this.collage.HasUnsavedChanges == true)) {
                System.Windows.MessageBoxResult result = this.AskSaveChanges();
                switch (result) {
                    case System.Windows.MessageBoxResult.Yes:
                        this.SaveCmdExecuted(null, null);
                        e.Cancel = true;
                        return;
                    case System.Windows.MessageBoxResult.Cancel:
                        e.Cancel = true;
                        return;
                    default:
                        return;
                }
            }
        }
        
        private void QuickStartVideo_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://www.photo-tiles.example/help.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_quickstart#quick-start-video");
        }
        
        private void SupportWebpage_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://www.photo-tiles.example/support.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_support");
        }
        
        private void RegisterTurboCollage_Click(object sender, System.Windows.RoutedEventArgs e) {
            RegisterWindow registerWindow = new RegisterWindow();
            registerWindow.Owner = this;
            registerWindow.ShowDialog();
        }
        
        private void PurchaseTurboCollage_Click(object sender, System.Windows.RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://www.photo-tiles.example/buy-turbomosaic-windows.html?source=tmwindowsapp&utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_purchasenow");
        }
        
        private void Preferences_Click(object sender, System.Windows.RoutedEventArgs e) {
            PreferencesWindow preferencesWindow = new PreferencesWindow();
            preferencesWindow.Owner = this;
            preferencesWindow.ShowDialog();
        }
        
        private void AboutTurboCollage_Click(object sender, System.Windows.RoutedEventArgs e) {
            AboutWindow aboutWindow = new AboutWindow();
            aboutWindow.Owner = this;
            aboutWindow.ShowDialog();
        }
        
        /// <summary>
        /// Runs when the window is first shown. A trial license shows the purchase button and the
        /// register window, and the getting-started window appears unless its hidden flag is
        /// stored. A missing-pictures list left by an open before loading is shown once. The
        /// automatic update check runs last, after those modal windows have closed.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            GeometryHelpers.Log("Window_Loaded Start");
            if ((LicenseChecker.GetDefaultStatus() == LicenseState2.Trial)) {
                this.purchaseButton.Visibility = System.Windows.Visibility.Visible;
                RegisterWindow registerWindow = new RegisterWindow();
                registerWindow.Owner = this;
                registerWindow.ShowDialog();
            }
            else {
                this.purchaseButton.Visibility = System.Windows.Visibility.Collapsed;
            }
            LicenseChecker.CheckPiracy();
            if ((PersistentStore.GetBool(AppConstants.GettingStartedHiddenKey) == false)) {
                GettingStartedWindow gettingStartedWindow = new GettingStartedWindow();
                gettingStartedWindow.Owner = this;
                gettingStartedWindow.ShowDialog();
            }
            // Show the pictures that were missing while opening a file before the window was loaded.
            if (((this.picturesNotFoundWindow != null) 
                        && (this.picturesNotFoundShown == false))) {
                GeometryHelpers.Log("show from Window_Loaded");
                this.picturesNotFoundWindow.Owner = this;
                this.picturesNotFoundWindow.ShowDialog();
                this.picturesNotFoundShown = true;
            }
            this.CheckForUpdates(false);
        }
        
        public void ShowThanksForJoiningMessage() {
            System.String caption = "Thanks for Joining!";
            System.String message = "We are sending you a confirmation email. Please be sure your mail filters will not block any replies from us.";
            System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK;
            System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Asterisk;
            System.Windows.MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
        }
        
        public void ShowSubscribeError() {
            System.String caption = "Subscribe Error";
            System.String message = "We are currently facing a problem in subscribing you to the email list. Please try again later.";
            System.Windows.MessageBoxButton messageBoxButton = System.Windows.MessageBoxButton.OK;
            System.Windows.MessageBoxImage messageBoxImage = System.Windows.MessageBoxImage.Asterisk;
            System.Windows.MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
        }
        
        /// <summary>
        /// Snapshots of earlier states, oldest first, holding at most 15; the last element is the
        /// next one to restore.
        /// </summary>
        private System.Collections.Generic.List<ImageState> undoStates = new System.Collections.Generic.List<ImageState>();
        
        /// <summary>
        /// States that were undone and not yet redone, most recent last. MarkDocumentDirty empties
        /// it.
        /// </summary>
        private System.Collections.Generic.List<ImageState> redoStates = new System.Collections.Generic.List<ImageState>();
        
        /// <summary>
        /// Time of the last undo snapshot, which throttled calls compare against.
        /// </summary>
        private System.DateTime lastUndoSnapshotTime = System.DateTime.Now;
        
        // MarkDocumentDirty has to be executed in every action that changes the document,
        // such as adding or removing pictures.
        // When throttle is true, an undo snapshot is taken at most every two seconds.
        public void MarkDocumentDirty(bool recordUndo, bool throttle, string source) {
            GeometryHelpers.Log(("makeDocumentDirty source:" 
                            + source));
            // Any change ends the redo history, including one that records no undo step.
            this.redoStates.Clear();
            bool wasClean = false;
            if ((this.collage.HasUnsavedChanges == false)) {
                wasClean = true;
            }
            this.collage.HasUnsavedChanges = true;
            // The title is rebuilt only on the change from clean to dirty, which is when the
            // asterisk appears.
            if (wasClean) {
                this.UpdateTitle();
            }
            if (((recordUndo) 
                        && (collage != null))) {
                System.TimeSpan elapsed = System.DateTime.Now.Subtract(this.lastUndoSnapshotTime);
                // A throttled call takes a snapshot only when more than 2000 ms have passed since
                // the last snapshot of any kind. Slider events every 500 ms starting from idle at
                // t = 0 take snapshots at 0, 2500, 5000 and so on.
                if (((throttle == false) 
                            || (elapsed.TotalMilliseconds > 2000))) {
                    this.lastUndoSnapshotTime = System.DateTime.Now;
                    ImageState snapshot = this.CaptureState();
                    int maxUndoStates = 15;
                    // At 15 snapshots the oldest is dropped before the new one is added.
                    if ((this.undoStates.Count == maxUndoStates)) {
                        this.undoStates.RemoveAt(0);
                    }
                    this.undoStates.Add(snapshot);
                }
            }
            GeometryHelpers.Log(("mdd Done undo current count = " + this.undoStates.Count));
            GeometryHelpers.Log(("mdd Done redo current count = " + this.redoStates.Count));
            this.UpdateUndoRedoMenus();
        }
        
        /// <summary>
        /// Captures the editor's JSON together with references to its loaded bitmaps and its
        /// background image. The bitmaps go into a new dictionary, so later additions or removals
        /// in the collage do not change the snapshot's set. Returns null when there is no collage.
        /// </summary>
        private ImageState CaptureState() {
            if ((this.collage != null)) {
                ImageState state = new ImageState();
                string json = this.collage.SerializeToJson(false);
                state.CollageJson = json;
                System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage> images = new System.Collections.Generic.Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();
                foreach (System.Collections.Generic.KeyValuePair<string, System.Windows.Media.Imaging.BitmapImage> entry in this.collage.LoadedImages) {
                    images.Add(entry.Key, entry.Value);
                }
                state.LoadedImages = images;
                state.BackgroundImage = this.collage.BackgroundImage;
                return state;
            }
            return null;
        }

        /// <summary>
        /// Pushes the current state onto the redo list, takes the latest snapshot off the undo
        /// list, and rebuilds an editor of the saved layout type from its JSON. The editor then
        /// gets the snapshot's bitmaps and background image. The restored editor replaces the
        /// collage and is marked changed; an empty list only beeps.
        /// </summary>
        public void Undo() {
            if (this.undoStates.Count > 0) {
                ImageState currentState = this.CaptureState();
                this.redoStates.Add(currentState);
                ImageState previousState = this.undoStates[(this.undoStates.Count - 1)];
                this.undoStates.RemoveAt((this.undoStates.Count - 1));
                System.Collections.Generic.Dictionary<System.Object, System.Object> saveData = ((System.Collections.Generic.Dictionary<System.Object, System.Object>)(Newtonsoft.Json.JsonConvert.DeserializeObject(previousState.CollageJson, typeof(System.Collections.Generic.Dictionary<System.Object, System.Object>))));
                string layoutType = ((System.String)(saveData["cs"]));
                MosaicEditorBase restoredCollage = this.CreateCollageFor(layoutType);
                restoredCollage.OwnerWindow = this;
                restoredCollage.LoadSaveData(saveData);
                // The bitmaps come from the snapshot, so no picture is read from disk again.
                restoredCollage.LoadedImages = previousState.LoadedImages;
                restoredCollage.BackgroundImage = previousState.BackgroundImage;
                this.SetCollage(restoredCollage);
                this.collage.HasUnsavedChanges = true;
                this.UpdateTitle();
                GeometryHelpers.Log(("undoDone undo current count = " + this.undoStates.Count));
                GeometryHelpers.Log(("undoDone redo current count = " + this.redoStates.Count));
            }
            else {
                System.Media.SystemSounds.Beep.Play();
            }
            this.UpdateUndoRedoMenus();
        }
        
        /// <summary>
        /// Mirror image of Undo between the two lists: the current state goes onto the undo list,
        /// and the latest redo state is rebuilt and installed.
        /// </summary>
        public void Redo() {
            if (this.redoStates.Count > 0) {
                ImageState currentState = this.CaptureState();
                this.undoStates.Add(currentState);
                ImageState nextState = this.redoStates[(this.redoStates.Count - 1)];
                this.redoStates.RemoveAt((this.redoStates.Count - 1));
                System.Collections.Generic.Dictionary<System.Object, System.Object> saveData = ((System.Collections.Generic.Dictionary<System.Object, System.Object>)(Newtonsoft.Json.JsonConvert.DeserializeObject(nextState.CollageJson, typeof(System.Collections.Generic.Dictionary<System.Object, System.Object>))));
                string layoutType = ((System.String)(saveData["cs"]));
                MosaicEditorBase restoredCollage = this.CreateCollageFor(layoutType);
                restoredCollage.OwnerWindow = this;
                restoredCollage.LoadSaveData(saveData);
                restoredCollage.LoadedImages = nextState.LoadedImages;
                restoredCollage.BackgroundImage = nextState.BackgroundImage;
                this.SetCollage(restoredCollage);
                this.collage.HasUnsavedChanges = true;
                this.UpdateTitle();
                GeometryHelpers.Log(("redoDone undo current count = " + this.undoStates.Count));
                GeometryHelpers.Log(("redoDone redo current count = " + this.redoStates.Count));
            }
            else {
                System.Media.SystemSounds.Beep.Play();
            }
            this.UpdateUndoRedoMenus();
        }
        
        /// <summary>
        /// Each menu item is enabled exactly when its list holds a state to restore.
        /// </summary>
        public void UpdateUndoRedoMenus() {
            this.undoMenuItem.IsEnabled = (this.undoStates.Count > 0);
            this.redoMenuItem.IsEnabled = (this.redoStates.Count > 0);
        }
        
        /// <summary>
        /// Only the Professional license state opens the arrangement window; other states do
        /// nothing.
        /// </summary>
        private void ExportPictureArrangement_Click(object sender, System.Windows.RoutedEventArgs e) {
            LicenseState2 licenseState = LicenseChecker.GetDefaultStatus();
            if ((licenseState == LicenseState2.Professional)) {
                // Show the window to see the exported text
                ExportArrangementWindow exportArrangementWindow = new ExportArrangementWindow();
                // Generate text to show to user
                exportArrangementWindow.arrangementText.Text = this.collage.ExportArrangement();
                exportArrangementWindow.Owner = this;
                exportArrangementWindow.ShowDialog();
            }
        }
        
        private void zoomView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            if ((e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)) {
                this.DragZoomFocus(e);
            }
            else {
                this.HoverZoomView(e);
            }
        }
        
        /// <summary>
        /// Pans the zoom when the drag began inside the focus rectangle. The pointer step, divided
        /// by the overview's mosaic size, moves zoomCenter, which is then clamped to half the focus
        /// size from each edge. With a focus width of 0.5 the centre X stays between 0.25 and 0.75,
        /// and a 40-pixel step in a 400-pixel-wide overview moves it by 0.1.
        /// </summary>
        private void DragZoomFocus(System.Windows.Input.MouseEventArgs e) {
            Point screenPoint = this.GetZoomViewPoint(e);
            this.zoomPreviousPoint = this.zoomCurrentPoint;
            this.zoomCurrentPoint = screenPoint;
            double deltaX = (this.zoomCurrentPoint.X - this.zoomPreviousPoint.X);
            double deltaY = (this.zoomCurrentPoint.Y - this.zoomPreviousPoint.Y);
            if ((this.zoomDragState == ToggleState.On)) {
                this.zoomCenter = new Point((this.zoomCenter.X + (deltaX / this.zoomViewRect.Width)), (this.zoomCenter.Y + (deltaY / this.zoomViewRect.Height)));
                if ((this.zoomCenter.X < (this.zoomFocusRect.Width / 2))) {
                    this.zoomCenter = new Point((this.zoomFocusRect.Width / 2), this.zoomCenter.Y);
                }
                if ((this.zoomCenter.X > (1 - (this.zoomFocusRect.Width / 2)))) {
                    this.zoomCenter = new Point((1 - (this.zoomFocusRect.Width / 2)), this.zoomCenter.Y);
                }
                if ((this.zoomCenter.Y < (this.zoomFocusRect.Height / 2))) {
                    this.zoomCenter = new Point(this.zoomCenter.X, (this.zoomFocusRect.Height / 2));
                }
                if ((this.zoomCenter.Y > (1 - (this.zoomFocusRect.Height / 2)))) {
                    this.zoomCenter = new Point(this.zoomCenter.X, (1 - (this.zoomFocusRect.Height / 2)));
                }
                this.mosaicView.InvalidateVisual();
            }
            e.Handled = true;
        }
        
        private void HoverZoomView(System.Windows.Input.MouseEventArgs e) {
            e.Handled = true;
        }
        
        /// <summary>
        /// Converts a pointer position into coordinates relative to the mosaic drawn inside the
        /// zoom overview.
        /// </summary>
        private System.Windows.Point GetZoomViewPoint(System.Windows.Input.MouseEventArgs e) {
            System.Windows.Point absolutePoint = e.GetPosition(this.zoomView);
            return new System.Windows.Point((absolutePoint.X - this.zoomViewRect.X), (absolutePoint.Y - this.zoomViewRect.Y));
        }
        
        /// <summary>
        /// A press starts a pan only inside the focus rectangle as shown in the overview, after
        /// GeometryHelpers.InsetRect with 4 and 4; presses elsewhere do nothing. The press point
        /// seeds both tracked points, so the first move steps from here.
        /// </summary>
        private void zoomView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            this.zoomDragState = ToggleState.Off;
            Point screenPoint = this.GetZoomViewPoint(e);
            this.zoomDragStart = screenPoint;
            this.zoomPreviousPoint = screenPoint;
            this.zoomCurrentPoint = screenPoint;
            Rect onscreenFocusedRect = new System.Windows.Rect((this.zoomViewRect.Width * this.zoomFocusRect.X), (this.zoomViewRect.Height * this.zoomFocusRect.Y), (this.zoomViewRect.Width * this.zoomFocusRect.Width), (this.zoomViewRect.Height * this.zoomFocusRect.Height));
            if (GeometryHelpers.InsetRect(onscreenFocusedRect, 4, 4).Contains(screenPoint)) {
                this.zoomDragState = ToggleState.On;
                this.zoomView.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else {
                this.zoomDragState = ToggleState.Off;
            }
            e.Handled = true;
        }
        
        /// <summary>
        /// Releasing ends any pan and restores the arrow cursor if a pan was active.
        /// </summary>
        private void zoomView_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            Point screenPoint = this.GetZoomViewPoint(e);
            this.zoomPreviousPoint = this.zoomCurrentPoint;
            this.zoomCurrentPoint = screenPoint;
            if ((this.zoomDragState != ToggleState.Off)) {
                this.zoomView.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            this.zoomDragState = ToggleState.Off;
            e.Handled = true;
        }
        
        private void zoomView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            e.Handled = true;
        }
        
        // Starts dragging the selected tile pictures onto the mosaic.
        private void imageBrowser_MouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
            // The drag data is text: a fixed prefix followed by ",index" for each selected
            // position in list order, so positions 2 and 5 give "GGGGG,2,5".
            // onScreenDrawingView_Drop parses the same form, and DoDragDrop does not return until
            // the drop ends.
            if (((sender != null) 
                        && (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed))) {
                System.Windows.Controls.ListBox outerListBox = ((System.Windows.Controls.ListBox)(sender));
                if (((outerListBox != null) 
                            && (outerListBox.SelectedIndex != -1))) {
                    System.Collections.Generic.List<int> selectedIndexes = new System.Collections.Generic.List<int>();
                    string indexesToPass = "";
                    for (int i = 0; i < outerListBox.Items.Count; i++) {
                        object listBoxItem = outerListBox.Items[i];
                        if (outerListBox.SelectedItems.Contains(listBoxItem)) {
                            selectedIndexes.Add(i);
                            indexesToPass = indexesToPass + ("," + i);
                        }
                    }
                    System.Windows.DragDrop.DoDragDrop(outerListBox, ("GGGGG" + indexesToPass), System.Windows.DragDropEffects.Copy);
                }
            }
        }
        
        // Called when tile pictures are dropped on the mosaic
        private void onScreenDrawingView_Drop(object sender, System.Windows.DragEventArgs e) {
            // Accepts only text that starts with the prefix and a comma; splitting "GGGGG,2,5"
            // gives the prefix and the positions 2 and 5. An entry that is not a number makes
            // Int32.Parse throw, and the drop is then ignored.
            if (e.Data.GetDataPresent(System.Windows.DataFormats.StringFormat)) {
                System.String droppedText = ((System.String)(e.Data.GetData(System.Windows.DataFormats.StringFormat)));
                if (((droppedText != null) 
                            && (droppedText.Length > 0))) {
                    if (droppedText.StartsWith("GGGGG,")) {
                        GeometryHelpers.Log(droppedText);
                        System.String[] parts = droppedText.Split(new Char[] {',',});
                        for (int i = 0; (i < parts.Length); i++) {
                            parts[i] = parts[i].Trim();
                        }
                        if ((parts.Length >= 2)) {
                            try {
                                List<int> selectedIndexes = new System.Collections.Generic.List<int>();
                                for (int i = 1; i < parts.Length; i++) {
                                    int index = Int32.Parse(parts[i]);
                                    selectedIndexes.Add(index);
                                }
                                // The drop point is taken relative to mosaicView, the coordinate
                                // space that PlaceDraggedImages converts from.
                                System.Windows.Point dropPosition = e.GetPosition(this.mosaicView);
                                GeometryHelpers.Log(("dropPosition.X=" 
                                                + (dropPosition.X + (" dropPosition.Y=" + dropPosition.Y))));
                                this.PlaceDraggedImages(selectedIndexes, dropPosition, this.mosaicView.ActualWidth, this.mosaicView.ActualHeight);
                            }
                            catch (System.Exception) {
                            }
                        }
                    }
                }
            }
        }
    }
}
