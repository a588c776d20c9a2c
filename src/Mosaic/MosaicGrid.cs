/*
 * Lays out a mosaic as a uniform grid of cells, fills each cell with a tile picture whose colours
 * best match that part of the main picture, draws the result, and lets the user swap tiles by
 * dragging. GenerateMosaic drives the fill. AnalyseBackgroundImage builds FillOrder and a target
 * ColorPalette per cell, AnalyseLibraryImages builds one palette per tile picture, and then each
 * cell in FillOrder takes a close match not already used inside the duplicate-spacing window.
 * Cells, palettes and the placement map all share the CellKey form, and cell geometry depends on
 * RowCount and AspectRatio, so SetAspectPreset and SetRowCount reset the mosaic after changing
 * either. HitTest and DrawTiles ignore cells until MosaicCells is filled and NeedsGeneration is
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mosaic
{
	internal class MosaicGrid : MosaicEffectBase
	{
		/// <summary>
		/// Target number of cells that RecalculateLayout aims for when it is not asked to keep the
		/// current count.
		/// </summary>
		public const int DefaultCellCount = 6000;

		/// <summary>
		/// Width of one cell divided by its height. Row height comes from the canvas height and
		/// RowCount, and column width is this ratio times the row height, so the canvas width never
		/// enters the cell size.
		/// </summary>
		public double AspectRatio;

		/// <summary>
		/// Starts at 2 by 2, but RecalculateLayout(false) immediately replaces that with a layout
		/// of at least DefaultCellCount cells at a square ratio.
		/// </summary>
		public MosaicGrid()
		{
			this.LayoutType = "grid";
			this.RowCount = 2;
			this.ColumnCount = 2;
			this.AspectRatio = 1.0;
			this.RecalculateLayout(false);
		}

		/// <summary>
		/// Maps a preset index to a fixed ratio: 0 is 1, 1 is 4/3, 2 is ThumbnailRatio, 3 is 3/2, 4
		/// is 2/3, 5 is 16/9 and 6 is 9/16. Any other index keeps the current ratio, yet the mosaic
		/// is still reset and the grid still rebuilt for DefaultCellCount cells, because cell shape
		/// decides how many columns fit.
		/// </summary>
		public void SetAspectPreset(int preset)
		{
			if (preset == 0)
			{
				this.AspectRatio = 1.0;
			}
			else if (preset == 1)
			{
				this.AspectRatio = 1.3333333333333333;
			}
			else if (preset == 2)
			{
				this.AspectRatio = ThumbnailRatio;
			}
			else if (preset == 3)
			{
				this.AspectRatio = 1.5;
			}
			else if (preset == 4)
			{
				this.AspectRatio = 0.6666666666666666;
			}
			else if (preset == 5)
			{
				this.AspectRatio = 1.7777777777777777;
			}
			else if (preset == 6)
			{
				this.AspectRatio = 0.5625;
			}
			this.ResetMosaic();
			this.RecalculateLayout(false);
		}

		/// <summary>
		/// Returns the CellKey of the first cell, scanning row by row, whose on-screen bounds
		/// contain the point, or -1 when nothing was hit or the mosaic has not been generated.
		/// Cells without a picture are never hit, so clicks on them behave like clicks on empty
		/// space.
		/// </summary>
		public override int HitTest(Point point, double width, double height)
		{
			double margin = this.ComputeCellMargin(width, height);
			if (this.MosaicCells.Count > 0 && !this.NeedsGeneration)
			{
				for (int i = 0; i < this.RowCount; i++)
				{
					for (int j = 0; j < this.ColumnCount; j++)
					{
						int key = MosaicGrid.CellKey(i, j);
						if (this.MosaicCells.ContainsKey(key))
						{
							PageSettings cell = this.MosaicCells[key];
							if (cell != null && !cell.HasNoPath())
							{
								// Uses the screen variant of GetCellBounds, which is slightly
								// enlarged, so a point on the seam between two tiles can hit
								// either one and the earlier key in scan order wins.
								Rect rect = this.GetCellBounds(i, j, margin, width, height, false);
								if (rect.Contains(point))
								{
									return key;
								}
							}
						}
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Adds the aspect ratio under the "cwbh" key after the base data, which LoadSaveData reads
		/// back.
		/// </summary>
		public override Dictionary<object, object> FillSaveData(Dictionary<object, object> data, bool excludeSelection)
		{
			base.FillSaveData(data, excludeSelection);
			data.Add("cwbh", this.AspectRatio);
			return data;
		}

		public override void LoadSaveData(Dictionary<object, object> data)
		{
			// Data without the "cwbh" entry leaves AspectRatio unchanged rather than resetting it.
			base.LoadSaveData(data);
			if (data.ContainsKey("cwbh"))
			{
				this.AspectRatio = Convert.ToDouble(data["cwbh"]);
			}
		}

		/// <summary>
		/// Cells must be ExtendedPageSettings, because DrawTiles, ExportArrangement, the mouse
		/// handlers and RefreshCellScore cast every stored cell to that type.
		/// </summary>
		public override PageSettings CreateCell()
		{
			return new ExtendedPageSettings();
		}

		/// <summary>
		/// True only for a row in 0..RowCount-1 and a column in 0..ColumnCount-1. The neighbour
		/// searches rely on it to drop positions past the grid edge.
		/// </summary>
		private bool IsInBounds(int row, int column)
		{
			return 0 <= row && row < this.RowCount && 0 <= column && column < this.ColumnCount;
		}

		private static int CellKey(int row, int column)
		{
			// Keys stay decodable by RowOf and ColumnOf only while column < MaxPixelCount. Every
			// dictionary here (MosaicCells, CellPalettes, placed, ListedCells) uses this
			// key form.
			return row * MosaicGrid.MaxPixelCount + column;
		}

		/// <summary>
		/// Integer division undoes CellKey, giving the row back as long as the column stayed below
		/// MaxPixelCount.
		/// </summary>
		private static int RowOf(int key)
		{
			return key / MosaicGrid.MaxPixelCount;
		}

		/// <summary>
		/// The remainder undoes CellKey, giving the column back as long as the column stayed below
		/// MaxPixelCount.
		/// </summary>
		private static int ColumnOf(int key)
		{
			return key % MosaicGrid.MaxPixelCount;
		}

		/// <summary>
		/// Draws one-pixel lines in a colour that contrasts with the background, only for on-screen
		/// display. With height 600, 10 rows and ratio 1.5 the rows are 60 apart and the columns 90
		/// apart. RowCount + 1 horizontal and ColumnCount + 1 vertical lines are drawn, and each
		/// runs one pixel past both edges so the border lines are not clipped.
		/// </summary>
		public override void DrawGridLines(ContainerVisual container, double width, double height, bool forExport)
		{
			if (!forExport)
			{
				DrawingVisual drawingVisual = new DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					double rowHeight = height / (double)this.RowCount;
					double columnWidth = this.AspectRatio * rowHeight;
					Color color = GeometryHelpers.GetContrastColor(this.BackgroundColor);
					Pen pen = new Pen(new SolidColorBrush(color), 1.0);
					for (int i = 0; i <= this.RowCount; i++)
					{
						drawingContext.DrawLine(pen, new Point(-1.0, rowHeight * (double)i), new Point(width + 1.0, rowHeight * (double)i));
					}
					for (int j = 0; j <= this.ColumnCount; j++)
					{
						drawingContext.DrawLine(pen, new Point(columnWidth * (double)j, -1.0), new Point(columnWidth * (double)j, height + 1.0));
					}
				}
				container.Children.Add(drawingVisual);
			}
		}

		/// <summary>
		/// Renders every placed picture into one DrawingVisual, then, while a tile is being
		/// dragged, a translucent copy of it following the mouse. The visibleTop and visibleHeight
		/// band limits drawing to visible rows, with one pixel of slack at each end. During export,
		/// progress is reported within the range that starts at progressStart and spans
		/// progressRange.
		/// </summary>
		public override void DrawTiles(ContainerVisual container, double width, double height, double visibleTop, double visibleHeight, bool forExport, BackgroundWorker worker, double progressStart, double progressRange)
		{
			if (this.RowCount != 0)
			{
				if (this.ColumnCount != 0)
				{
					Rect selectedBounds = default(Rect);
					DrawingVisual drawingVisual = new DrawingVisual();
					using (DrawingContext drawingContext = drawingVisual.RenderOpen())
					{
						// Corner radius and inset are fixed at zero here, so tiles fill their cell
						// bounds with square corners.
						double cornerRadius = 0.0;
						double margin = this.ComputeCellMargin(width, height);
						double inset = 0.0;
						double opacity = 1.0;
						if (this.MosaicCells.Count > 0 && !this.NeedsGeneration)
						{
							// Groups cell keys by picture path so every cell that shows the same
							// picture is drawn one after another. Drawing order only matters where
							// the enlarged screen bounds of neighbours overlap.
							Dictionary<string, List<int>> cellsByImage = new Dictionary<string, List<int>>();
							for (int i = 0; i < this.RowCount; i++)
							{
								for (int j = 0; j < this.ColumnCount; j++)
								{
									int key = MosaicGrid.CellKey(i, j);
									if (this.MosaicCells.ContainsKey(key))
									{
										PageSettings cell = this.MosaicCells[key];
										if (cell != null && !cell.HasNoPath())
										{
											if (!cellsByImage.ContainsKey(cell.PagePath))
											{
												cellsByImage[cell.PagePath] = new List<int>();
											}
											cellsByImage[cell.PagePath].Add(key);
										}
									}
								}
							}
							int drawnCount = 0;
							foreach (KeyValuePair<string, List<int>> entry in cellsByImage)
							{
								List<int> keys = entry.Value;
								foreach (int key in keys)
								{
									drawnCount++;
									// Reports progress once every 1 + Count/100 cells, so about a
									// hundred times per export: with 6000 cells it reports at
									// every 61st drawn cell.
									if (worker != null && forExport && drawnCount % (1 + this.MosaicCells.Count / 100) == 0)
									{
										worker.ReportProgress((int)(progressStart + progressRange * ((double)drawnCount * 1.0 / (double)this.MosaicCells.Count)));
									}
									int row = MosaicGrid.RowOf(key);
									int column = MosaicGrid.ColumnOf(key);
									if (this.MosaicCells.ContainsKey(key))
									{
										ExtendedPageSettings tile = (ExtendedPageSettings)this.MosaicCells[key];
										Rect bounds = this.GetCellBounds(row, column, margin, width, height, forExport);
										// Skips cells whose bounds lie completely above or below
										// the visible band.
										bool isVisible = bounds.Y + bounds.Height >= visibleTop - 1.0 && bounds.Y <= visibleTop + visibleHeight + 1.0;
										if (isVisible)
										{
											Rect tileRect = default(Rect);
											if (!tile.HasNoPath())
											{
												// On screen, the selected tile is left out while it
												// is being moved or resized. During export every
												// tile is drawn.
												if ((this.SelectedCellIndex != key || (this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage)) || forExport)
												{
													tileRect = GeometryHelpers.InsetRect(bounds, inset, inset);
													TransformGroup transformGroup = new TransformGroup();
													if (tile.IsMirrored)
													{
														// The matrix flips x and moves the origin to the
														// tile's right edge, so an image drawn in 0..Width
														// lands from right to left inside the same
														// rectangle.
														transformGroup.Children.Add(new MatrixTransform(-1.0, 0.0, 0.0, 1.0, tileRect.X + tileRect.Width, tileRect.Y));
													}
													else
													{
														transformGroup.Children.Add(new TranslateTransform(tileRect.X, tileRect.Y));
													}
													drawingContext.PushTransform(transformGroup);
													ImageCropRegion crop = null;
													if (this.ImageCrops.ContainsKey(tile.PagePath))
													{
														crop = this.ImageCrops[tile.PagePath];
													}
													// The image is drawn at the origin inside the pushed
													// transform. Pop must follow so the flip or offset
													// does not leak into the next tile.
													this.DrawMainImage(drawingContext, tile.PagePath, forExport, false, new Rect(0.0, 0.0, tileRect.Width, tileRect.Height), crop, opacity, cornerRadius - inset);
													drawingContext.Pop();
													if (!forExport && this.SelectedCellIndex == key)
													{
														// Records the selected tile's rectangle for the drag
														// preview drawn after the loop.
														selectedBounds = bounds;
														// The wider white outline is drawn first and the
														// narrower blue one over it, so the selection shows
														// on both dark and light pictures.
														drawingContext.DrawRoundedRectangle(null, new Pen(Brushes.White, 2.5), tileRect, cornerRadius, cornerRadius);
														drawingContext.DrawRoundedRectangle(null, new Pen(Brushes.Blue, 1.5), tileRect, cornerRadius, cornerRadius);
													}
													if (tile.PaletteDistances != null)
													{
														ColorPalette target = this.CellPalettes[key];
														// Tint strength grows with score component 0 and
														// CellColorization and is capped at ThumbnailRatio.
														// The tint colour is the cell's target colour.
														double overlayAlpha = 4.0 * this.CellColorization * (tile.PaletteDistances[0] / ScaleConstant);
														if (overlayAlpha > ThumbnailRatio)
														{
															overlayAlpha = ThumbnailRatio;
														}
														// The channel values of the target palette and the
														// alpha are fractions, scaled by 255 into bytes.
														drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb((byte)(255.0 * overlayAlpha), (byte)(255.0 * target.Red), (byte)(255.0 * target.Green), (byte)(255.0 * target.Blue))), null, tileRect);
													}
												}
											}
										}
									}
								}
							}
						}
					}
					if (forExport)
					{
						// Runs only once the export drawing is finished.
						GeometryHelpers.ReleaseRenderResources();
					}
					container.Children.Add(drawingVisual);
					if (this.SelectedCellIndex >= 0 && !forExport)
					{
						ExtendedPageSettings selectedCell = (ExtendedPageSettings)this.MosaicCells[this.SelectedCellIndex];
						if (this.IsDragging && (this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage) && !selectedCell.HasNoPath())
						{
							// Places the preview at the selected tile's recorded rectangle, moved
							// by how far the mouse has travelled since the button went down.
							Rect dragRect = new Rect(selectedBounds.X + (this.CurrentMousePoint.X - this.MouseDownPoint.X), selectedBounds.Y + (this.CurrentMousePoint.Y - this.MouseDownPoint.Y), selectedBounds.Width, selectedBounds.Height);
							ImageCropRegion selectedCrop = null;
							if (this.ImageCrops.ContainsKey(selectedCell.PagePath))
							{
								selectedCrop = this.ImageCrops[selectedCell.PagePath];
							}
							// Drawn as its own visual at opacity 0.7 on top of the tiles, so the
							// tile underneath stays visible.
							this.DrawMainImageToVisualWithOpacity(container, selectedCell.PagePath, forExport, false, dragRect, selectedCrop, 0.7);
						}
					}
				}
			}
		}

		public override string ExportArrangement()
		{
			if (this.NeedsGeneration)
			{
				return "//Please generate the mosaic before you export the picture arrangement.";
			}
			StringBuilder stringBuilder = new StringBuilder(50000);
			stringBuilder.Append("//Comma-separated picture arrangement\n");
			stringBuilder.Append("//Rows are numbered starting from 1, where 1 is the topmost row\n");
			stringBuilder.Append("//Columns are numbered starting from 1, where 1 is the leftmost column\n");
			stringBuilder.Append("//Each row in the arrangement below is of the format - Row/Column,Image Path,Image Name\n");
			for (int i = 0; i < this.RowCount; i++)
			{
				for (int j = 0; j < this.ColumnCount; j++)
				{
					int key = MosaicGrid.CellKey(i, j);
					if (this.MosaicCells.ContainsKey(key))
					{
						ExtendedPageSettings cell = (ExtendedPageSettings)this.MosaicCells[key];
						stringBuilder.Append(string.Concat(new object[]
						{
							"R",
							i + 1,
							"/C",
							j + 1,
							",",
							cell.PagePath,
							",",
							Path.GetFileName(cell.PagePath),
							"\n"
						}));
					}
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Starts again at 10 rows and adds one row at a time until the grid holds at least the
		/// target number of cells. With a square mosaic and ratio 1, r rows give r columns, so the
		/// default target of 6000 ends at 78 rows (77² is 5929, 78² is 6084). With keepCellCount
		/// the target is the current count, but rows still restart at 10, so the count can grow and
		/// can never go below the 10-row layout.
		/// </summary>
		public override void RecalculateLayout(bool keepCellCount)
		{
			int targetCount = MosaicGrid.DefaultCellCount;
			if (keepCellCount)
			{
				targetCount = this.RowCount * this.ColumnCount;
			}
			this.RowCount = 10;
			this.UpdateColumnCount();
			while (this.RowCount * this.ColumnCount < targetCount)
			{
				this.RowCount++;
				this.UpdateColumnCount();
			}
		}

		/// <summary>
		/// Sets ColumnCount to the number of columns needed to cover the mosaic width, rounding up.
		/// With MosaicWidth 1200, MosaicHeight 800, 10 rows and ratio 1.5, rows are 80 high and
		/// columns 120 wide, which gives 10 columns; at ratio 1 it gives 15. Rounding up means the
		/// last column can reach past the right edge.
		/// </summary>
		public void UpdateColumnCount()
		{
			double rowHeight = (double)this.MosaicHeight / (double)this.RowCount;
			double columnWidth = this.AspectRatio * rowHeight;
			this.ColumnCount = (int)Math.Ceiling((double)this.MosaicWidth / columnWidth);
		}

		/// <summary>
		/// Compares ColumnCount with the number of whole columns that fit, which is the floor
		/// rather than the ceiling that UpdateColumnCount uses. For 1200 by 800 at 10 rows and
		/// ratio 1.5 both give 10 and the result is false. For a width of 1250 UpdateColumnCount
		/// gives 11 while the floor is 10, so the result is true.
		/// </summary>
		public bool ColumnCountIsStale()
		{
			double rowHeight = (double)this.MosaicHeight / (double)this.RowCount;
			double columnWidth = this.AspectRatio * rowHeight;
			return this.ColumnCount != (int)Math.Floor((double)this.MosaicWidth / columnWidth);
		}

		/// <summary>
		/// Counts of zero or less are ignored. Otherwise the selection is cleared before the grid
		/// changes, because the selected key would point at a different cell afterwards.
		/// </summary>
		public void SetRowCount(int rowCount)
		{
			if (rowCount > 0)
			{
				this.ClearSelection();
				this.RowCount = rowCount;
				this.UpdateColumnCount();
				// Adds rows until UpdateColumnCount gives at least one column.
				while (this.ColumnCount <= 0)
				{
					this.RowCount++;
					this.UpdateColumnCount();
				}
				this.ResetMosaic();
			}
		}

		/// <summary>
		/// Returns half of CellSpacing times the shorter side of a cell. With height 800, 10 rows
		/// and ratio 1.5, cells are 120 by 80, so a spacing of 0.1 gives 8 and a margin of 4.
		/// </summary>
		public double ComputeCellMargin(double width, double height)
		{
			double rowHeight = height / (double)this.RowCount;
			double columnWidth = this.AspectRatio * rowHeight;
			double smallerSide = (columnWidth < rowHeight) ? (columnWidth * this.CellSpacing) : (rowHeight * this.CellSpacing);
			return smallerSide * 0.5;
		}

		/// <summary>
		/// Computes the tile rectangle of a cell inside its grid slot. The horizontal margin is the
		/// given margin and the vertical margin is that margin divided by AspectRatio. With 120 by
		/// 80 slots, margin 4 and ratio 1.5, cell (1, 2) starts at x 244 and y about 82.67, and is
		/// 112 wide and about 74.67 high before scaling.
		/// </summary>
		public Rect GetCellBounds(int row, int column, double margin, double width, double height, bool forExport)
		{
			double rowHeight = height / (double)this.RowCount;
			double columnWidth = this.AspectRatio * rowHeight;
			// On screen, width and height grow by 0.1% so neighbouring tiles overlap a little.
			// Export uses the exact size.
			double scale = 1.001;
			if (forExport)
			{
				scale = 1.0;
			}
			double verticalMargin = margin / this.AspectRatio;
			Rect result = new Rect((double)column * columnWidth + margin, (double)row * rowHeight + verticalMargin, (columnWidth - 2.0 * margin) * scale, (rowHeight - 2.0 * verticalMargin) * scale);
			if (forExport)
			{
				// For export, the origin is rounded down and the size rounded up to whole pixels,
				// so adjacent tiles share or overlap pixel edges.
				result = new Rect(Math.Floor((double)column * columnWidth + margin), Math.Floor((double)row * rowHeight + verticalMargin), Math.Ceiling(columnWidth - 2.0 * margin), Math.Ceiling(rowHeight - 2.0 * verticalMargin));
			}
			return result;
		}

		/// <summary>
		/// Returns false when imageName is already placed in another cell of the spacing by spacing
		/// window around (row, column), and true otherwise. The window starts spacing/2 before the
		/// cell, so for the odd spacing that GenerateMosaic passes it is centred: a spacing of 3
		/// checks rows and columns one either side. Positions outside the grid and the cell itself
		/// are not checked. Names are compared with string.Equals, so the match is exact and
		/// case-sensitive.
		/// </summary>
		public bool IsUniqueNeighbour(string imageName, int row, int column, Dictionary<int, string> placed, int spacing)
		{
			int firstRow = row - spacing / 2;
			int firstColumn = column - spacing / 2;
			bool result = true;
			for (int i = firstRow; i < firstRow + spacing; i++)
			{
				for (int j = firstColumn; j < firstColumn + spacing; j++)
				{
					if (this.IsInBounds(i, j))
					{
						if (i != row || j != column)
						{
							if (placed.ContainsKey(MosaicGrid.CellKey(i, j)))
							{
								string placedName = placed[MosaicGrid.CellKey(i, j)];
								if (imageName.Equals(placedName))
								{
									result = false;
									return result;
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Collects up to 100 picture names near the target luminance that pass IsUniqueNeighbour.
		/// The search starts at the index FindInsertIndex returns for the luminance and walks
		/// outward. Each step takes whichever of the next lower and next upper name has a palette
		/// luminance closer to the target, and ties go upward. Once one end of the list is used up,
		/// only the other side is taken. Every name it looks at must have an entry in
		/// ImagePalettes.
		/// </summary>
		private List<string> FindCandidates(List<string> sortedNames, double luminance, Dictionary<int, string> placed, int row, int column, int spacing)
		{
			int start = base.FindInsertIndex(luminance, sortedNames, 0, sortedNames.Count);
			int maxCandidates = 100;
			List<string> candidates = new List<string>();
			string name = sortedNames[start];
			if (this.IsUniqueNeighbour(name, row, column, placed, spacing))
			{
				candidates.Add(name);
			}
			int lower = start - 1;
			int upper = start + 1;
			// Ends either at 100 accepted names or when both ends of the list are used up, so it
			// can return fewer, or none.
			while (candidates.Count < maxCandidates && (lower >= 0 || upper < sortedNames.Count))
			{
				if (lower < 0)
				{
					string upperName = sortedNames[upper];
					if (this.IsUniqueNeighbour(upperName, row, column, placed, spacing))
					{
						candidates.Add(upperName);
					}
					upper++;
				}
				else if (upper >= sortedNames.Count)
				{
					string lowerName = sortedNames[lower];
					if (this.IsUniqueNeighbour(lowerName, row, column, placed, spacing))
					{
						candidates.Add(lowerName);
					}
					lower--;
				}
				else
				{
					ColorPalette lowerPalette = this.ImagePalettes[sortedNames[lower]];
					ColorPalette upperPalette = this.ImagePalettes[sortedNames[upper]];
					if (Math.Abs(lowerPalette.Luminance() - luminance) < Math.Abs(upperPalette.Luminance() - luminance))
					{
						string lowerName = sortedNames[lower];
						if (this.IsUniqueNeighbour(lowerName, row, column, placed, spacing))
						{
							candidates.Add(lowerName);
						}
						lower--;
					}
					else
					{
						string upperName = sortedNames[upper];
						if (this.IsUniqueNeighbour(upperName, row, column, placed, spacing))
						{
							candidates.Add(upperName);
						}
						upper++;
					}
				}
			}
			return candidates;
		}

		/// <summary>
		/// Returns null on success, or a dictionary with a title and a message under the
		/// GENERATE_MOSAIC_ERROR keys when the main picture is missing or there are too few tile
		/// pictures or positions. The worker must not be null, since progress is reported
		/// unconditionally: 5 at the start, 5 to 30 during background analysis, 30 to 40 for the
		/// tile pictures, 40 to 90 for placement and 90 to 100 for the use-all-pictures pass.
		/// </summary>
		public override Dictionary<string, string> GenerateMosaic(BackgroundWorker worker)
		{
			if (this.BackgroundImage == null)
			{
				Dictionary<string, string> errors = new Dictionary<string, string>();
				errors["GENERATE_MOSAIC_ERROR_TITLE_KEY"] = "No Main Picture";
				errors["GENERATE_MOSAIC_ERROR_MESSAGE_KEY"] = "Please add a Main Picture.";
				return errors;
			}
			// Number of finalists per cell that the refinement below compares.
			int candidateCount = 6;
			// A DuplicateSpacing of 2 gives a 5 by 5 window, which needs 25 different pictures,
			// capped at the number of positions in the grid.
			int spacing = 2 * this.DuplicateSpacing + 1;
			int requiredPictures = spacing * spacing;
			int positionCount = this.RowCount * this.ColumnCount;
			GeometryHelpers.Log("maxPossibleNumberOfPositionsToFill: " + positionCount);
			if (requiredPictures > positionCount)
			{
				requiredPictures = positionCount;
			}
			if (this.ImageNames.Count < requiredPictures)
			{
				return new Dictionary<string, string>
				{
					{
						"GENERATE_MOSAIC_ERROR_TITLE_KEY",
						"Add Tile Pictures or Reduce Duplicate Spacing."
					},
					{
						"GENERATE_MOSAIC_ERROR_MESSAGE_KEY",
						string.Concat(new object[]
						{
							"Need atleast ",
							requiredPictures,
							" Tile Pictures for a Duplicate Spacing of ",
							this.DuplicateSpacing,
							".\n\nYou have added ",
							this.ImageNames.Count,
							" Tile Pictures."
						})
					}
				};
			}
			// Using every picture at least once needs at least one position per picture.
			if (this.UseAllPictures && positionCount < this.ImageNames.Count)
			{
				return new Dictionary<string, string>
				{
					{
						"GENERATE_MOSAIC_ERROR_TITLE_KEY",
						"Increase the number of rows or columns."
					},
					{
						"GENERATE_MOSAIC_ERROR_MESSAGE_KEY",
						string.Concat(new object[]
						{
							"Your mosaic of ",
							this.RowCount,
							" rows and ",
							this.ColumnCount,
							" columns has ",
							positionCount,
							" positions to fill, while you have added ",
							this.ImageNames.Count,
							" tile pictures.\n\nIf you're looking to use each tile picture at least once, please increase the number of rows or columns."
						})
					}
				};
			}
			// Previous cells are dropped only after all checks have passed, so a refused
			// generation keeps the existing mosaic.
			this.ClearSelection();
			this.MosaicCells.Clear();
			worker.ReportProgress(5);
			// Background analysis must come first. It rebuilds FillOrder and
			// CellPalettes, which the placement loop reads.
			this.AnalyseBackgroundImage(worker);
			GeometryHelpers.CollectGarbage();
			GeometryHelpers.Log("analyseBackgroundImage done");
			this.AnalyseLibraryImages(worker);
			GeometryHelpers.CollectGarbage();
			GeometryHelpers.Log("analyseLibraryImages done");
			// placed maps each filled cell key to its picture name. It is the record
			// IsUniqueNeighbour checks, and it always matches the names stored in MosaicCells.
			Dictionary<int, string> placed = new Dictionary<int, string>(this.RowCount * this.ColumnCount);
			List<string> sortedNames = base.GetSortedImageNames();
			// Cells are filled in FillOrder: edge cells from the strictest pass first,
			// then outward rings. Earlier cells get first pick of pictures and restrict their
			// later neighbours through placed.
			foreach (int key in this.FillOrder)
			{
				int row = MosaicGrid.RowOf(key);
				int column = MosaicGrid.ColumnOf(key);
				ColorPalette target = this.CellPalettes[key];
				List<string> candidates = this.FindCandidates(sortedNames, target.Luminance(), placed, row, column, spacing);
				List<string> bestCandidates = new List<string>();
				HashSet<int> taken = new HashSet<int>();
				// Narrows the luminance candidates to the six, or fewer, with the smallest overall
				// DistanceTo the cell's target palette, in increasing distance.
				while (bestCandidates.Count < candidateCount)
				{
					double bestDistance = 100000000.0;
					int bestIndex = -1;
					for (int i = 0; i < candidates.Count; i++)
					{
						if (!taken.Contains(i) && this.IsUniqueNeighbour(candidates[i], row, column, placed, spacing))
						{
							ColorPalette palette = this.ImagePalettes[candidates[i]];
							double distance = palette.DistanceTo(target);
							if (distance < bestDistance)
							{
								bestDistance = distance;
								bestIndex = i;
							}
						}
					}
					if (bestIndex == -1)
					{
						GeometryHelpers.Log("Breaking out of find possible images loop.");
						break;
					}
					taken.Add(bestIndex);
					bestCandidates.Add(candidates[bestIndex]);
				}
				// Quadrant and ramp wins are counted against the closest finalist.
				// bestCandidates[0] must exist, so at least one candidate is needed for every
				// cell.
				double[] bestScores = target.ComponentDistances(this.ImagePalettes[bestCandidates[0]]);
				string bestName = bestCandidates[0];
				bool mirrored = false;
				// Baselines for the comparison: a contender replaces the current best only if it
				// beats the current best scores on more than 2 of the 4 quadrant components,
				// indices 1 to 4, or on more than 6 of the 9 ramp components, indices 5 to 13.
				// Each win raises the matching bar, so after a winner with 3 quadrant wins the
				// next contender needs 4.
				int bestQuadrantWins = 2;
				int bestRampWins = 6;
				foreach (string candidate in bestCandidates)
				{
					// With AllowCellMirroring the permuted palette is also tried. Choosing it sets
					// IsMirrored, which DrawTiles renders flipped horizontally and
					// RefreshCellScore permutes again.
					int variants = (!this.AllowCellMirroring) ? 1 : 2;
					for (int j = 0; j < variants; j++)
					{
						ColorPalette palette = this.ImagePalettes[candidate];
						if (j == 1)
						{
							palette = palette.Permuted();
						}
						double[] scores = target.ComponentDistances(palette);
						int quadrantWins = 0;
						for (int k = 1; k < 5; k++)
						{
							if (scores[k] < bestScores[k])
							{
								quadrantWins++;
							}
						}
						int rampWins = 0;
						for (int l = 5; l < 14; l++)
						{
							if (scores[l] < bestScores[l])
							{
								rampWins++;
							}
						}
						if (quadrantWins > bestQuadrantWins || rampWins > bestRampWins)
						{
							bestScores = scores;
							bestName = candidate;
							mirrored = (j == 1);
							if (quadrantWins > bestQuadrantWins)
							{
								bestQuadrantWins = quadrantWins;
							}
							if (rampWins > bestRampWins)
							{
								bestRampWins = rampWins;
							}
						}
					}
				}
				// Stores the scores of the chosen picture, or of its mirrored palette, for the
				// colour overlay that DrawTiles draws.
				this.MosaicCells[key] = new ExtendedPageSettings(bestName)
				{
					PaletteDistances = bestScores,
					IsMirrored = mirrored
				};
				placed[key] = bestName;
				// Scales progress from 40 to 90 by the share of grid cells filled so far.
				worker.ReportProgress((int)Math.Floor(40.0 + 50.0 * ((double)this.MosaicCells.Count * 1.0 / (double)(this.RowCount * this.ColumnCount))));
			}
			// Swaps pictures that were never placed into cells whose picture already appears
			// elsewhere, so every picture is shown at least once. IsUniqueNeighbour is not checked
			// in this pass.
			if (this.UseAllPictures)
			{
				HashSet<string> usedNames = new HashSet<string>();
				foreach (int usedKey in this.FillOrder)
				{
					usedNames.Add(placed[usedKey]);
				}
				HashSet<string> unusedNames = new HashSet<string>();
				foreach (string imageName in this.ImageNames)
				{
					if (!usedNames.Contains(imageName))
					{
						unusedNames.Add(imageName);
					}
				}
				GeometryHelpers.Log(string.Concat(new object[]
				{
					"Before use all pictures step, Total Pictures:",
					this.ImageNames.Count,
					" Used Pictures:",
					usedNames.Count,
					" Unused pictures:",
					unusedNames.Count
				}));
				if (unusedNames.Count > 0)
				{
					Dictionary<string, int> useCounts = new Dictionary<string, int>();
					// duplicateKeys lists every cell whose picture already appeared earlier in
					// FillOrder. The first use of each picture is never listed, so
					// overwriting these cells cannot leave a used picture unused.
					List<int> duplicateKeys = new List<int>();
					foreach (int cellKey in this.FillOrder)
					{
						string placedName = placed[cellKey];
						if (useCounts.ContainsKey(placedName))
						{
							useCounts[placedName] = 1 + useCounts[placedName];
							duplicateKeys.Add(cellKey);
						}
						else
						{
							useCounts[placedName] = 1;
						}
					}
					// Runs only when there are enough duplicate cells to give every unused picture
					// its own cell. Otherwise nothing is replaced.
					if (duplicateKeys.Count >= unusedNames.Count)
					{
						int replacedCount = 0;
						HashSet<int> replacedKeys = new HashSet<int>();
						foreach (string unusedName in unusedNames)
						{
							ColorPalette source = this.ImagePalettes[unusedName];
							List<int> candidateKeys = new List<int>();
							HashSet<int> takenIndices = new HashSet<int>();
							// For this picture, picks up to six duplicate cells with the smallest
							// palette distance. Cells already given to another unused picture are
							// excluded through replacedKeys.
							while (candidateKeys.Count < candidateCount)
							{
								double bestDistance = 100000000.0;
								int bestIndex = -1;
								for (int m = 0; m < duplicateKeys.Count; m++)
								{
									int candidateKey = duplicateKeys[m];
									if (!takenIndices.Contains(m) && !replacedKeys.Contains(candidateKey))
									{
										ColorPalette cellPalette = this.CellPalettes[candidateKey];
										double distance = source.DistanceTo(cellPalette);
										if (distance < bestDistance)
										{
											bestDistance = distance;
											bestIndex = m;
										}
									}
								}
								if (bestIndex == -1)
								{
									GeometryHelpers.Log("Breaking out of find possible images loop.");
									break;
								}
								takenIndices.Add(bestIndex);
								candidateKeys.Add(duplicateKeys[bestIndex]);
							}
							// Uses the same baseline and ratchet rule as the first placement, with
							// the cell palette permuted for the mirrored variant instead of the
							// picture palette.
							double[] bestScores = source.ComponentDistances(this.CellPalettes[candidateKeys[0]]);
							int keyToBeReplaced = candidateKeys[0];
							bool mirrored = false;
							int bestQuadrantWins = 2;
							int bestRampWins = 6;
							int candidateIndex = 0;
							int usedCandidateIndex = 0;
							foreach (int candidateKey in candidateKeys)
							{
								int variants = (!this.AllowCellMirroring) ? 1 : 2;
								for (int n = 0; n < variants; n++)
								{
									ColorPalette cellPalette = this.CellPalettes[candidateKey];
									if (n == 1)
									{
										cellPalette = cellPalette.Permuted();
									}
									double[] scores = cellPalette.ComponentDistances(source);
									int quadrantWins = 0;
									for (int q = 1; q < 5; q++)
									{
										if (scores[q] < bestScores[q])
										{
											quadrantWins++;
										}
									}
									int rampWins = 0;
									for (int r = 5; r < 14; r++)
									{
										if (scores[r] < bestScores[r])
										{
											rampWins++;
										}
									}
									if (quadrantWins > bestQuadrantWins || rampWins > bestRampWins)
									{
										bestScores = scores;
										keyToBeReplaced = candidateKey;
										mirrored = (n == 1);
										usedCandidateIndex = candidateIndex;
										if (quadrantWins > bestQuadrantWins)
										{
											bestQuadrantWins = quadrantWins;
										}
										if (rampWins > bestRampWins)
										{
											bestRampWins = rampWins;
										}
									}
								}
								candidateIndex++;
							}
							string mirrorText = mirrored ? "mirror" : "no mirror";
							GeometryHelpers.Log(string.Concat(new object[]
							{
								"cid used:",
								usedCandidateIndex,
								mirrorText,
								" row:",
								MosaicGrid.RowOf(keyToBeReplaced),
								" column:",
								MosaicGrid.ColumnOf(keyToBeReplaced)
							}));
							this.MosaicCells[keyToBeReplaced] = new ExtendedPageSettings(unusedName)
							{
								PaletteDistances = bestScores,
								IsMirrored = mirrored
							};
							// Marking the cell as replaced keeps later unused pictures from
							// overwriting it, and updating placed keeps the final count below
							// correct.
							placed[keyToBeReplaced] = unusedName;
							replacedKeys.Add(keyToBeReplaced);
							replacedCount++;
							worker.ReportProgress((int)Math.Floor(90.0 + 10.0 * ((double)replacedCount * 1.0 / (double)unusedNames.Count)));
						}
					}
				}
			}
			// Counts used and unused pictures from placed only to log them. The method succeeds
			// whether or not some pictures are still unused.
			HashSet<string> finalUsedNames = new HashSet<string>();
			foreach (int finalKey in this.FillOrder)
			{
				finalUsedNames.Add(placed[finalKey]);
			}
			HashSet<string> finalUnusedNames = new HashSet<string>();
			foreach (string finalName in this.ImageNames)
			{
				if (!finalUsedNames.Contains(finalName))
				{
					finalUnusedNames.Add(finalName);
				}
			}
			GeometryHelpers.Log(string.Concat(new object[]
			{
				"In the end, Total Pictures:",
				this.ImageNames.Count,
				" Used Pictures:",
				finalUsedNames.Count,
				" Unused pictures:",
				finalUnusedNames.Count
			}));
			return null;
		}

		/// <summary>
		/// Builds FillOrder, ListedCells and CellPalettes from a bitmap of the main picture, then
		/// leaves the bitmap for GC. FillOrder ends up holding every cell key exactly once.
		/// </summary>
		private void AnalyseBackgroundImage(BackgroundWorker worker)
		{
			this.FillOrder = new List<int>(this.RowCount * this.ColumnCount);
			this.ListedCells = new Dictionary<int, bool>(this.RowCount * this.ColumnCount);
			RenderTargetBitmap bitmap = this.RenderToBitmap(1000);
			if (this.AllowEditing)
			{
				// Six Canny passes with upper thresholds 240, 200, 160, 120, 80 and 40, and each
				// lower threshold 5 below. A cell is listed in the first pass that finds an edge
				// pixel in it, so FillOrder runs from strongest edges to weakest.
				int passes = 6;
				for (int pass = 0; pass < passes; pass++)
				{
					// Gives the pass thresholds: pass 0 gives 240 and 235, and pass 5 gives 40 and
					// 35.
					double upperThreshold = (double)(240 - pass * 40);
					double lowerThreshold = upperThreshold - 5.0;
					CannyEdgeDetector detector = new CannyEdgeDetector(bitmap, (float)upperThreshold, (float)lowerThreshold, 5, 1f);
					for (int row = 0; row < this.RowCount; row++)
					{
						for (int column = 0; column < this.ColumnCount; column++)
						{
							int key = MosaicGrid.CellKey(row, column);
							// ListedCells acts as the set of cells already listed, so no cell
							// is added twice.
							if (!this.ListedCells.ContainsKey(key))
							{
								// Maps the cell to detector pixels with the same proportions as
								// the grid. With an image 1000 high, 10 rows and ratio 1.5, cell
								// (2, 3) covers x 450 to 599 and y 200 to 299.
								double cellHeight = (double)detector.ImageHeight * 1.0 / (double)this.RowCount;
								double cellWidth = this.AspectRatio * cellHeight;
								int left = (int)Math.Floor((double)column * cellWidth);
								int top = (int)Math.Floor((double)row * cellHeight);
								int right = (int)Math.Floor((double)(column + 1) * cellWidth);
								int bottom = (int)Math.Floor((double)(row + 1) * cellHeight);
								bool hasEdge = false;
								for (int x = left; x < right; x++)
								{
									for (int y = top; y < bottom; y++)
									{
										// The range check drops pixels of columns that reach past
										// the image width, because ColumnCount is rounded up. A
										// value of 255 in the edge map marks an edge pixel.
										if (x >= 0 && x < detector.ImageWidth && y >= 0 && y < detector.ImageHeight && detector.edgeMap[x, y] == 255)
										{
											hasEdge = true;
											break;
										}
									}
									if (hasEdge)
									{
										break;
									}
								}
								if (hasEdge)
								{
									this.ListedCells[key] = true;
									this.FillOrder.Add(key);
								}
							}
						}
					}
					// Reports 5 to 20 across the six passes.
					worker.ReportProgress((int)Math.Floor(5.0 + 15.0 * ((double)pass * 1.0 / (double)passes)));
				}
			}
			GeometryHelpers.Log("cells alloted as per edge detection: " + this.FillOrder.Count);
			// With editing off, or when no pass finds an edge, the cell at the grid centre seeds
			// the fill. For 5 rows and 8 columns that is row 2, column 4.
			if (this.FillOrder.Count <= 0)
			{
				int centerKey = MosaicGrid.CellKey(this.RowCount / 2, this.ColumnCount / 2);
				this.ListedCells[centerKey] = true;
				this.FillOrder.Add(centerKey);
			}
			// Each round collects every unlisted cell among the eight neighbours of every listed
			// cell and appends them all, so the listed area grows by one ring per round. From a
			// lone centre cell in a 5 by 5 grid, round one adds 8 cells and round two adds 16.
			// Every round rescans the whole FillOrder, and the order within a round follows the
			// HashSet.
			while (this.FillOrder.Count < this.RowCount * this.ColumnCount)
			{
				HashSet<int> neighbours = new HashSet<int>();
				foreach (int cellKey in this.FillOrder)
				{
					int row = MosaicGrid.RowOf(cellKey);
					int column = MosaicGrid.ColumnOf(cellKey);
					int neighbourRow = row - 1;
					int neighbourColumn = column - 1;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row - 1;
					neighbourColumn = column;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row - 1;
					neighbourColumn = column + 1;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row;
					neighbourColumn = column - 1;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row;
					neighbourColumn = column + 1;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row + 1;
					neighbourColumn = column - 1;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row + 1;
					neighbourColumn = column;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
					neighbourRow = row + 1;
					neighbourColumn = column + 1;
					if (this.IsInBounds(neighbourRow, neighbourColumn) && !this.ListedCells.ContainsKey(MosaicGrid.CellKey(neighbourRow, neighbourColumn)))
					{
						neighbours.Add(MosaicGrid.CellKey(neighbourRow, neighbourColumn));
					}
				}
				// Cells are marked listed only after the round's scan, so a cell found in this
				// round cannot pull in its own neighbours until the next round.
				foreach (int newKey in neighbours)
				{
					this.ListedCells[newKey] = true;
					this.FillOrder.Add(newKey);
				}
			}
			byte[] pixels = GeometryHelpers.GetPixelBytes(bitmap);
			double rowHeight = (double)bitmap.PixelHeight / (double)this.RowCount;
			double columnWidth = this.AspectRatio * rowHeight;
			for (int row = 0; row < this.RowCount; row++)
			{
				for (int column = 0; column < this.ColumnCount; column++)
				{
					// Samples each cell's rectangle of the rendered main picture at its grid
					// proportions, with the pixel positions rounded down.
					ColorPalette palette = this.ComputeColorPalette(pixels, (int)((double)column * columnWidth), (int)((double)row * rowHeight), (int)columnWidth, (int)rowHeight, this.AspectRatio, false, bitmap.PixelWidth, bitmap.PixelHeight, null);
					int key = MosaicGrid.CellKey(row, column);
					// Keeps CellPalettes in line with the current grid per key. It is not cleared
					// as a whole, so keys from a larger earlier grid can remain.
					if (palette != null)
					{
						this.CellPalettes[key] = palette;
					}
					else if (this.CellPalettes.ContainsKey(key))
					{
						this.CellPalettes.Remove(key);
					}
					// Reports 20 to 30 as cell palettes are filled.
					worker.ReportProgress((int)Math.Floor(20.0 + 10.0 * ((double)this.CellPalettes.Count * 1.0 / (double)(this.RowCount * this.ColumnCount))));
				}
			}
		}

		/// <summary>
		/// Rebuilds ImagePalettes from scratch, one palette per distinct picture name. Each palette
		/// covers the picture's saved crop or, without one, a centred crop to AspectRatio, so a
		/// picture is judged by what its tile will show.
		/// </summary>
		private void AnalyseLibraryImages(BackgroundWorker worker)
		{
			this.ImagePalettes = new Dictionary<string, ColorPalette>();
			for (int i = 0; i < this.ImageNames.Count; i++)
			{
				string imageName = (string)this.ImageNames[i];
				if (!this.ImagePalettes.ContainsKey(imageName))
				{
					BitmapImage bitmapImage = this.GetImage(imageName, false, -1);
					RenderTargetBitmap renderTargetBitmap = GeometryHelpers.ToRenderTargetBitmap(bitmapImage);
					byte[] pixels = GeometryHelpers.GetPixelBytes(renderTargetBitmap);
					ImageCropRegion crop = null;
					if (this.ImageCrops.ContainsKey(imageName))
					{
						crop = this.ImageCrops[imageName];
					}
					ColorPalette palette = this.ComputeColorPalette(pixels, 0, 0, 0, 0, this.AspectRatio, true, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight, crop);
					if (palette != null)
					{
						this.ImagePalettes[imageName] = palette;
					}
				}
				// Reports 30 to 40 by picture index, including names that were skipped as repeats.
				worker.ReportProgress((int)Math.Floor(30.0 + 10.0 * ((double)i * 1.0 / (double)this.ImageNames.Count)));
			}
		}

		/// <summary>
		/// Averages the pixels of a rectangle into a ColorPalette: an overall colour and alpha,
		/// four quadrant colours and nine colours from a 3 by 3 split. With cropToAspect the given
		/// rectangle is ignored and computed from the picture instead. Pixels outside the bitmap
		/// are skipped.
		/// </summary>
		private ColorPalette ComputeColorPalette(byte[] pixels, int left, int top, int width, int height, double aspectRatio, bool cropToAspect, int pixelWidth, int pixelHeight, ImageCropRegion crop)
		{
			ColorPalette palette = new ColorPalette();
			if (cropToAspect)
			{
				if (crop != null)
				{
					Size imageSize = new Size((double)pixelWidth, (double)pixelHeight);
					// A saved crop is turned into pixels against a reference frame 1000 high with
					// the tile's proportions.
					Rect cropRect = MosaicEditorBase.ComputeCropRect(imageSize, new Size(1000.0 * aspectRatio, 1000.0), crop);
					left = (int)cropRect.X;
					top = (int)cropRect.Y;
					width = (int)cropRect.Width;
					height = (int)cropRect.Height;
				}
				else if ((double)pixelWidth / (double)pixelHeight >= aspectRatio)
				{
					// Pictures wider than the tile ratio keep their full height and are trimmed
					// equally on left and right: a 1600 by 900 picture at ratio 1 keeps a 900 wide
					// band starting at x 350.
					top = 0;
					height = pixelHeight;
					width = (int)(aspectRatio * (double)height);
					left = (pixelWidth - width) / 2;
				}
				else
				{
					// Taller pictures keep their full width and are trimmed top and bottom: 900 by
					// 1600 at ratio 1.5 keeps 900 by 600 starting at y 500.
					left = 0;
					width = pixelWidth;
					height = (int)((double)width / aspectRatio);
					top = (pixelHeight - height) / 2;
				}
			}
			int midX = left + width / 2;
			int midY = top + height / 2;
			int thirdX1 = left + width / 3;
			int thirdX2 = left + 2 * width / 3;
			int thirdY1 = top + height / 3;
			int thirdY2 = top + 2 * height / 3;
			int total = 0;
			int count0 = 0;
			int count1 = 0;
			int count2 = 0;
			int count3 = 0;
			int ramp0 = 0;
			int ramp1 = 0;
			int ramp2 = 0;
			int ramp3 = 0;
			int ramp4 = 0;
			int ramp5 = 0;
			int ramp6 = 0;
			int ramp7 = 0;
			int ramp8 = 0;
			// The pixel buffer is read as four bytes per pixel in blue, green, red, alpha order
			// with no row padding. Each channel is divided by 256, which puts it in 0 to 255/256.
			int stride = pixelWidth * 4;
			for (int x = left; x < left + width; x++)
			{
				for (int y = top; y < top + height; y++)
				{
					if (x >= 0 && x < pixelWidth && y >= 0 && y < pixelHeight)
					{
						int offset = y * stride + 4 * x;
						double red = (double)pixels[offset + 2] / 256.0;
						double green = (double)pixels[offset + 1] / 256.0;
						double blue = (double)pixels[offset] / 256.0;
						double alpha = (double)pixels[offset + 3] / 256.0;
						palette.Alpha += alpha;
						palette.Red += red;
						palette.Green += green;
						palette.Blue += blue;
						total++;
						// Quadrant numbers run 0 top-left, 1 top-right, 2 bottom-left and 3
						// bottom-right. Pixels on the middle row or column count toward the left
						// and top quadrants.
						if (x <= midX && y <= midY)
						{
							palette.Red0 += red;
							palette.Green0 += green;
							palette.Blue0 += blue;
							count0++;
						}
						else if (x <= midX && y > midY)
						{
							palette.Red2 += red;
							palette.Green2 += green;
							palette.Blue2 += blue;
							count2++;
						}
						else if (x > midX && y <= midY)
						{
							palette.Red1 += red;
							palette.Green1 += green;
							palette.Blue1 += blue;
							count1++;
						}
						else if (x > midX && y > midY)
						{
							palette.Red3 += red;
							palette.Green3 += green;
							palette.Blue3 += blue;
							count3++;
						}
						// The nine ramp regions are numbered row by row: Ramp0 to Ramp2 across the
						// top third, Ramp3 to Ramp5 across the middle and Ramp6 to Ramp8 across
						// the bottom. Pixels on a dividing line count toward the left or upper
						// region.
						if (x <= thirdX1 && y <= thirdY1)
						{
							palette.Ramp0Red += red;
							palette.Ramp0Green += green;
							palette.Ramp0Blue += blue;
							ramp0++;
						}
						else if (x <= thirdX1 && y > thirdY1 && y <= thirdY2)
						{
							palette.Ramp3Red += red;
							palette.Ramp3Green += green;
							palette.Ramp3Blue += blue;
							ramp3++;
						}
						else if (x <= thirdX1 && y > thirdY2)
						{
							palette.Ramp6Red += red;
							palette.Ramp6Green += green;
							palette.Ramp6Blue += blue;
							ramp6++;
						}
						else if (x > thirdX1 && x <= thirdX2 && y <= thirdY1)
						{
							palette.Ramp1Red += red;
							palette.Ramp1Green += green;
							palette.Ramp1Blue += blue;
							ramp1++;
						}
						else if (x > thirdX1 && x <= thirdX2 && y > thirdY1 && y <= thirdY2)
						{
							palette.Ramp4Red += red;
							palette.Ramp4Green += green;
							palette.Ramp4Blue += blue;
							ramp4++;
						}
						else if (x > thirdX1 && x <= thirdX2 && y > thirdY2)
						{
							palette.Ramp7Red += red;
							palette.Ramp7Green += green;
							palette.Ramp7Blue += blue;
							ramp7++;
						}
						else if (x > thirdX2 && y <= thirdY1)
						{
							palette.Ramp2Red += red;
							palette.Ramp2Green += green;
							palette.Ramp2Blue += blue;
							ramp2++;
						}
						else if (x > thirdX2 && y > thirdY1 && y <= thirdY2)
						{
							palette.Ramp5Red += red;
							palette.Ramp5Green += green;
							palette.Ramp5Blue += blue;
							ramp5++;
						}
						else if (x > thirdX2 && y > thirdY2)
						{
							palette.Ramp8Red += red;
							palette.Ramp8Green += green;
							palette.Ramp8Blue += blue;
							ramp8++;
						}
					}
				}
			}
			// Sums become averages. An empty rectangle leaves the overall colour and alpha at the
			// palette's starting values.
			if (total > 0)
			{
				palette.Alpha /= (double)total;
				palette.Red /= (double)total;
				palette.Green /= (double)total;
				palette.Blue /= (double)total;
			}
			// A quadrant that got no pixels takes the overall average, so small rectangles still
			// produce full palettes.
			if (count0 > 0)
			{
				palette.Red0 /= (double)count0;
				palette.Green0 /= (double)count0;
				palette.Blue0 /= (double)count0;
			}
			else
			{
				palette.Red0 = palette.Red;
				palette.Green0 = palette.Green;
				palette.Blue0 = palette.Blue;
			}
			if (count1 > 0)
			{
				palette.Red1 /= (double)count1;
				palette.Green1 /= (double)count1;
				palette.Blue1 /= (double)count1;
			}
			else
			{
				palette.Red1 = palette.Red;
				palette.Green1 = palette.Green;
				palette.Blue1 = palette.Blue;
			}
			if (count2 > 0)
			{
				palette.Red2 /= (double)count2;
				palette.Green2 /= (double)count2;
				palette.Blue2 /= (double)count2;
			}
			else
			{
				palette.Red2 = palette.Red;
				palette.Green2 = palette.Green;
				palette.Blue2 = palette.Blue;
			}
			if (count3 > 0)
			{
				palette.Red3 /= (double)count3;
				palette.Green3 /= (double)count3;
				palette.Blue3 /= (double)count3;
			}
			else
			{
				palette.Red3 = palette.Red;
				palette.Green3 = palette.Green;
				palette.Blue3 = palette.Blue;
			}
			// When Ramp0 gets no pixels it is set to zero, while the other eight ramp regions take
			// the overall average.
			if (ramp0 > 0)
			{
				palette.Ramp0Red /= (double)ramp0;
				palette.Ramp0Green /= (double)ramp0;
				palette.Ramp0Blue /= (double)ramp0;
			}
			else
			{
				palette.Ramp0Red = 0.0;
				palette.Ramp0Green = 0.0;
				palette.Ramp0Blue = 0.0;
			}
			if (ramp1 > 0)
			{
				palette.Ramp1Red /= (double)ramp1;
				palette.Ramp1Green /= (double)ramp1;
				palette.Ramp1Blue /= (double)ramp1;
			}
			else
			{
				palette.Ramp1Red = palette.Red;
				palette.Ramp1Green = palette.Green;
				palette.Ramp1Blue = palette.Blue;
			}
			if (ramp2 > 0)
			{
				palette.Ramp2Red /= (double)ramp2;
				palette.Ramp2Green /= (double)ramp2;
				palette.Ramp2Blue /= (double)ramp2;
			}
			else
			{
				palette.Ramp2Red = palette.Red;
				palette.Ramp2Green = palette.Green;
				palette.Ramp2Blue = palette.Blue;
			}
			if (ramp3 > 0)
			{
				palette.Ramp3Red /= (double)ramp3;
				palette.Ramp3Green /= (double)ramp3;
				palette.Ramp3Blue /= (double)ramp3;
			}
			else
			{
				palette.Ramp3Red = palette.Red;
				palette.Ramp3Green = palette.Green;
				palette.Ramp3Blue = palette.Blue;
			}
			if (ramp4 > 0)
			{
				palette.Ramp4Red /= (double)ramp4;
				palette.Ramp4Green /= (double)ramp4;
				palette.Ramp4Blue /= (double)ramp4;
			}
			else
			{
				palette.Ramp4Red = palette.Red;
				palette.Ramp4Green = palette.Green;
				palette.Ramp4Blue = palette.Blue;
			}
			if (ramp5 > 0)
			{
				palette.Ramp5Red /= (double)ramp5;
				palette.Ramp5Green /= (double)ramp5;
				palette.Ramp5Blue /= (double)ramp5;
			}
			else
			{
				palette.Ramp5Red = palette.Red;
				palette.Ramp5Green = palette.Green;
				palette.Ramp5Blue = palette.Blue;
			}
			if (ramp6 > 0)
			{
				palette.Ramp6Red /= (double)ramp6;
				palette.Ramp6Green /= (double)ramp6;
				palette.Ramp6Blue /= (double)ramp6;
			}
			else
			{
				palette.Ramp6Red = palette.Red;
				palette.Ramp6Green = palette.Green;
				palette.Ramp6Blue = palette.Blue;
			}
			if (ramp7 > 0)
			{
				palette.Ramp7Red /= (double)ramp7;
				palette.Ramp7Green /= (double)ramp7;
				palette.Ramp7Blue /= (double)ramp7;
			}
			else
			{
				palette.Ramp7Red = palette.Red;
				palette.Ramp7Green = palette.Green;
				palette.Ramp7Blue = palette.Blue;
			}
			if (ramp8 > 0)
			{
				palette.Ramp8Red /= (double)ramp8;
				palette.Ramp8Green /= (double)ramp8;
				palette.Ramp8Blue /= (double)ramp8;
			}
			else
			{
				palette.Ramp8Red = palette.Red;
				palette.Ramp8Green = palette.Green;
				palette.Ramp8Blue = palette.Blue;
			}
			return palette;
		}

		/// <summary>
		/// Reverses SetAspectPreset, matching within 1e-6. A ratio that matches no preset returns
		/// 0, the same as the square preset.
		/// </summary>
		public int GetAspectPresetIndex()
		{
			if (Math.Abs(this.AspectRatio - 1.0) < 1E-06)
			{
				return 0;
			}
			if (Math.Abs(this.AspectRatio - 1.3333333333333333) < 1E-06)
			{
				return 1;
			}
			if (Math.Abs(this.AspectRatio - ThumbnailRatio) < 1E-06)
			{
				return 2;
			}
			if (Math.Abs(this.AspectRatio - 1.5) < 1E-06)
			{
				return 3;
			}
			if (Math.Abs(this.AspectRatio - 0.6666666666666666) < 1E-06)
			{
				return 4;
			}
			if (Math.Abs(this.AspectRatio - 1.7777777777777777) < 1E-06)
			{
				return 5;
			}
			if (Math.Abs(this.AspectRatio - 0.5625) < 1E-06)
			{
				return 6;
			}
			return 0;
		}

		/// <summary>
		/// Counts every grid position, whether or not a cell has been placed there.
		/// </summary>
		public override int GetCellCount()
		{
			return this.RowCount * this.ColumnCount;
		}

		/// <summary>
		/// Single click on a tile selects it, clearing any other selection. Ctrl-click on the tile
		/// that is already selected deselects it, and a click on no tile clears the cell selection.
		/// Clicks with a ClickCount above 1 change nothing here.
		/// </summary>
		public override void OnMouseDown(PrimaryCanvas canvas, Point point, double width, double height, MouseButtonEventArgs e)
		{
			this.ActiveDragMode = DragMode.None;
			if (this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage)
			{
				int key = this.HitTest(point, width, height);
				if (key < 0)
				{
					this.ClearCellSelection();
					return;
				}
				if (e.ClickCount == 1)
				{
					if (this.SelectedCellIndex == key && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
					{
						this.ClearCellSelection();
						return;
					}
					PageSettings cell = this.MosaicCells[key];
					this.ClearItemSelection();
					this.SelectedCellIndex = key;
					if (!cell.HasNoPath())
					{
						// For a tile with a picture the view is refreshed and the hand cursor
						// shows that it can be dragged.
						this.OnSizeChanged(width, height);
						canvas.Cursor = Cursors.Hand;
						return;
					}
				}
			}
		}

		/// <summary>
		/// Only sets the flag that DrawTiles reads to draw the translucent preview under the mouse.
		/// </summary>
		public override void BeginDrag(PrimaryCanvas canvas, Point point, double width, double height)
		{
			this.IsDragging = true;
		}

		/// <summary>
		/// Ends a drag. Dropping a selected tile that has a picture onto a different tile swaps the
		/// two cells, rescores both against their new target palettes, and moves the selection with
		/// the dragged picture. The cursor and drag mode are reset in every case.
		/// </summary>
		public override void OnMouseUp(PrimaryCanvas canvas, Point point, double width, double height, MouseButtonEventArgs e)
		{
			this.IsDragging = false;
			if (this.SelectedCellIndex >= 0)
			{
				canvas.Cursor = Cursors.Arrow;
				if (this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage)
				{
					int key = this.HitTest(point, width, height);
					if (key >= 0 && this.SelectedCellIndex != key)
					{
						ExtendedPageSettings selected = (ExtendedPageSettings)this.MosaicCells[this.SelectedCellIndex];
						if (!selected.HasNoPath())
						{
							ExtendedPageSettings other = (ExtendedPageSettings)this.MosaicCells[key];
							this.MosaicCells[this.SelectedCellIndex] = other;
							this.MosaicCells[key] = selected;
							// Rescoring is needed because PaletteDistances is measured against the
							// cell's position, and the overlay tint in DrawTiles depends on it.
							this.RefreshCellScore(this.SelectedCellIndex);
							this.RefreshCellScore(key);
							this.SelectedCellIndex = key;
						}
					}
				}
				this.OnSizeChanged(width, height);
			}
			this.ActiveDragMode = DragMode.None;
		}

		/// <summary>
		/// Recomputes a cell's PaletteDistances from its target palette and its picture's palette,
		/// permuted when the cell is mirrored as in GenerateMosaic. When any of the collections is
		/// missing or empty, or either palette cannot be found, the old scores stay.
		/// </summary>
		public override void RefreshCellScore(int key)
		{
			if (this.MosaicCells != null && this.MosaicCells.Count > 0 && this.MosaicCells.ContainsKey(key) && this.ImagePalettes != null && this.ImagePalettes.Count > 0 && this.CellPalettes != null && this.CellPalettes.Count > 0)
			{
				ExtendedPageSettings cell = (ExtendedPageSettings)this.MosaicCells[key];
				if (cell != null && !cell.HasNoPath())
				{
					ColorPalette cellPalette = null;
					if (this.CellPalettes.ContainsKey(key))
					{
						cellPalette = this.CellPalettes[key];
					}
					ColorPalette imagePalette = null;
					if (this.ImagePalettes.ContainsKey(cell.PagePath))
					{
						imagePalette = this.ImagePalettes[cell.PagePath];
					}
					if (cell.IsMirrored && imagePalette != null)
					{
						imagePalette = imagePalette.Permuted();
					}
					if (cellPalette != null && imagePalette != null)
					{
						cell.PaletteDistances = cellPalette.ComponentDistances(imagePalette);
					}
				}
			}
		}

		/// <summary>
		/// Opens the crop window for the selected tile's picture at the fixed tile ratio, with its
		/// current crop. A 1024-pixel version is tried first, and the full image is loaded only if
		/// that returns null.
		/// </summary>
		public override void OpenPreview()
		{
			if (this.SelectedCellIndex >= 0)
			{
				ExtendedPageSettings cell = (ExtendedPageSettings)this.MosaicCells[this.SelectedCellIndex];
				if (!cell.HasNoPath())
				{
					CropWindow cropWindow = new CropWindow();
					cropWindow.Owner = this.OwnerWindow;
					ImageCropRegion crop = null;
					if (this.ImageCrops.ContainsKey(cell.PagePath))
					{
						crop = this.ImageCrops[cell.PagePath];
					}
					BitmapImage image = this.GetImage(cell.PagePath, true, 1024);
					if (image == null)
					{
						image = this.GetImage(cell.PagePath, false, -1);
					}
					cropWindow.ShowFor(image, this.AspectRatio, crop, true, CropAspectMode.Fixed, null);
				}
			}
		}

		/// <summary>
		/// Stores the crop per picture path, so every cell that shows the same picture uses it.
		/// Cell palettes and scores are not recomputed here; AnalyseLibraryImages reads the crop on
		/// the next generation.
		/// </summary>
		public override void SetSelectedTileCrop(double value, ImageCropRegion crop)
		{
			if (this.SelectedCellIndex >= 0)
			{
				ExtendedPageSettings cell = (ExtendedPageSettings)this.MosaicCells[this.SelectedCellIndex];
				if (!cell.HasNoPath())
				{
					this.ImageCrops[cell.PagePath] = crop;
					this.IsModified = true;
				}
			}
		}
	}
}
