/*
 * Marks grid cells as selected by testing each cell's shape against a thresholded hit mask of a
 * rendered thumbnail, then summarises every visible cell's pixels into PropertiesById. RenderTiles
 * runs on a BackgroundWorker and reports progress. When IsLocked is set, it makes repeated
 * threshold passes, and each pass flags cells whose shape has no matching hit-mask pixel. It then
 * may seed a centre cell and grows the flagged set through each cell's neighbours. SelectionFlags
 * and RemovedIds are shared state: each flagged cell is set in SelectionFlags and its index is
 * appended to RemovedIds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging {
    partial class LabelLayer : ClampedRange {
		private void RenderTiles(System.ComponentModel.BackgroundWorker worker)
{
			// Both are sized RowCount * ColumnCount, so ComputeIndex must stay below that product
			// or BitArray.Get/Set throws ArgumentOutOfRangeException.
			RemovedIds = new List<int>(RowCount * ColumnCount);
			// The list's capacity and the BitArray length are recreated on every call, so flags
			// from an earlier run never carry over.
			SelectionFlags = new BitArray(RowCount * ColumnCount);

			// The whole method works from this single thumbnail, so its pixel size fixes both the
			// hit mask and the outline coordinates.
			RenderTargetBitmap thumbnail = RenderThumbnail(PackedDataReader.ReadInt32(10048));
			if (IsLocked)
			{
				// Outlines in the threshold passes are built with this scale so that they line up
				// with the thumbnail's pixel grid.
				double scale = Compute(thumbnail.PixelWidth, thumbnail.PixelHeight);
				for (int end = PackedDataReader.ReadInt32(10052), pass = PackedDataReader.ReadInt32(10056); pass < end; pass += PackedDataReader.ReadInt32(10176))
				{
					// The threshold falls linearly as pass grows, and lowerThreshold sits a fixed
					// distance below it; both are passed to Tile as floats.
					double threshold = PackedDataReader.ReadInt32(10060) - pass * PackedDataReader.ReadInt32(10064);
					double lowerThreshold = threshold - PackedDataReader.ReadDouble(10068);


					Tile tile = new Tile(thumbnail, (float)threshold, (float)lowerThreshold, PackedDataReader.ReadInt32(10076), PackedDataReader.ReadSingle(10080));

					for (int column = PackedDataReader.ReadInt32(10084); column <= RowCount + PackedDataReader.ReadInt32(10148); column += PackedDataReader.ReadInt32(10144))
					{
						for (int row = PackedDataReader.ReadInt32(10088); row <= ColumnCount + PackedDataReader.ReadInt32(10140); row += PackedDataReader.ReadInt32(10136))
						{
							if (IsCellVisible(column, row))
							{
								int tileId = ComputeIndex(column, row);
								//only if not segmented already
								if (!SelectionFlags.Get(tileId))
								{
									// The outline is recomputed for every pass, because a cell
									// flagged in an earlier pass is skipped by the check above.
									ArrayList outline = ShapeBuilder.BuildArcPoints(scale, thumbnail.PixelWidth, thumbnail.PixelHeight, RowCount, ColumnCount, column, row, Alignment2);
									Rect bounds = DrawingHelper.GetBoundingRect(outline);
									// Flooring the origin and ceiling the size covers every partly
									// touched pixel: X 10.4 and Width 20.3 give left 10 and width
									// 21, so columns 10 to 30 are scanned.
									int left = (int)Math.Floor(bounds.X);
									int top = (int)Math.Floor(bounds.Y);
									int width = (int)Math.Ceiling(bounds.Width);
									int height = (int)Math.Ceiling(bounds.Height);

									Geometry geometry = null;
									// One Alignment2 value uses an exact ellipse over the bounds,
									// and every other value uses the outline with rounded corners.
									if ((int)Alignment2 == PackedDataReader.ReadInt32(10092))//circle
									{
										geometry = new EllipseGeometry(bounds);
									}
									else
									{
										geometry = DrawingHelper.CreateRoundedPath(outline, PackedDataReader.ReadDouble(10096));
									}

									bool isEmpty = true;
									for (int x = (int)left; x < left + width; x += PackedDataReader.ReadInt32(10128))
									{
										for (int y1 = (int)top; y1 < top + height; y1 += PackedDataReader.ReadInt32(10124))
										{
											// The bounding box can extend past the thumbnail edge,
											// so coordinates outside the tile are skipped before
											// HitMask is indexed.
											if (x >= PackedDataReader.ReadInt32(10108) && x < tile.Width && y1 >= PackedDataReader.ReadInt32(10112) && y1 < tile.Height)
											{
												if (geometry.FillContains(new Point(x, y1)))
												{
													if(tile.HitMask[x, y1]== PackedDataReader.ReadInt32(10116))//hitTest
													{
														// The first matching pixel ends the inner scan, and
														// the check after the inner loop ends the outer
														// scan, so each cell stops at one hit.
														isEmpty = PackedDataReader.ReadInt32(10120) != 0;
														break;
													}
												}
											}
										}
										if (!isEmpty)
										{
											break;
										}
									}
									// Only a cell whose whole scanned area had no matching mask
									// pixel is flagged and recorded.
									if (isEmpty)
									{
										SelectionFlags.Set(tileId, PackedDataReader.ReadInt32(10132) != 0);
										RemovedIds.Add(tileId);
									}
								}
							}
						}
					}
					// Progress is derived from pass relative to end, not from the cells that were
					// flagged.
					worker.ReportProgress((int)Math.Floor(PackedDataReader.ReadDouble(10152) + PackedDataReader.ReadDouble(10160) * (pass * PackedDataReader.ReadDouble(10168) / end)));
				}
			}

			DrawingHelper.LogMessage(string.Format(PackedStringReader.ReadString(26211), RemovedIds.Count));
// If the passes flagged too few cells, or IsLocked was false, one cell near the grid centre is
// flagged as a seed for the growth loop below.
if (RemovedIds.Count <= PackedDataReader.ReadInt32(10180))
			{
				// Integer division truncates, so with an odd count the centre rounds down.
				int centerColumn = RowCount / PackedDataReader.ReadInt32(10184);  
				int centerRow = ColumnCount / PackedDataReader.ReadInt32(10188);
				// If the centre cell is not visible, the row is shifted once without a second
				// check, so ComputeIndex must accept the shifted cell.
				if (!IsCellVisible(centerColumn, centerRow)) centerRow -= PackedDataReader.ReadInt32(10192);
				int segmented = ComputeIndex(centerColumn, centerRow);

				SelectionFlags.Set(segmented, PackedDataReader.ReadInt32(10196) != 0);
				RemovedIds.Add(segmented);

			}
			//Cleanup, starting with islands
bool changed = PackedDataReader.ReadInt32(10200) != 0;
			// Each round first scans for any visible unflagged cell and then flags the neighbours
			// of every recorded cell.
			while (changed)//nothing left changed
			{
				changed = PackedDataReader.ReadInt32(10204) != 0;
				for (int column = PackedDataReader.ReadInt32(10208); column <= RowCount + PackedDataReader.ReadInt32(10232); column += PackedDataReader.ReadInt32(10228))
				{
					for (int row = PackedDataReader.ReadInt32(10212); row <= ColumnCount + PackedDataReader.ReadInt32(10224); row += PackedDataReader.ReadInt32(10220))
					{
						if (IsCellVisible(column, row))
						{
							int tileId = ComputeIndex(column, row);
							if (!SelectionFlags.Get(tileId))
							{
								// Both breaks leave the scan at the first unflagged visible cell,
								// because one is enough to decide whether another round runs.
								changed = PackedDataReader.ReadInt32(10216) != 0;
							}
						}
						if (changed) break;
					}
					if (changed) break;
				}
				// Neighbours are collected here and added after the foreach, because adding to
				// RemovedIds while it is being enumerated would throw; the HashSet also keeps a
				// cell shared by two recorded cells from being added twice.
				HashSet<int> pending = new HashSet<int>();
				foreach (int removedId in RemovedIds)
				{
					// A recorded index is split back into the two coordinates that the neighbour
					// offsets below work from.
					int halfIndex = ToHalfIndex(removedId);
                    int parityOffset = ToParityOffset(removedId);
					List<TilePosition> neighbours = new List<TilePosition>();
					// The number of neighbours depends on Alignment2: six for the first two
					// branches and eight for the third.
					if (Alignment2 == Level.Hexagon || (int)Alignment2 == PackedDataReader.ReadInt32(10236))
					{
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10240), parityOffset - PackedDataReader.ReadInt32(10244)));//top left
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10248), parityOffset - PackedDataReader.ReadInt32(10252)));//top right
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10256), parityOffset));//right
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10260), parityOffset + PackedDataReader.ReadInt32(10264)));//bottom right
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10268), parityOffset + PackedDataReader.ReadInt32(10272)));//bottom left
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10276), parityOffset));//left
					}
					else if ((int)Alignment2 == PackedDataReader.ReadInt32(10280))
					{
						neighbours.Add(new TilePosition(halfIndex, parityOffset - PackedDataReader.ReadInt32(10284)));//top 
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10288), parityOffset - PackedDataReader.ReadInt32(10292)));//top right
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10296), parityOffset + PackedDataReader.ReadInt32(10300)));//bottom right
						neighbours.Add(new TilePosition(halfIndex, parityOffset + PackedDataReader.ReadInt32(10304)));//bottom 
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10308), parityOffset + PackedDataReader.ReadInt32(10312)));//bottom left
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10316), parityOffset - PackedDataReader.ReadInt32(10320)));//top left

					}
					else if ((int)Alignment2 == PackedDataReader.ReadInt32(10324))
					{
						neighbours.Add(new TilePosition(halfIndex, parityOffset - PackedDataReader.ReadInt32(10328)));//top 
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10332), parityOffset - PackedDataReader.ReadInt32(10336)));//top right
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10340), parityOffset));//right
						neighbours.Add(new TilePosition(halfIndex + PackedDataReader.ReadInt32(10344), parityOffset + PackedDataReader.ReadInt32(10348)));//bottom right
						neighbours.Add(new TilePosition(halfIndex, parityOffset + PackedDataReader.ReadInt32(10352)));//bottom 
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10356), parityOffset + PackedDataReader.ReadInt32(10360)));//bottom left
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10364), parityOffset));//left
						neighbours.Add(new TilePosition(halfIndex - PackedDataReader.ReadInt32(10368), parityOffset - PackedDataReader.ReadInt32(10372)));//top left
					}
					else if ((int)Alignment2 == PackedDataReader.ReadInt32(10376))
					{
						// This Alignment2 value has no neighbour rule and aborts the whole render.
						throw new Exception(PackedStringReader.ReadString(24468));
					}

					foreach (TilePosition neighbour in neighbours)
					{
						// Neighbours can fall outside the grid, so each one is checked for
						// visibility before its index is computed.
						if (IsCellVisible(neighbour.Column, neighbour.Row))
						{
							if (!SelectionFlags.Get(ComputeIndex(neighbour.Column, neighbour.Row))) pending.Add(ComputeIndex(neighbour.Column, neighbour.Row));
						}
					}
				}

				foreach (int pendingId in pending)
				{
					SelectionFlags.Set(pendingId, PackedDataReader.ReadInt32(10380) != 0);
					RemovedIds.Add(pendingId);
				}
			}

			// The cell summaries read raw thumbnail bytes once instead of querying the bitmap for
			// each cell.
			byte[] pixels = DrawingHelper.GetPixelBytes(thumbnail);
			double finalScale = Compute(thumbnail.PixelWidth, thumbnail.PixelHeight);
			for (int column = PackedDataReader.ReadInt32(10384); column <= RowCount + PackedDataReader.ReadInt32(10424); column += PackedDataReader.ReadInt32(10420))
			{
				
				for (int row = PackedDataReader.ReadInt32(10388); row <= ColumnCount + PackedDataReader.ReadInt32(10400); row += PackedDataReader.ReadInt32(10396))
				{
					if (IsCellVisible(column, row))
					{
						int tileId = ComputeIndex(column, row);
						ArrayList outline = ShapeBuilder.BuildArcPoints(finalScale, thumbnail.PixelWidth, thumbnail.PixelHeight, RowCount, ColumnCount, column, row, Alignment2);
						//boundary circle can be null
						FileEntry entry = ComputeQuadrantSums(pixels, outline, PackedDataReader.ReadInt32(10392) != 0, thumbnail.PixelWidth, thumbnail.PixelHeight, null);
						if (entry != null)
						{
 
							PropertiesById[tileId] = entry;
							
						}
						else if (PropertiesById.ContainsKey(tileId))
						{
							bool removed = PropertiesById.Remove(tileId);
						}
					}
					
				}
				// Progress grows with the column as a share of RowCount, each offset by constants,
				// and is reported once per column.
				worker.ReportProgress((int)Math.Floor((double)(PackedDataReader.ReadInt32(10404) + PackedDataReader.ReadInt32(10408) * (column + PackedDataReader.ReadInt32(10412)) / (RowCount + PackedDataReader.ReadInt32(10416)))));
			}
			
		}
	}
}
