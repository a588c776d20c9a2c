/*
 * Draws a canvas's items into a WPF container and answers small queries about the current item and
 * layout. DrawItems walks Items and builds two DrawingVisuals per item: a background rectangle and
 * the text. Both share one transform. The current item gets a selection frame and cursor markers;
 * other items may get a dashed outline. Optional drop shadows go on both visuals. After the loop
 * it may add one visual of guide lines from SnapXs and BottomMarks. The comparer and the query
 * methods read state shared across the partial class: ExtraProperties, CurrentIndex, OffsetX and
 * Alignment.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace App.Imaging {
	abstract partial class CanvasBase {

		/// <summary>
		/// Orders image names by the GetMosaicPixels value of their entries in
		/// renderer.ExtraProperties, so both names must be keys there. The less, greater, equal and
		/// no-canvas results are each read from PackedDataReader.
		/// </summary>
		public class ImageOrderComparer : IComparer<string> {
			CanvasBase renderer;
			public ImageOrderComparer(CanvasBase canvas) {
				this.renderer = canvas;
			}

			public int Compare(string image1, string image2) {
				if (renderer != null) {
					FileEntry entry1 = renderer.ExtraProperties[image1];
					FileEntry entry2 = renderer.ExtraProperties[image2];
					// The less-than test runs first, then greater-than, so equal counts fall
					// through to the tie result.
					if (entry1.GetMosaicPixels() < entry2.GetMosaicPixels())
						return PackedDataReader.ReadInt32(18604);
					if (entry1.GetMosaicPixels() > entry2.GetMosaicPixels())
						return PackedDataReader.ReadInt32(18608);
					return PackedDataReader.ReadInt32(18612);
				}
				return PackedDataReader.ReadInt32(18616);
			}
		}

		public void DrawItems(ContainerVisual tvContainer, double tvWidth, double tvHeight, bool isMacro) {
			// Returning here skips both the per-item visuals and the guide lines.
			if (Items.Count <= PackedDataReader.ReadInt32(13380))
				return;
			for (int i = PackedDataReader.ReadInt32(13384); i < Items.Count; i += PackedDataReader.ReadInt32(13628)) {
				var element = (RenderItem)Items[i];
				// bbox is the origin for the text, the base of the selection bounds and the source
				// of clipRect. The AdjustRect offsets grow with width plus height, so the
				// background rectangle resizes in proportion to the item.
				Rect bbox = element.CalculateBoundingBox(tvWidth, MosaicWidth, MosaicHeight, isMacro);
				TransformGroup transformGroup = element.CreateTransformGroup(tvWidth, tvHeight);
				Rect clipRect = DrawingHelper.AdjustRect(bbox,
					-(bbox.Width + bbox.Height) * PackedDataReader.ReadDouble(13388) * PackedDataReader.ReadDouble(13396),
					-(bbox.Width + bbox.Height) * PackedDataReader.ReadDouble(13404) * PackedDataReader.ReadDouble(13412));

				var textVisual = new DrawingVisual();
				var backgroundVisual = new DrawingVisual();
				// The nested try/finally blocks close both drawing contexts even if drawing
				// throws. The visuals are only added to the container after both contexts are
				// disposed.
				var backgroundContext = backgroundVisual.RenderOpen();
				try {
					var textContext = textVisual.RenderOpen();
					try {
						// Pushing the same transformGroup onto both contexts keeps the background
						// rectangle aligned under the text.
						textContext.PushTransform(transformGroup);
						backgroundContext.PushTransform(transformGroup);
						FormattedText ft = element.BuildFormattedText(tvWidth, MosaicWidth, MosaicHeight);
						textContext.DrawText(ft, new Point(bbox.X, bbox.Y));
						backgroundContext.DrawRectangle(new SolidColorBrush(element.BackgroundColor), null, clipRect);

						Rect selbbox = element.GetSelectionBounds(bbox);
						// Only the current item gets the red frame, and only outside macro mode.
						if (!isMacro && CurrentIndex == i) {
							textContext.DrawRectangle(null, new Pen(Brushes.Red, PackedDataReader.ReadDouble(13436)), selbbox);
							if (!(CurrentIndex < PackedDataReader.ReadInt32(13444) || isMacro || HasOutline && (int)CursorKind == PackedDataReader.ReadInt32(13448))) {
								// x1 takes the larger horizontal edge and x2 the smaller, so the
								// two markers sit on opposite sides even when Width is negative.
								double x1 = selbbox.X < selbbox.X + selbbox.Width ? selbbox.X + selbbox.Width : selbbox.X;
								double x2 = selbbox.X > selbbox.X + selbbox.Width ? selbbox.X + selbbox.Width : selbbox.X;
								double y = selbbox.Y + selbbox.Height / PackedDataReader.ReadDouble(13452);

								DrawCursorMarker(new Point(x1, y), textContext);
								DrawCursorMarker(new Point(x2, y), textContext);
							}
						} else if (HasOutline && !isMacro) {
							Pen selectPen = new Pen(Brushes.Gray, PackedDataReader.ReadDouble(13460));
							selectPen.DashStyle = DashStyles.Dash;
							textContext.DrawRectangle(null, selectPen, selbbox);
						}
					} finally {
						if (textContext != null)
							((IDisposable)textContext).Dispose();
					}
				} finally {
					if (backgroundContext != null)
						((IDisposable)backgroundContext).Dispose();
				}

				if (element.shadowEnabled) {
					DropShadowEffect shadow = new DropShadowEffect();
					shadow.ShadowDepth = PackedDataReader.ReadDouble(13468) * (tvWidth / PackedDataReader.ReadDouble(13476)) * element.Scale;
					shadow.Opacity = PackedDataReader.ReadDouble(13484);
					// The shadow offset scales with the item's scaleX/scaleY and with tvWidth.
					// Direction is atan2 of the offset, and BlurRadius is its length: dx=3, dy=4
					// gives 5.
					double dx = PackedDataReader.ReadDouble(13492) * element.scaleX * (tvWidth * PackedDataReader.ReadDouble(13500) / PackedDataReader.ReadDouble(13508));
					double dy = PackedDataReader.ReadDouble(13516) * element.scaleY * (tvWidth * PackedDataReader.ReadDouble(13524) / PackedDataReader.ReadDouble(13532));
					shadow.Direction = Math.Atan2(dy, dx) * PackedDataReader.ReadDouble(13540);
					shadow.BlurRadius = Math.Sqrt(dx * dx + dy * dy);
					if (isMacro)
						shadow.RenderingBias = (RenderingBias)PackedDataReader.ReadInt32(13548);
					else
						shadow.RenderingBias = (RenderingBias)PackedDataReader.ReadInt32(13552);
					textVisual.Effect = shadow;

					// The background shadow uses the same method with its own factors, so the two
					// shadows can differ.
					DropShadowEffect backgroundShadow = new DropShadowEffect();
					backgroundShadow.ShadowDepth = PackedDataReader.ReadDouble(13556) * (tvWidth / PackedDataReader.ReadDouble(13564)) * element.Scale;
					backgroundShadow.Opacity = PackedDataReader.ReadDouble(13572);
					double cdx = element.scaleX * (tvWidth / PackedDataReader.ReadDouble(13580)) * PackedDataReader.ReadDouble(13588);
					double cdy = element.scaleY * (tvWidth / PackedDataReader.ReadDouble(13596)) * PackedDataReader.ReadDouble(13604);
					backgroundShadow.Direction = Math.Atan2(cdy, cdx) * PackedDataReader.ReadDouble(13612);
					backgroundShadow.BlurRadius = Math.Sqrt(cdx * cdx + cdy * cdy);
					if (isMacro)
						backgroundShadow.RenderingBias = (RenderingBias)PackedDataReader.ReadInt32(13620);
					else
						backgroundShadow.RenderingBias = (RenderingBias)PackedDataReader.ReadInt32(13624);
					backgroundVisual.Effect = backgroundShadow;
				}

				// Alpha is applied only to the background visual; the text keeps its default
				// opacity.
				backgroundVisual.Opacity = element.Alpha;
				// The background is added before the text so the text is drawn on top.
				tvContainer.Children.Add(backgroundVisual);
				tvContainer.Children.Add(textVisual);
			}
			if (HasOutline && HasChanges && !isMacro) {
				DrawingVisual reviewElement = new DrawingVisual();
				DrawingContext dc = reviewElement.RenderOpen();
				try {
					Pen reviewPen = new Pen(Brushes.Red, PackedDataReader.ReadDouble(13632));
					if (SnapXs != null) {
						foreach (double item in SnapXs) {
							// Each SnapXs value is multiplied by tvWidth: 0.5 with tvWidth 800
							// draws a vertical line at x=400.
							dc.DrawLine(reviewPen, new Point(tvWidth * item, PackedDataReader.ReadDouble(13640)), new Point(tvWidth * item, tvHeight + PackedDataReader.ReadDouble(13648)));
						}
					}
					if (BottomMarks != null) {
						foreach (double item in BottomMarks) {
							// BottomMarks values are scaled by tvHeight into horizontal lines.
							dc.DrawLine(reviewPen, new Point(PackedDataReader.ReadDouble(13656), tvHeight * item), new Point(tvWidth + PackedDataReader.ReadDouble(13664), tvHeight * item));
						}
					}
				} finally {
					if (dc != null)
						((IDisposable)dc).Dispose();
				}
				tvContainer.Children.Add(reviewElement);
			}
		}

		public bool HasPreviousItem() {
			// Below the OffsetX threshold, the result depends on CurrentIndex; otherwise a fixed
			// stored flag is returned.
			if (OffsetX < PackedDataReader.ReadInt32(13672)) {
				return (CurrentIndex < PackedDataReader.ReadInt32(13676) ? 1 : 0) == PackedDataReader.ReadInt32(13680);
			}
			return PackedDataReader.ReadInt32(13684) != 0;
		}

		public bool IsCollapsed() {
			return (OffsetX < PackedDataReader.ReadInt32(13688) ? 1 : 0) == PackedDataReader.ReadInt32(13692);
		}

		public bool IsOverflowing() {
			return (CurrentIndex < PackedDataReader.ReadInt32(13696) ? 1 : 0) == PackedDataReader.ReadInt32(13700);
		}

		public RenderItem GetCurrentItem() {
			// A sentinel CurrentIndex yields null. Any other value goes straight to the Items
			// indexer, so it must be a valid position.
			if (CurrentIndex == PackedDataReader.ReadInt32(13704)) {
				return null;
			}
			return (RenderItem)Items[CurrentIndex];
		}

		public bool UsesCenteredLayout() {
			// The result can be true only for the two stored Alignment strings, and then it also
			// depends on OffsetX.
			if (Alignment == PackedStringReader.ReadString(11070) || Alignment == PackedStringReader.ReadString(11079)) {
				if (OffsetX >= PackedDataReader.ReadInt32(13708)) {
					return PackedDataReader.ReadInt32(13712) != 0;
				}
			}
			return PackedDataReader.ReadInt32(13716) != 0;
		}
	}
}
