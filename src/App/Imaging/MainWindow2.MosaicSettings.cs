/*
 * Event handlers of the main window that edit the current collage: removing images, switching the
 * collage type, stepping grid spacing, reacting to sliders and size choices, and starting mosaic
 * generation on a background worker. Most handlers return at once while isInitializing is set.
 * State-changing handlers first call UpdateCollage with two flags and a message read from packed
 * data, then change the collage, redraw HexagonCanvas and, for structural changes, call
 * ApplyViewState before RefreshView. Switching the type builds a new CanvasBase, carries the old
 * collage's state and caches over, and installs it through changeCollage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Imaging
{
	public partial class MainWindow2 : Window
	{
		/// <summary>
		/// Collects the index of every layer whose cached image is the same object as a selected
		/// list entry, then hands the list to OnImagesAdded. The test is a reference comparison on
		/// object, so only entries that are the ImageCache objects themselves match; several layers
		/// sharing one cached image all match.
		/// </summary>
		private void removeImageButtonClicked(object sender, RoutedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			ArrayList indexesToRemove = new ArrayList();

			for (var i = 0; i < fileListBox.SelectedItems.Count; ++i)
			{
				for (var j = 0; j < collage.Layers.Count; ++j)
				{
					// Layers holds string keys into ImageCache, hence the cast before the lookup.
					if (fileListBox.SelectedItems[i] == collage.ImageCache[(string)collage.Layers[j]])
					{
						indexesToRemove.Add(j);
					}
				}
			}

			OnImagesAdded(indexesToRemove);
		}

		private void imageBrowser_KeyDown(object sender, KeyEventArgs e)
		{
			DrawingHelper.LogMessage("Key pressed in image browser: " + e);
			// Both Delete and Back remove the selection, but only Back is marked handled, so
			// Delete keeps routing to other handlers.
			if (e.Key == Key.Delete || e.Key == Key.Back)
			{
				// Sender and args are not read by the remove handler, so passing this and null is
				// enough.
				removeImageButtonClicked(this, null);
				e.Handled = e.Key == Key.Back;
			}
		}

		/// <summary>
		/// Maps the SizeComboBox index to a collage kind: 0 gives a TileGrid, 1 to 4 give a
		/// LabelLayer with UpperLeft, MiddleLeft, LowerLeft or Center. When the current collage
		/// already has the matching Alignment string and, for a LabelLayer, the same Alignment2,
		/// the method returns without rebuilding; any other index also returns.
		/// </summary>
		private void changeCollageType(object sender, SelectionChangedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			CanvasBase newCollage;
			switch (SizeComboBox.SelectedIndex)
			{
				case 0:
					if (!string.Equals(collage.Alignment, PackedStringReader.ReadString(11070)))
					{
						UpdateCollage(PackedDataReader.ReadInt32(2340) != 0, PackedDataReader.ReadInt32(2344) != 0, PackedStringReader.ReadString(13018));
						newCollage = new TileGrid();
					}
					else
					{
						return;
					}
					break;
				case 1:
					// The else-if branch casts collage to LabelLayer, so it relies on a matching
					// Alignment string meaning the current collage is a LabelLayer; otherwise the
					// cast throws InvalidCastException.
					if (!string.Equals(collage.Alignment, PackedStringReader.ReadString(11079)))
					{
						UpdateCollage(PackedDataReader.ReadInt32(2352) != 0, PackedDataReader.ReadInt32(2356) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.UpperLeft;
					}
					else if (((LabelLayer)collage).Alignment2 != Level.UpperLeft)
					{
						UpdateCollage(PackedDataReader.ReadInt32(2364) != 0, PackedDataReader.ReadInt32(2368) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.UpperLeft;
					}
					else
					{
						return;
					}
					break;
				case 2:
					if (!string.Equals(collage.Alignment, PackedStringReader.ReadString(11079)))
					{
						UpdateCollage(PackedDataReader.ReadInt32(2380) != 0, PackedDataReader.ReadInt32(2384) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.MiddleLeft;
					}
					else if (((LabelLayer)collage).Alignment2 != Level.MiddleLeft)
					{
						UpdateCollage(PackedDataReader.ReadInt32(2396) != 0, PackedDataReader.ReadInt32(2400) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.MiddleLeft;
					}
					else
					{
						return;
					}
					break;
				case 3:
					if (!string.Equals(collage.Alignment, PackedStringReader.ReadString(11079)))
					{
						UpdateCollage(PackedDataReader.ReadInt32(2412) != 0, PackedDataReader.ReadInt32(2416) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.LowerLeft;
					}
					else if (((LabelLayer)collage).Alignment2 != Level.LowerLeft)
					{
						UpdateCollage(PackedDataReader.ReadInt32(2428) != 0, PackedDataReader.ReadInt32(2432) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.LowerLeft;
					}
					else
					{
						return;
					}
					break;
				case 4:
					if (!string.Equals(collage.Alignment, PackedStringReader.ReadString(11079)))
					{
						UpdateCollage(PackedDataReader.ReadInt32(2444) != 0, PackedDataReader.ReadInt32(2448) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.Center;
					}
					else if (((LabelLayer)collage).Alignment2 != Level.Center)
					{
						UpdateCollage(PackedDataReader.ReadInt32(2460) != 0, PackedDataReader.ReadInt32(2464) != 0, PackedStringReader.ReadString(13018));
						newCollage = new LabelLayer();
						((LabelLayer)newCollage).Alignment2 = Level.Center;
					}
					else
					{
						return;
					}
					break;
				default:
					return;
			}
			// CopyFrom carries the old collage's state over first, then ReloadCaches hands over
			// its layers, image cache and named items, all before edit mode is set and collage is
			// replaced.
			newCollage.CopyFrom(collage);
			newCollage.ReloadCaches(collage.Layers, collage.ImageCache, collage.NamedItems);
			newCollage.SetEditMode(PackedDataReader.ReadInt32(2472) != 0);
			changeCollage(newCollage);
		}

        /// <summary>
        /// Makes newCollage current and rebuilds everything bound to it: file list, option
        /// visibility, view state, status panel, canvas and image browser.
        /// </summary>
        private void changeCollage(CanvasBase newCollage)
        {
            newCollage.ActiveTool = this;
            collage = newCollage;
            PopulateFileList();
            UpdateOptionsVisibility();
            ApplyViewState();
            RefreshView();
            ResetStatusPanel();
            HexagonCanvas.InvalidateVisual();
            ResetImageBrowser();
        }

		private void todo(object sender, RoutedEventArgs e)
		{
		}

        private void cropSelectedImage(object sender, RoutedEventArgs e)
        {
            if (isInitializing)
            {
                return;
            }
            // Only collages whose Alignment equals one of these two packed strings reset their
            // view; others ignore the click.
            if (string.Equals(collage.Alignment, PackedStringReader.ReadString(11070)) || string.Equals(collage.Alignment, PackedStringReader.ReadString(11079)))
            {
                collage.ResetView();
            }
        }

		/// <summary>
		/// ReadSettings runs on a BackgroundWorker; progress reports go to
		/// GenerateMosaicWorker_ProgressChanged and completion to OnSettingsLoaded, which
		/// BackgroundWorker raises on the UI thread when started from it.
		/// </summary>
		private void generateMosaicLayout(object sender, RoutedEventArgs e)
		{
			MosaicContext context = new MosaicContext();
			context.owner = this;
			if (isInitializing)
			{
				return;
			}
			UpdateCollage(PackedDataReader.ReadInt32(2476) != 0, PackedDataReader.ReadInt32(2480) != 0, PackedStringReader.ReadString(13053));
			ShowStatusMessage(PackedStringReader.ReadString(13094));
			// The context keeps both owner and worker so ReadSettings can reach the window and
			// report progress.
			context.worker = new BackgroundWorker();

			context.worker.WorkerReportsProgress = PackedDataReader.ReadInt32(2484) != 0;
			context.worker.DoWork += new DoWorkEventHandler(context.ReadSettings);

			context.worker.ProgressChanged += new ProgressChangedEventHandler(
				GenerateMosaicWorker_ProgressChanged);

			context.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnSettingsLoaded);

			context.worker.RunWorkerAsync();
		}

		private void GenerateMosaicWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// A report of 42 shows the packed prefix followed by "42%".
			progressLabel.Content = PackedStringReader.ReadString(13195) + e.ProgressPercentage + "%";
		}

		private void changeBackgroundImageCalledFromToolbar(object sender, RoutedEventArgs e)
		{
			// Differs from the direct handler only by selecting tab 0 first.
			this.mainTabs.SelectedIndex = 0;
            changeBackgroundImage(sender, e);
		}

		private void cropMainPhoto(object sender, RoutedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			collage.Render();
		}

		private void changeCellColorization(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (isInitializing)
			{
				return;
			}
			UpdateCollage(PackedDataReader.ReadInt32(2532) != 0, PackedDataReader.ReadInt32(2536) != 0, "Changing cell colorization");
			collage.Delay = ZoomSlider.Value;
			HexagonCanvas.InvalidateVisual();
		}

		private void changeMainPhotoOverlay(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			if (isInitializing)
			{
				return;
			}
			UpdateCollage(PackedDataReader.ReadInt32(2540) != 0, PackedDataReader.ReadInt32(2544) != 0, PackedStringReader.ReadString(13368));
			collage.Scale = SizeSlider.Value;
			HexagonCanvas.InvalidateVisual();
		}

		private void increaseDuplicateSpacing(object sender, RoutedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			UpdateCollage(PackedDataReader.ReadInt32(2580) != 0, PackedDataReader.ReadInt32(2584) != 0, "Increase duplicate spacing");
			// Grows in steps of 10 with no upper bound; SaveState runs before the views redraw.
			collage.GridSpacing += 10;
			collage.SaveState();
			ResetStatusPanel();
			HexagonCanvas.InvalidateVisual();
			ApplyViewState();
			RefreshView();
		}

		private void decreaseDuplicateSpacing(object sender, RoutedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			UpdateCollage(PackedDataReader.ReadInt32(2592) != 0, PackedDataReader.ReadInt32(2596) != 0, "Decrease duplicate spacing");
			// Clamped at zero: a spacing of 5 becomes -5 and then 0, so GridSpacing never goes
			// negative here.
			int spacing = collage.GridSpacing - 10;
			if (spacing < 0)
			{
				spacing = 0;
			}
			collage.GridSpacing = spacing;
			collage.SaveState();
			ResetStatusPanel();
			HexagonCanvas.InvalidateVisual();
			ApplyViewState();
			RefreshView();
		}

		private void changeCollageSize(object sender, SelectionChangedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			// -1 means no selection, and indexing collageSizeOptions with it would throw.
			if (ModeComboBox.SelectedIndex == -1)
			{
				return;
			}
			PriceTier item = (PriceTier)collageSizeOptions[ModeComboBox.SelectedIndex];
			// A custom tier opens the size dialog instead of being applied.
			if (item.isCustom)
			{
				ShowCustomSizeDialog();
				return; // nothing will change yet, so no updateView necessary
			}
			ApplyCollageSize(item);
		}

		private void setCustomSize(object sender, RoutedEventArgs e)
		{
			if (isInitializing)
			{
				return;
			}
			ShowCustomSizeDialog();
		}

		private void ShowCustomSizeDialog()
		{
			// The dialog starts from the current width, height and Generation; views refresh only
			// when ShowDialog returns true, so cancel or close (false or null) leaves them as they
			// are.
			MainWindow dialog = new MainWindow(collage.MosaicWidth, collage.MosaicHeight, collage.Generation);
			dialog.Owner = this;
			bool? result = dialog.ShowDialog();
			if (result == true)
			{
				ApplyViewState();
				RefreshView();
			}
		}

		/// <summary>
		/// Applies a preset tier through ApplyRange, then rebuilds the image browser and views;
		/// unlike changeCollageSize it does no isInitializing check.
		/// </summary>
		public void ApplyCollageSize(PriceTier size)
		{
			UpdateCollage(PackedDataReader.ReadInt32(2660) != 0, PackedDataReader.ReadInt32(2664) != 0, PackedStringReader.ReadString(13636));
			collage.ApplyRange(size);
			ResetImageBrowser();
			HexagonCanvas.InvalidateVisual();
			ResetStatusPanel();
			ApplyViewState();
			RefreshView();
		}
	}
}
