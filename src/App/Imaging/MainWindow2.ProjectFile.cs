/*
 * Writes the collage into a byte package and reads such a package back. It also holds helpers for
 * the format list, the file list, drag and drop and sample images. BuildPayload lays out a
 * signature, two marker bytes, a padded text header, a header hash, a hash of the collage JSON and
 * the JSON itself. OpenPackage checks stored ranges of the data in turn, then deserialises the
 * JSON into a source built by CreateSource. The files named by that source are read on a
 * BackgroundWorker: its progress updates progressLabel, and the LoadImageListState instance
 * handles its completion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// All positions and sizes come from PackedDataReader. The buffer is sized as a fixed
        /// header length plus the JSON length, and it is filled by advancing writePositionCombined
        /// after each part. Any change to the order or sizes here changes the layout that
        /// OpenPackage reads through its own stored offsets.
        /// </summary>
        public byte[] BuildPayload()
        {
            byte[] signature = DrawingHelper.HexToBytes(PackedStringReader.ReadString(11470));

            byte[] initialConfigData = collage.ToJsonBytes();

            // The JSON is hashed on its own, so the package carries a hash of the body that is
            // separate from the header hash.
            byte[] initialConfigHash = DrawingHelper.ComputeHash(initialConfigData);

            // The header text carries the JSON length as one of its formatted fields.
            string json = string.Format(PackedStringReader.ReadString(11503), initialConfigData.Length, PackedStringReader.ReadString(11512));

            string padding = PackedStringReader.ReadString(11515);
            // The substring length is the target length minus the current length, so the padded
            // header text always ends exactly at that target length. If the formatted text is
            // already longer than the target, or the padding string is too short, Substring throws
            // ArgumentOutOfRangeException.
            json = string.Concat(json, padding.Substring(PackedDataReader.ReadInt32(2060), PackedDataReader.ReadInt32(2064) - json.Length));

            byte[] plainText = ASCIIEncoding.Default.GetBytes(json);

            byte[] combinedRawBytes = new byte[PackedDataReader.ReadInt32(2068) + initialConfigData.Length];
            int writePositionCombined = PackedDataReader.ReadInt32(2072);

            Buffer.BlockCopy(signature, PackedDataReader.ReadInt32(2076), combinedRawBytes, writePositionCombined, signature.Length);
            writePositionCombined += signature.Length;
            // Two single marker bytes follow the signature, and the write position advances by a
            // stored step after each one.
            combinedRawBytes[writePositionCombined] = (byte)PackedDataReader.ReadInt32(2080);
            writePositionCombined += PackedDataReader.ReadInt32(2084);
            combinedRawBytes[writePositionCombined] = (byte)PackedDataReader.ReadInt32(2088);
            writePositionCombined += PackedDataReader.ReadInt32(2092);
            Buffer.BlockCopy(plainText, PackedDataReader.ReadInt32(2096), combinedRawBytes, writePositionCombined, plainText.Length);
            writePositionCombined += plainText.Length;
            // The position moves past a gap without writing to it, so the header hash is placed
            // after that gap.
            writePositionCombined += PackedDataReader.ReadInt32(2100);

            byte[] headerSlice = new byte[PackedDataReader.ReadInt32(2104)];
            // The slice is copied before either hash is written. Whatever range it covers is
            // therefore hashed while the hash slots still hold zeros from the new array.
            Buffer.BlockCopy(combinedRawBytes, PackedDataReader.ReadInt32(2108), headerSlice, PackedDataReader.ReadInt32(2112), PackedDataReader.ReadInt32(2116));

            byte[] headerHash = DrawingHelper.ComputeHash(headerSlice);

            Buffer.BlockCopy(headerHash, PackedDataReader.ReadInt32(2120), combinedRawBytes, writePositionCombined, headerHash.Length);
            writePositionCombined += headerHash.Length;
            Buffer.BlockCopy(initialConfigHash, PackedDataReader.ReadInt32(2124), combinedRawBytes, writePositionCombined, initialConfigHash.Length);
            writePositionCombined += initialConfigHash.Length;
            // The JSON body goes last and fills the space the buffer was sized for beyond its
            // fixed part.
            Buffer.BlockCopy(initialConfigData, PackedDataReader.ReadInt32(2128), combinedRawBytes, writePositionCombined, initialConfigData.Length);
            writePositionCombined += initialConfigData.Length;

            return combinedRawBytes;
        }

        /// <summary>
        /// Maps the stored type name to a new empty source using an ordinal, case-sensitive
        /// comparison. Any other name, including null, throws with the name appended to the
        /// message.
        /// </summary>
        private CanvasBase CreateSource(string typeName)
        {
            CanvasBase returnSource = null;
            if (String.Equals(typeName, PackedStringReader.ReadString(11070)))
            {
                returnSource = new TileGrid();
            }
            else if (String.Equals(typeName, PackedStringReader.ReadString(11079)))
            {
                returnSource = new LabelLayer();
            }
            else
            {
                throw new Exception(string.Concat(PackedStringReader.ReadString(11580), typeName));
            }

            return returnSource;
        }

        /// <summary>
        /// Rebuilds the size options from PriceTier.BuildAllTiers and then refills the combo box,
        /// so that each combo index matches the same position in collageSizeOptions.
        /// </summary>
        public void ReloadFormatList()
        {
            collageSizeOptions.Clear();
            collageSizeOptions.AddRange(PriceTier.BuildAllTiers());
            FillFormatCombo();
        }

        private void FillFormatCombo()
        {
            // The items are cleared first so that repeated calls do not append duplicates. The
            // combo holds only display text, and the tier itself stays in collageSizeOptions.
            ModeComboBox.Items.Clear();
            foreach (PriceTier instance in collageSizeOptions)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = instance.DisplayText;
                ModeComboBox.Items.Add(item);
            }
        }

        /// <summary>
        /// Each failed check below calls ShowMessage2, or shows a message box, and returns without
        /// touching collage. Only after every check passes is collage replaced and the background
        /// load started.
        /// </summary>
        public void OpenPackage(byte[] data, string fileName)
        {
            LoadImageListState instance = new LoadImageListState();
            instance.owner = this;
            instance.cacheKey = fileName;

            // Null data and arrays shorter than the stored minimum are stopped here, before any of
            // the offset reads below.
            if (data == null || data.Length < PackedDataReader.ReadInt32(2132))
            {
                ShowMessage2();
                return;
            }

            byte[] signature = DrawingHelper.HexToBytes(PackedStringReader.ReadString(11470));

            // Loading continues only when RangesDiffer returns true for the signature and the
            // stored range of data.
            if (!DrawingHelper.RangesDiffer(signature, PackedDataReader.ReadInt32(2136), signature.Length, data, PackedDataReader.ReadInt32(2140), PackedDataReader.ReadInt32(2144)))
            {
                ShowMessage2();
                return;
            }

            byte typeCode = data[PackedDataReader.ReadInt32(2148)];

            // A type code above the stored limit gets its own message box instead of ShowMessage2.
            if (typeCode > PackedDataReader.ReadInt32(2152))
            {
                MessageBox.Show(PackedStringReader.ReadString(11655), PackedStringReader.ReadString(12031), MessageBoxButton.OK);
                return;
            }

            // Recomputes a hash over one stored range of data. It is then tested with RangesDiffer
            // against another stored range, in the same way as the signature check.
            if (!DrawingHelper.RangesDiffer(data, PackedDataReader.ReadInt32(2160), PackedDataReader.ReadInt32(2164), DrawingHelper.ComputeHash(data, PackedDataReader.ReadInt32(2168), PackedDataReader.ReadInt32(2172)), PackedDataReader.ReadInt32(2176), PackedDataReader.ReadInt32(2180)))
            {
                ShowMessage2();
                return;
            }

            // The header text is split on a single separator character, and two of its fields give
            // the start and length of the JSON within data. Convert.ToInt32 throws FormatException
            // if either field is not numeric.
            string sliceOfString = ASCIIEncoding.Default.GetString(data, PackedDataReader.ReadInt32(2184), PackedDataReader.ReadInt32(2188));

            char[] separators = new char[PackedDataReader.ReadInt32(2192)];
            separators[PackedDataReader.ReadInt32(2196)] = (char)PackedDataReader.ReadInt32(2200);
            string[] jsonDataPartsSplit = sliceOfString.Split(separators);

            int grabPosition = Convert.ToInt32(jsonDataPartsSplit[PackedDataReader.ReadInt32(2204)]);
            int grabLength = Convert.ToInt32(jsonDataPartsSplit[PackedDataReader.ReadInt32(2208)]);

            // The hash of the JSON text is checked against a stored range of data before the text
            // is parsed.
            byte[] hashJSONInner = DrawingHelper.ComputeHash(data, grabPosition, grabLength);

            if (!DrawingHelper.RangesDiffer(data, PackedDataReader.ReadInt32(2212), PackedDataReader.ReadInt32(2216), hashJSONInner, PackedDataReader.ReadInt32(2220), PackedDataReader.ReadInt32(2224)))
            {
                ShowMessage2();
                return;
            }

            string jsonString = ASCIIEncoding.Default.GetString(data, grabPosition, grabLength);

            // The type entry is looked up by a string key and cast to string. A missing key throws
            // KeyNotFoundException, and a non-string value throws InvalidCastException.
            Dictionary<object, object> jsonData = JsonConvert.DeserializeObject<Dictionary<object, object>>(jsonString);
            string sourceType = (string)jsonData[PackedStringReader.ReadString(12110)];

            instance.request = CreateSource(sourceType);

            if (instance.request == null)
            {
                ShowMessage2();
                return;
            }

            // The source restores itself from the whole dictionary and gets this window as
            // ActiveTool before its Layers are handed to the worker.
            instance.request.LoadState(jsonData);
            instance.request.ActiveTool = this;

            // The loaded content stays in instance.request, while collage starts as an empty grid
            // during the background load.
            collage = new TileGrid();

            instance.sources = instance.request.Layers;
            instance.failedIndices = new List<int>();
            ShowStatusMessage(PackedStringReader.ReadString(12115));
            instance.missingFiles = new List<string>();
            instance.worker = new BackgroundWorker();
            // BackgroundWorker raises ProgressChanged only when WorkerReportsProgress is true, and
            // ReportProgress throws InvalidOperationException otherwise. This stored flag
            // therefore decides whether the handler can run.
            instance.worker.WorkerReportsProgress = (PackedDataReader.ReadInt32(2228) != 0);
            instance.worker.ProgressChanged += new ProgressChangedEventHandler(OpeningFileAddImagesWorker_ProgressChanged);
            instance.worker.DoWork += new DoWorkEventHandler(instance.ReadSources);
            instance.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(instance.OnImagesLoaded);
            // RunWorkerAsync returns at once and ReadSources runs on a pool thread. OnImagesLoaded
            // is raised through the synchronization context of the starting thread. failedIndices
            // and missingFiles are shared through the same instance.
            instance.worker.RunWorkerAsync();
        }

        private void OpeningFileAddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ProgressChanged is raised through the starting thread's context, so the label is set
            // directly with the percentage the worker reported.
            progressLabel.Content = string.Format(PackedStringReader.ReadString(12136), e.ProgressPercentage) ?? "";
        }

        public void ResetImageBrowser()
        {
            imageBrowser.InvalidateVisual();
        }

        public void ResetStatusPanel()
        {
            dragSource.InvalidateVisual();
        }

        /// <summary>
        /// Lists cache entries in layer order and skips names that are not in ImageCache. A name
        /// repeated in Layers is listed once for each occurrence.
        /// </summary>
        private void PopulateFileList()
        {
            fileListBox.Items.Clear();

            if (collage != null)
            {
                if (collage.Layers != null)
                {
                    foreach (string s in collage.Layers)
                    {
                        if (collage.ImageCache.ContainsKey(s))
                        {
                            fileListBox.Items.Add(collage.ImageCache[s]);
                        }
                    }
                }
            }
        }

        private void imageBrowser_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Passing true lets the data object convert to the file-drop format. The as cast
                // yields null for any other shape, and the check below then does nothing.
                string[] filenames = e.Data.GetData(DataFormats.FileDrop, true) as string[];
                if (filenames != null && filenames.Length > 0)
                {
                    AddImages(filenames);
                }
            }
        }

        private void addImagesButtonClickedFromToolbar(object sender, RoutedEventArgs e)
        {
            // Switches to the tab at the stored index and then runs the same handler as the in-tab
            // button.
            mainTabs.SelectedIndex = PackedDataReader.ReadInt32(2236);
            addImagesButtonClicked(sender, e);
        }

        /// <summary>
        /// Extracts a zip archive into a folder under the shared Pictures folder and adds that
        /// folder's images. Which archive and folder are used depends on the tile size combo's
        /// index before it is reset.
        /// </summary>
        private void addSampleTilePictures(object sender, SelectionChangedEventArgs e)
        {
            if (isInitializing)
            {
                return;
            }

            string applicationPath = Assembly.GetExecutingAssembly().Location;

            DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(12408), applicationPath));
            // The index is saved before the combo is reset to a stored value, and the choices
            // below use the saved value. An index that matches neither branch leaves fromPath or
            // path null, so nothing is added.
            int positionAtStart = tileSizeCombo.SelectedIndex;
            tileSizeCombo.SelectedIndex = PackedDataReader.ReadInt32(2272);

            if (applicationPath != null)
            {
                if (applicationPath.Trim().Length > PackedDataReader.ReadInt32(2276))
                {
                    // DriveInfo gives the root of the drive that holds the executable. That root
                    // is combined with a stored folder name to find the archive.
                    string volume = new DriveInfo(applicationPath).Name;
                    DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(12429), volume));

                    string volumeProgramFiles = Path.Combine(volume, PackedStringReader.ReadString(12492));

                    string fromPath = null;

                    if (positionAtStart == PackedDataReader.ReadInt32(2280))
                    {
                        fromPath = Path.Combine(volumeProgramFiles, PackedStringReader.ReadString(12533));
                    }
                    else if (positionAtStart == PackedDataReader.ReadInt32(2284))
                    {
                        fromPath = Path.Combine(volumeProgramFiles, PackedStringReader.ReadString(12620));
                    }

                    DrawingHelper.LogMessage(string.Concat(PackedStringReader.ReadString(12707), fromPath));

                    if (fromPath != null)
                    {
                        if (fromPath.Length > PackedDataReader.ReadInt32(2288))
                        {
                            String commonPictures = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures);
                            String toPath = Path.Combine(commonPictures, PackedStringReader.ReadString(12724));

                            try
                            {
                                // Every extraction error is ignored, including the IOException
                                // thrown when extracted files already exist. A repeat selection
                                // therefore still adds images from an earlier extraction if its
                                // folder exists.
                                ZipFile.ExtractToDirectory(fromPath, toPath);
                            }
                            catch (Exception) { }

                            string path = null;
                            if (positionAtStart == PackedDataReader.ReadInt32(2296))
                            {
                                path = Path.Combine(toPath, PackedStringReader.ReadString(12819));
                            }
                            else if (positionAtStart == PackedDataReader.ReadInt32(2300))
                            {
                                path = Path.Combine(toPath, PackedStringReader.ReadString(12898));
                            }

                            if (path != null)
                            {
                                if (path.Length > PackedDataReader.ReadInt32(2304))
                                {
                                    if (Directory.Exists(path))
                                    {
                                        // The folder path is put into a new array at a stored
                                        // index and handed to AddImages, which loads the images it
                                        // finds there.
                                        string[] list = new string[PackedDataReader.ReadInt32(2308)];
                                        list[PackedDataReader.ReadInt32(2312)] = path;
                                        AddImages(list);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
