/*
 * Runs the main window's background work and reacts when it finishes. The completion handlers
 * refresh the file list, canvas and view after a load, a settings read or an update check. The
 * nested context classes get their fields filled in first, and then their methods run with DoWork
 * or RunWorkerCompleted signatures. AddImagesContext and LoadImageListState load thumbnails and
 * report a running count through ReportProgress, and LoadImageListState then applies the results
 * to the window. OnSettingsLoaded expects a Dictionary<string, string> in args.Result, which is
 * the same type MosaicContext.ReadSettings stores in e.Result. Message text and numeric settings
 * come from PackedStringReader and PackedDataReader instead of literals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// Rebuilds the file list, repaints the hexagon canvas, reapplies the view state and
        /// refreshes the view before posting a status message; the worker's Result is not read.
        /// </summary>
        private void OnLoadCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            PopulateFileList();
            HexagonCanvas.InvalidateVisual();
            ApplyViewState();
            RefreshView();
            DrawingHelper.EnsureLoaded();
            ShowStatusAndCheck(PackedStringReader.ReadString(18915));
        }

        /// <summary>
        /// A null result takes the first branch, which sets the collage's IsInitialized and
        /// IsReadOnly flags from packed values and shows a status. A non-null dictionary is instead
        /// shown as a message box and the status is cleared. The canvas and view are refreshed in
        /// both cases.
        /// </summary>
        private void OnSettingsLoaded(object s, RunWorkerCompletedEventArgs args)
        {
            DrawingHelper.EnsureLoaded();
            Dictionary<string, string> settings = (Dictionary<string, string>)args.Result;
            if (settings == null)
            {
                collage.IsInitialized = PackedDataReader.ReadInt32(4520) != 0;
                collage.IsReadOnly = PackedDataReader.ReadInt32(4524) != 0;
                ShowStatusAndCheck(PackedStringReader.ReadString(18954));
            }
            else
            {
                ShowStatusAndCheck(null);
                // The text and caption are looked up by two packed keys, and the indexer throws
                // KeyNotFoundException if either key is absent.
                MessageBox.Show(this, settings[PackedStringReader.ReadString(18989)], settings[PackedStringReader.ReadString(19056)],
                    (MessageBoxButton)PackedDataReader.ReadInt32(4528), (MessageBoxImage)PackedDataReader.ReadInt32(4532));
            }
            HexagonCanvas.InvalidateVisual();
            ApplyViewState();
            RefreshView();
        }

        private void OnUpdateCheckCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            DrawingHelper.EnsureLoaded();
            // The result must be a Dictionary<string, object> holding the four packed keys below
            // with matching value types, or the indexer or the casts throw.
            Dictionary<string, object> results = (Dictionary<string, object>)args.Result;
            string version = (string)results[PackedStringReader.ReadString(19119)];
            bool handled = (bool)results[PackedStringReader.ReadString(19136)];
            bool openPage = (bool)results[PackedStringReader.ReadString(19159)];
            string pageUrl = (string)results[PackedStringReader.ReadString(19174)];

            // When handled is true the status is set and the page is opened only if openPage is
            // true. Otherwise the status is cleared and openPage picks which of two message boxes
            // appears. Both boxes append detail after a packed separator when detail is not null.
            if (handled)
            {
                ShowStatusAndCheck(PackedStringReader.ReadString(19191));
                if (openPage)
                    Process.Start(pageUrl);
            }
            else
            {
                ShowStatusAndCheck(null);
                if (!openPage)
                {
                    MessageBox.Show(PackedStringReader.ReadString(19234) + (detail != null ? PackedStringReader.ReadString(19430) + detail : ""),
                        PackedStringReader.ReadString(19495), (MessageBoxButton)PackedDataReader.ReadInt32(4536), (MessageBoxImage)PackedDataReader.ReadInt32(4540));
                }
                else
                {
                    MessageBox.Show(PackedStringReader.ReadString(19552) + (detail != null ? PackedStringReader.ReadString(19430) + detail : ""),
                        PackedStringReader.ReadString(19802), (MessageBoxButton)PackedDataReader.ReadInt32(4544), (MessageBoxImage)PackedDataReader.ReadInt32(4548));
                }
            }
            DrawingHelper.EnsureLoaded();
        }

        /// <summary>
        /// Holds a static shared Instance and a static WorkHandler slot; OnDoWork only blocks the
        /// calling thread for a packed number of milliseconds.
        /// </summary>
        internal sealed class DelegateCache
        {
            public static DoWorkEventHandler WorkHandler;
            public static readonly DelegateCache Instance = new DelegateCache();

            internal void OnDoWork(object sender, DoWorkEventArgs e)
            {
                Thread.Sleep(PackedDataReader.ReadInt32(18416));
            }
        }

        /// <summary>
        /// The caller sets paths, worker and owner before LoadImages runs; LoadImages reads all
        /// three.
        /// </summary>
        private sealed class AddImagesContext
        {
            public string[] paths;
            public BackgroundWorker worker;
            public MainWindow2 owner;

            /// <summary>
            /// Each path is either a directory, whose top-level files are taken without recursing,
            /// or a single file, and paths that are neither are skipped. A null or empty array
            /// still reaches ReloadCaches with an empty list and dictionary.
            /// </summary>
            internal void LoadImages(object sender, DoWorkEventArgs e)
            {
                ArrayList added = new ArrayList();
                Dictionary<string, BitmapImage> thumbnails = new Dictionary<string, BitmapImage>();
                if (paths != null && paths.Length != 0)
                {
                    foreach (string path in paths)
                    {
                        if (Directory.Exists(path))
                        {
                            foreach (string file in Directory.GetFiles(path))
                            {
                                // The index is the existing layer count plus the files added so
                                // far; with 3 layers and 2 files added, the next file is passed 5.
                                BitmapImage thumbnail = owner.LoadThumbnail(file, owner.collage.Layers.Count + added.Count);
                                // Checking added first keeps thumbnails.Add from throwing on a
                                // duplicate key, so a file named twice is kept once, though
                                // LoadThumbnail still runs for it.
                                if (thumbnail != null && !added.Contains(file))
                                {
                                    added.Add(file);
                                    thumbnails.Add(file, thumbnail);
                                }
                                // Once the count passes the packed threshold, progress is reported
                                // after every file that follows, even one that was skipped.
                                if (added.Count > PackedDataReader.ReadInt32(18428))
                                    worker.ReportProgress(added.Count);
                            }
                        }
                        else if (File.Exists(path))
                        {
                            BitmapImage thumbnail = owner.LoadThumbnail(path, owner.collage.Layers.Count + added.Count);
                            if (thumbnail != null && !added.Contains(path))
                            {
                                added.Add(path);
                                thumbnails.Add(path, thumbnail);
                            }
                            if (added.Count > PackedDataReader.ReadInt32(18436))
                                worker.ReportProgress(added.Count);
                        }
                    }
                }
                owner.collage.ReloadCaches(added, thumbnails, null);
            }
        }

        /// <summary>
        /// ReadSources fills failedIndices and missingFiles and OnImagesLoaded reads them, so both
        /// lists must exist before the worker starts.
        /// </summary>
        private sealed class LoadImageListState
        {
            public ArrayList sources;
            public CanvasBase request;
            public ArrayList failedIndices;
            public List<string> missingFiles;
            public BackgroundWorker worker;
            public string cacheKey;
            public MainWindow2 owner;

            internal void ReadSources(object sender, DoWorkEventArgs e)
            {
                int loaded = PackedDataReader.ReadInt32(18444);
                // The start index, the step and the loaded counter's start are all packed values,
                // so not every source is necessarily visited.
                for (int index = PackedDataReader.ReadInt32(18448); index < sources.Count; index += PackedDataReader.ReadInt32(18460))
                {
                    string path = (string)sources[index];
                    BitmapImage thumbnail = owner.LoadThumbnail(path, request.Layers.Count);
                    if (thumbnail != null)
                    {
                        loaded += PackedDataReader.ReadInt32(18452);
                        // The indexer overwrites any thumbnail already cached for the same path.
                        request.ImageCache[path] = thumbnail;
                    }
                    else
                    {
                        failedIndices.Add(index);
                        missingFiles.Add(path);
                    }
                    if (loaded > PackedDataReader.ReadInt32(18456))
                        worker.ReportProgress(loaded);
                }
            }

            internal void OnImagesLoaded(object sender, RunWorkerCompletedEventArgs e)
            {
                DrawingHelper.EnsureLoaded();
                owner.ShowStatusAndCheck(PackedStringReader.ReadString(31045));
                bool showMissing = PackedDataReader.ReadInt32(18464) != 0;
                // When failures pass a packed threshold, the collage is updated and the failed
                // source indices are handed to the request's page window.
                if (failedIndices.Count > PackedDataReader.ReadInt32(18468))
                {
                    showMissing = PackedDataReader.ReadInt32(18472) != 0;
                    owner.UpdateCollage(PackedDataReader.ReadInt32(18476) != 0, PackedDataReader.ReadInt32(18480) != 0, PackedStringReader.ReadString(31072));
                    request.UpdatePageWindow(failedIndices);
                }

                // The request's main image is loaded on its own. If that fails, the path joins the
                // missing list and both ImagePath and CurrentImage are cleared so no stale image
                // remains.
                if (request.ImagePath != null)
                {
                    BitmapImage image = DrawingHelper.LoadImage(request.ImagePath, PackedDataReader.ReadInt32(18484) != 0, PackedDataReader.ReadInt32(18488));
                    if (image != null)
                    {
                        request.CurrentImage = image;
                        owner.ResetImageBrowser();
                    }
                    else
                    {
                        missingFiles.Add(request.ImagePath);
                        showMissing = PackedDataReader.ReadInt32(18492) != 0;
                        owner.UpdateCollage(PackedDataReader.ReadInt32(18496) != 0, PackedDataReader.ReadInt32(18500) != 0, PackedStringReader.ReadString(31077));
                        request.ImagePath = null;
                        request.CurrentImage = null;
                    }
                }

                // Missing paths are sorted with the default string comparison and joined with a
                // packed separator into a new CopyTextWindow. The dialog is shown modally only if
                // the window is loaded and tipsShown is false.
                if (showMissing)
                {
                    missingFiles.Sort();
                    StringBuilder text = new StringBuilder();
                    foreach (string file in missingFiles)
                    {
                        text.Append(file);
                        text.Append(PackedStringReader.ReadString(8752));
                    }
                    owner.tipsDialog = new CopyTextWindow();
                    owner.tipsDialog.SourceTextBox.Text = text.ToString();
                    if (owner.IsLoaded && !owner.tipsShown)
                    {
                        DrawingHelper.LogMessage(PackedStringReader.ReadString(31082));
                        owner.tipsDialog.Owner = owner;
                        owner.tipsDialog.ShowDialog();
                        owner.tipsShown = PackedDataReader.ReadInt32(18504) != 0;
                    }
                    request.IsDragging = PackedDataReader.ReadInt32(18508) != 0;
                }

                // A width, height or generation outside its packed bounds shows a message and
                // returns early. In that case no tier is built, no canvas settings are applied and
                // appcastUrl is left unchanged.
                if (request.MosaicWidth < PackedDataReader.ReadInt32(18512) || request.MosaicWidth > PackedDataReader.ReadInt32(18516)
                    || request.MosaicHeight < PackedDataReader.ReadInt32(18520) || request.MosaicHeight > PackedDataReader.ReadInt32(18524)
                    || request.Generation < PackedDataReader.ReadInt32(18528) || request.Generation > PackedDataReader.ReadInt32(18532))
                {
                    owner.ShowMessage2();
                    return;
                }

                // The tier is built from the request's size and generation, and the owner then
                // applies it, the canvas settings and cacheKey as appcastUrl.
                PriceTier tier = new PriceTier(request.MosaicWidth, request.MosaicHeight, (ChoiceKind)PackedDataReader.ReadInt32(18536),
                    request.Generation, PackedDataReader.ReadInt32(18540) != 0, null);
                owner.HandleSetupRequest(tier);
                owner.ApplyCanvasSettings(request);
                owner.appcastUrl = cacheKey;
                owner.ShowVersionInfo();
                DrawingHelper.EnsureLoaded();
            }
        }

        private sealed class MosaicContext
        {
            public BackgroundWorker worker;
            public MainWindow2 owner;

            /// <summary>
            /// The dictionary set as e.Result becomes RunWorkerCompletedEventArgs.Result in the
            /// worker's completion handler.
            /// </summary>
            internal void ReadSettings(object sender, DoWorkEventArgs e)
            {
                Dictionary<string, string> metadata = owner.collage.ReadMetadata(worker);
                e.Result = metadata;
            }
        }

        private sealed partial class ImagePathState
        {
            public string path;
            public MainWindow2 owner;
        }
    }
}
