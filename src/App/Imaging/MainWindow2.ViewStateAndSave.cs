/*
 * Keeps this window's controls in step with the current collage object and handles the New and
 * Save commands. ApplyViewState reads the collage's properties and pushes them into combo boxes,
 * radio buttons, sliders, check boxes and labels. The Alignment string decides which subtype-only
 * values are also shown. Saving uses appcastUrl as the current path: a null path goes to Save As,
 * and any other path goes to SaveInBackground. SaveInBackground hands the path and this window to
 * an ImagePathState, whose handlers do the work and finish it on a BackgroundWorker, while
 * progress is reported back to the window.
 */
using BitMiracle.LibJpeg;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Management;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;


namespace App.Imaging {
    public partial class MainWindow2:System.Windows.Window {
        /// <summary>
        /// isInitializing stays false for the whole body and becomes true only at the end, so any
        /// code that reads it during these control writes sees false.
        /// </summary>
        public void ApplyViewState() {
            this.isInitializing = (false);
            // Each control is assigned only when its current value differs from the collage, so
            // unchanged controls are not written again.
            if ((this.SizeComboBox.SelectedIndex != this.GetCursorKind())) {
                this.SizeComboBox.SelectedIndex = this.GetCursorKind();
            }
            if ((this.ModeComboBox.SelectedIndex != this.FindEntryIndex())) {
                this.ModeComboBox.SelectedIndex = this.FindEntryIndex();
            }
            // Left is checked when MosaicWidth is larger, right when MosaicHeight is larger,
            // and both are cleared when the two are equal.
            if ((this.collage.MosaicWidth > this.collage.MosaicHeight)) {
                // IsChecked is a bool?, so a null state also counts as different from true and is
                // overwritten. For example, MosaicWidth 40 and MosaicHeight 30 leave left checked
                // and right cleared.
                var radioChecked = this.LeftAlignRadio.IsChecked;
                if (radioChecked != (true))
                {
                    this.LeftAlignRadio.IsChecked = ((true));
                }
                radioChecked = this.RightAlignRadio.IsChecked;
                if (radioChecked != (false))
                {
                    this.RightAlignRadio.IsChecked = ((false));
                }
            }
            else if ((this.collage.MosaicWidth < this.collage.MosaicHeight)) {
                var radioChecked = this.LeftAlignRadio.IsChecked;
                if (radioChecked != (false))
                {
                    this.LeftAlignRadio.IsChecked = ((false));
                }
                radioChecked = this.RightAlignRadio.IsChecked;
                if (radioChecked != (true))
                {
                    this.RightAlignRadio.IsChecked = ((true));
                }
            }
            else {
                var radioChecked = this.LeftAlignRadio.IsChecked;
                if (radioChecked != (false))
                {
                    this.LeftAlignRadio.IsChecked = ((false));
                }
                radioChecked = this.RightAlignRadio.IsChecked;
                if (radioChecked != (false))
                {
                    this.RightAlignRadio.IsChecked = ((false));
                }
            }
            // The Alignment string is trusted to match the concrete type: if the collage is not a
            // TileGrid here, the cast throws InvalidCastException. RowCount goes to NameLabel and
            // ColumnCount to PathLabel as text.
            if ((this.collage.Alignment == "__SEGMAP__")) {
                this.NameLabel.Content = Convert.ToString(((TileGrid)this.collage).RowCount);
                this.PathLabel.Content = Convert.ToString(((TileGrid)this.collage).ColumnCount);
                if ((this.CellSizeComboBox.SelectedIndex != ((TileGrid)this.collage).GetScaleLevel())) {
                    this.CellSizeComboBox.SelectedIndex = ((TileGrid)this.collage).GetScaleLevel();
                }
            }
            // The element count is assigned to the label directly, with no string conversion.
            if ((this.collage.Alignment == "__POLYCLONING__")) {
                this.TitleLabel.Content = ((LabelLayer)this.collage).GetElementCount();
            }
            if ((this.ZoomSlider.Value != this.collage.Delay)) {
                this.ZoomSlider.Value = this.collage.Delay;
            }
            var boxChecked = this.ItalicCheckBox.IsChecked;
            if (boxChecked != (collage.IsSnapEnabled))
            {
                this.ItalicCheckBox.IsChecked = ((collage.IsSnapEnabled));
            }
            boxChecked = this.BoldCheckBox.IsChecked;
            if (boxChecked != (collage.IsCached))
            {
                this.BoldCheckBox.IsChecked = ((collage.IsCached));
            }
            this.StatusLabel.Content = Convert.ToString(collage.GridSpacing);
            if ((this.SizeSlider.Value != this.collage.Scale)) {
                this.SizeSlider.Value = this.collage.Scale;
            }
            // This cast is unconditional, so every collage that reaches this method must be a
            // ClampedRange or the cast throws.
            if ((this.CellSpacingSlider.Value != ((ClampedRange)this.collage).CellSpacing)) {
                this.CellSpacingSlider.Value = ((ClampedRange)this.collage).CellSpacing;
            }
            if ((this.BackgroundComboBox.SelectedIndex != this.collage.GetDefaultCursorId())) {
                this.BackgroundComboBox.SelectedIndex = this.collage.GetDefaultCursorId();
            }
            // The button is enabled only when Mode, taken as an int, equals the value read at run
            // time through PackedDataReader.
            this.ToggleButton.IsEnabled = ((int)this.collage.Mode == PackedDataReader.ReadInt32(3544));
            // BrushConverter parses the stored color string, for example "#FF0000" or a named
            // color. A string it cannot parse throws, and the cast expects the result to be a
            // solid brush.
            this.BackgroundSwatch.Fill = ((System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString(this.collage.BackgroundColor));
            // Exactly one of the two borders is visible, chosen by IsInitialized.
            if (this.collage.IsInitialized) {
                this.PrimaryBorder.Visibility = (System.Windows.Visibility.Hidden);
                this.SecondaryBorder.Visibility = (System.Windows.Visibility.Visible);
            }
            else {
                this.PrimaryBorder.Visibility = (System.Windows.Visibility.Visible);
                this.SecondaryBorder.Visibility = (System.Windows.Visibility.Hidden);
            }
            // Runs after every control has been set, so it sees the final values.
            this.UpdateStatusLabel();
            this.CloseButton.IsEnabled = this.collage.UsesCenteredLayout();
            this.isInitializing = (true);
        }
        /// <summary>
        /// Asks a question in an OK/Cancel box owned by this window and returns the button the user
        /// chose.
        /// </summary>
        private System.Windows.MessageBoxResult ShowMessage() {
            string message = string.Format("This file already exists.\n\nDo you want to overwrite it or make a copy?", this.GetAppcastUrl(), "\n");
            string title = "File already exists";
            System.Windows.MessageBoxButton buttons = System.Windows.MessageBoxButton.OKCancel;
            System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Question;
            return System.Windows.MessageBox.Show(this, message, title, buttons, icon);
        }
        /// <summary>
        /// Starts a second copy of the running executable, found from the entry assembly's
        /// location, instead of clearing this window.
        /// </summary>
        private void NewCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            DrawingHelper.EnsureLoaded();
            string processName = Assembly.GetEntryAssembly().Location;
            Process.Start(processName);
        }
        /// <summary>
        /// A null appcastUrl means no save path is known yet, so the Save As flow runs.
        /// EnsureLoaded is called both before and after saving.
        /// </summary>
        private void SaveCmdExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e) {
            DrawingHelper.EnsureLoaded();
            if ((this.appcastUrl == null)) {
                this.SaveAsCmdExecuted(sender, e);
            }
            else {
                this.SaveInBackground(this.appcastUrl);
            }
            DrawingHelper.EnsureLoaded();
        }
        /// <summary>
        /// Turns a path's extension, in any case, into a file-dialog filter of the form
        /// "description|patterns". For example, "Photo.JPEG" gives ".jpeg", which selects the JPEG
        /// filter. A null path or an unknown extension falls back to the project filter.
        /// </summary>
        private string ResolveFileType(string path) {
            if ((path == null)) {
                return "TurboMosaic project (*.tmp)|*.tmp";
            }
            var extension = System.IO.Path.GetExtension(path).ToLower();
            string filter = null;
            // ".tmpz" is grouped with ".tmp", so both get the project filter.
            if (((extension == ".tmp") || (extension == ".tmpz"))) {
                filter = "TurboMosaic project (*.tmp)|*.tmp";
            }
            else if ((extension == ".bmp")) {
                filter = "Bitmap picture (*.bmp,*.dib)|*.bmp;*.dib";
            }
            else if (((extension == ".jpg") || (extension == ".jpeg"))) {
                filter = "JPEG picture (*.jpg,*.jpeg)|*.jpg;*.jpeg";
            }
            else if ((extension == ".png")) {
                filter = "Portable Network Graphics picture (*.png,*.pngz)|*.png;*.pngz";
            }
            else {
                filter = "TurboMosaic project (*.tmp)|*.tmp";
            }
            return filter;
        }
        /// <summary>
        /// Returns as soon as the worker starts. "Saving..." is shown before any work begins.
        /// </summary>
        private void SaveInBackground(string path) {
            MainWindow2.ImagePathState state = new MainWindow2.ImagePathState();
            state.owner = this;
            state.path = path;
            this.ShowStatusMessage("Saving...");
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            // This must be true, or a ReportProgress call from the work handler would throw
            // InvalidOperationException.
            worker.WorkerReportsProgress = (true);
            // Every handler is attached before RunWorkerAsync, so no event is raised before its
            // handler exists.
            worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.SaveWorker_ProgressChanged);
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(state.SaveDoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(state.SaveCompleted);
            worker.RunWorkerAsync();
        }
    }
}
