/*
 * Handles the main window's menu commands and startup dialogs, and keeps a snapshot-based
 * undo/redo history for the collage. UpdateCollage runs after each edit: it clears the redo list,
 * sets collage.IsDragging, and, when asked, pushes a CaptureSnapshot onto undoSnapshots, which is
 * capped at 20. Undo and Redo push a fresh capture of the current state onto the opposite list and
 * pop the newest snapshot from their own list. They then rebuild a CanvasBase from that snapshot's
 * JSON through CreateSource and LoadState, reattach its image cache and current image, and install
 * it with SetCollage. UpdateUndoRedoMenus ends each of these three methods, so the menu items
 * follow whether each list is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BitMiracle.LibJpeg;
using System.Xml.Serialization;
using System.Diagnostics;
using System.IO.Compression;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {

        /// <summary>
        /// Decides whether a shutdown may go ahead while the collage has changes that UpdateCollage
        /// flagged through IsDragging; Cancel in the save prompt stops it. When allowClose is false
        /// and nothing is flagged, e.Cancel is left as it came in.
        /// </summary>
        public void HandleSessionEnding(SessionEndingCancelEventArgs e)
        {
            // With allowClose set, the shutdown goes ahead without any prompt, whatever the
            // collage state.
            if (this.allowClose)
            {
                e.Cancel = false;
            }
            else
            {


                if (collage.IsDragging)
                {
                    // Yes saves and then allows the shutdown, and No allows it without saving; any
                    // other result falls to the last branch and blocks it.
                    MessageBoxResult confirmSave = ShowMessage();

                    if (confirmSave == MessageBoxResult.Yes)
                    {
                        // The save runs synchronously inside the handler, before e.Cancel is
                        // cleared.
                        SavePage(null, null);
                        e.Cancel = false;
                    }
                    else if (confirmSave == MessageBoxResult.No)
                    {
                        e.Cancel = false;
                    }
                    else //confirmSave == MessageBoxResult.Cancel
                    {
                        e.Cancel = true;
                    }
                }


            }

        }


        private void QuickStartVideo_Click(object sender, RoutedEventArgs e)
        {
            //Go online to the website
            Process.Start(ASTextHandler._QuickStartVideo);
        }

        private void SupportWebpage_Click(object sender, RoutedEventArgs e)
        {
            //Go online to the website
            Process.Start(ASTextHandler._TurboCollageSupport);
        }

        private void RegisterTurboCollage_Click(object sender, RoutedEventArgs e)
        {

            ActivationWindow reg = new ActivationWindow();
            reg.Owner = this;
            reg.ShowDialog();
        }



        private void PurchaseTurboCollage_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ASTextHandler._RegisterWebpage);
        }


        private void Preferences_Click(object sender, RoutedEventArgs e)
        {

            CustomSizesWindow sizesWindow = new CustomSizesWindow();
            sizesWindow.Owner = this;
            sizesWindow.ShowDialog();

        }

        private void AboutTurboCollage_Click(object sender, RoutedEventArgs e)
        {
            MainWindow3 aboutTurboCollage = new MainWindow3();
            aboutTurboCollage.Owner = this;
            aboutTurboCollage.ShowDialog();
        }

        /// <summary>
        /// Executes when the main window is loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DrawingHelper.LogMessage("Main window loaded");

            // Only the first-time unregistered status shows the purchase button and opens the
            // activation dialog; every other status hides the button.
            if (LicenseManager.GetLicenseStatus() == CodeLevel.NOTREGISTERED_FIRSTTIME)
            {
                this.purchaseButton.Visibility = Visibility.Visible;
                ActivationWindow reg = new ActivationWindow();
                reg.Owner = this;
                reg.ShowDialog();
            }
            else
            {
                this.purchaseButton.Visibility = Visibility.Hidden;
            }

            string canStartUpNormally = LicenseManager.StartOrValidateTrial();

            // The stored flag is read under the key ASConstants._ArgWindowTitle; while it is
            // false, the getting-started dialog opens on every load.
            bool hideGettingStarted = EncryptedSettingsStore.GetBool(ASConstants._ArgWindowTitle);

            if (!hideGettingStarted)
            {
                GettingStartedWindow gettingStarted = new GettingStartedWindow();
                gettingStarted.Owner = this;
                gettingStarted.ShowDialog();
            }

            if (this.tipsDialog != null)
            {
                // tipsShown keeps the tips dialog to one showing per window instance, even if
                // Loaded fires again.
                if (!this.tipsShown)
                {
                    DrawingHelper.LogMessage("Showing tips dialog");
                    this.tipsDialog.Owner = this;
                    this.tipsDialog.ShowDialog();
                    this.tipsShown = true;
                }
            }
            // ShowDialog blocks, so this runs only after every dialog opened above has closed.
            ClosePlaceholderGraphics(false);
        }

        public void ShowWarningBox()
        {
            string caption = "TurboMosaic";
            string message = "This operation cannot be performed right now.";
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public void ShowInfoBox()
        {
            string caption = "TurboMosaic";
            string message = "The operation has completed.";
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public void UpdateCollage(bool recordUndo, bool throttle, string reason)
        {
            DrawingHelper.LogMessage("Collage updated: " + reason);
            // Any new edit starts a new branch of history, so states that could have been redone
            // no longer apply.
            redoSnapshots.Clear();

            bool becameModified = false;
            // becameModified is true only on the unmodified-to-modified transition, so
            // ShowVersionInfo runs once per transition rather than on every edit.
            if (!collage.IsDragging)
            {
                becameModified = true;
            }
            collage.IsDragging = true;
            if (becameModified)
            {
                ShowVersionInfo();
            }

            if (recordUndo && collage != null)
            {
                TimeSpan sinceLastSnapshot = DateTime.Now.Subtract(lastSnapshotTime);
                // With throttle set, a snapshot is taken only if more than a second has passed
                // since the last one. For example, with the last snapshot at 10.0 s, calls at 10.4
                // s and 10.9 s are skipped and a call at 11.2 s records. lastSnapshotTime moves
                // only when a snapshot is actually taken.
                if (!throttle || sinceLastSnapshot.TotalSeconds > 1.0)
                {
                    lastSnapshotTime = DateTime.Now;
                    ImageContext snapshot = CaptureSnapshot();
                    int maxSnapshots = 20;
                    // At 20 entries, the oldest snapshot (index 0) is dropped before the add, so
                    // the count stays at 20.
                    if (undoSnapshots.Count == maxSnapshots)
                    {
                        undoSnapshots.RemoveAt(0);
                    }
                    undoSnapshots.Add(snapshot);
                }
            }

            DrawingHelper.LogMessage(string.Format("Undo snapshots: {0}", undoSnapshots.Count));
            DrawingHelper.LogMessage(string.Format("Redo snapshots: {0}", redoSnapshots.Count));
            UpdateUndoRedoMenus();
        }

        /// <summary>
        /// The collage state is serialized to JSON and stored in the FilePath field. The image
        /// cache is copied into a new dictionary, so later adds or removes in the live cache don't
        /// change the snapshot, though the BitmapImage objects themselves are shared. Returns null
        /// when there is no collage.
        /// </summary>
        private ImageContext CaptureSnapshot()
        {
            if (collage != null)
            {
                ImageContext snapshot = new ImageContext();
                string state = collage.ToJson(false);
                snapshot.FilePath = state;

                Dictionary<string, BitmapImage> cache = new Dictionary<string, BitmapImage>();
                foreach (KeyValuePair<string, BitmapImage> entry in collage.ImageCache)
                {
                    cache.Add(entry.Key, entry.Value);
                }

                snapshot.ImageCache = cache;
                snapshot.CurrentImage = collage.CurrentImage;
                return snapshot;
            }
            return null;
        }

        public void Undo()
        {
            if (undoSnapshots.Count > 0)
            {
                // The current state goes onto the redo list first, so Redo can return to it.
                ImageContext current = CaptureSnapshot();
                redoSnapshots.Add(current);

                ImageContext snapshot = undoSnapshots[undoSnapshots.Count - 1];
                undoSnapshots.RemoveAt(undoSnapshots.Count - 1);

                // The JSON is parsed back into a dictionary. Its ASConstants._Page entry names the
                // canvas kind that CreateSource builds, and the whole dictionary is then passed to
                // LoadState.
                Dictionary<object, object> savedState = JsonConvert.DeserializeObject<Dictionary<object, object>>(snapshot.FilePath);
                string sourceName = (string)savedState[ASConstants._Page];
                CanvasBase restored = CreateSource(sourceName);
                // ActiveTool is assigned before LoadState runs on the new canvas.
                restored.ActiveTool = this;
                restored.LoadState(savedState);
                // The image cache and current image come from the snapshot object itself, not from
                // the JSON.
                restored.ImageCache = snapshot.ImageCache;
                restored.CurrentImage = snapshot.CurrentImage;
                SetCollage(restored);

                // A restored state still counts as an unsaved change, so the flag is set again and
                // the version info is refreshed.
                collage.IsDragging = true;
                ShowVersionInfo();

                DrawingHelper.LogMessage(string.Format("Undo snapshots after undo: {0}", undoSnapshots.Count));
                DrawingHelper.LogMessage(string.Format("Redo snapshots after undo: {0}", redoSnapshots.Count));
            }
            else
            {
                SystemSounds.Beep.Play();
            }
            UpdateUndoRedoMenus();
        }

        public void Redo()
        {
            if (redoSnapshots.Count > 0)
            {
                // This mirrors Undo with the two lists swapped: the current state goes onto
                // undoSnapshots, and the newest redo snapshot is restored.
                ImageContext current = CaptureSnapshot();
                undoSnapshots.Add(current);

                ImageContext snapshot = redoSnapshots[redoSnapshots.Count - 1];
                redoSnapshots.RemoveAt(redoSnapshots.Count - 1);

                Dictionary<object, object> savedState = JsonConvert.DeserializeObject<Dictionary<object, object>>(snapshot.FilePath);
                string sourceName = (string)savedState[ASConstants._Page];
                CanvasBase restored = CreateSource(sourceName);
                restored.ActiveTool = this;
                restored.LoadState(savedState);
                restored.ImageCache = snapshot.ImageCache;
                restored.CurrentImage = snapshot.CurrentImage;
                SetCollage(restored);

                // As in Undo, the restored collage is flagged as modified.
                collage.IsDragging = true;
                ShowVersionInfo();

                DrawingHelper.LogMessage(string.Format("Undo snapshots after redo: {0}", undoSnapshots.Count));
                DrawingHelper.LogMessage(string.Format("Redo snapshots after redo: {0}", redoSnapshots.Count));
            }
            else
            {
                SystemSounds.Beep.Play();
            }
            UpdateUndoRedoMenus();
        }

        public void UpdateUndoRedoMenus()
        {
            // Each menu item is enabled only while its list holds at least one snapshot.
            this.undoMenuItem.IsEnabled = undoSnapshots.Count > 0;
            this.redoMenuItem.IsEnabled = redoSnapshots.Count > 0;
        }

        private void ExportPictureArrangement_Click(object sender, RoutedEventArgs e)
        {
            CodeLevel verificationCheck = LicenseManager.GetLicenseStatus();

            // Any status other than REGISTERED makes this command do nothing, with no message.
            if (verificationCheck == CodeLevel.REGISTERED)
            {
                ArrangementWindow NoCopyItemWindow = new ArrangementWindow();
                // The dialog's text box is filled from collage.GetStatusText before it is shown.
                NoCopyItemWindow.ArrangementTextBox.Text = collage.GetStatusText();
                NoCopyItemWindow.Owner = this;
                NoCopyItemWindow.ShowDialog();
            }
        }

        private void zoomView_MouseMove(object sender, MouseEventArgs e)
        {
            // A left-button drag pans the view and returns early; any other mouse move is passed
            // to MarkMouseEventHandled instead.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                PanZoomView(e);
                return;
            }
            MarkMouseEventHandled(e);
        }
    }
}
