#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion  // End of Using Directives

namespace App.Imaging {

	/// <summary>
	/// Contains Code to crop the wall picture
	/// </summary>
	public partial class CropWindow : Window
	{
		//------------------------------------------------------------------------------------------------------------------------
		//
		// Class constants...
		//
		//------------------------------------------------------------------------------------------------------------------------

		public const double HandleSize = 4;			// Margin around the crop lines


		//------------------------------------------------------------------------------------------------------------------------
		//
		// Data...
		//
		//------------------------------------------------------------------------------------------------------------------------

		// We need to save the original BitMap for the Wall because of the cropping feature
		public BitmapImage SourceImage;

		// If FixedRatio is true, this is the specific aspect ratio we want to maintain
		public double RatioValue;

		/// <summary>
		/// Passed to ComputeVisibleRect to place the initial crop.
		/// </summary>
		public Viewport RelativeSize;
		public bool FixedRatio;      // Whether we want to maintain a specific aspect ratio when cropping the bitmap
		/// <summary>
		/// Passed to CreateShapeGeometry to shape the masked crop area.
		/// </summary>
		public StatusCode Shape;
		/// <summary>
		/// Handed back to the owner unchanged in Crop_Click.
		/// </summary>
		public Dictionary<string, object> Options;

		public Rect SelectionRect;          // Where the picture is drawn on the drawing view
		public Point AnchorPoint;           // Origin of the drawn picture on the drawing view
		public Rect ImageBounds;            // The crop rectangle on the drawing view
		public SeverityLevel CurrentDrag;   // Describes what the transform behavior is now
		public Point PressPoint;            // Mouse down Point from the user
		public Point LastPoint;
		public Point PreviousPoint;


		//------------------------------------------------------------------------------------------------------------------------
		//
		// Constructors
		//
		//------------------------------------------------------------------------------------------------------------------------

		public CropWindow()
		{
			InitializeComponent();
			OnScreenDrawingView.Renderer = this;
		}

		/// <summary>
		/// Sets the picture to crop and shows the dialog
		/// </summary>
		public void SetImage(BitmapImage bitmapImage,
                               double ratioValue,
                               Viewport relativeSize,
                               bool fixedRatio,
                               StatusCode shape,
                               Dictionary<string, object> options)
		{
			// A null picture leaves all state unchanged and never opens the dialog.
			if (bitmapImage != null)
			{
				// Both rects are reset on every call, so no layout from an earlier picture carries
				// over.
				SelectionRect = new Rect(PackedDataReader.ReadDouble(112),
                                         PackedDataReader.ReadDouble(120),
                                         PackedDataReader.ReadDouble(128),
                                         PackedDataReader.ReadDouble(136));

				ImageBounds = new Rect(PackedDataReader.ReadDouble(144),
                                       PackedDataReader.ReadDouble(152),
                                       PackedDataReader.ReadDouble(160),
                                       PackedDataReader.ReadDouble(168));

				SourceImage = bitmapImage;
				this.RelativeSize = relativeSize;
				this.FixedRatio = fixedRatio;
				this.RatioValue = ratioValue;
				this.Shape = shape;
				this.Options = options;

				if (this.FixedRatio)
				{
					// This check runs after the fields are assigned. If it throws, they keep the
					// new values but the dialog is not shown.
					if (!(this.RatioValue > PackedDataReader.ReadDouble(176)))
					{
						throw new Exception("If the crop dialog is in fixed aspect ratios, the value userAspectRatio must be greater than 1.0");
					}
				}

                // Show/Hide the remove button
				if ((this.Shape != (StatusCode)PackedDataReader.ReadInt32(184)) || this.FixedRatio)
				{
					this.RemoveCropButton.Visibility = (Visibility)PackedDataReader.ReadInt32(188);
				}
				else
				{
					this.RemoveCropButton.Visibility = (Visibility)PackedDataReader.ReadInt32(192);
				}

				// ShowDialog blocks until the window closes, so every field must be set before
				// this call.
				ShowDialog();
			}
		}

		public double GetScale()
		{
			// A fixed ratio wins over the current crop rect. A free 300x200 crop gives 1.5.
			if (FixedRatio)
			{
				return RatioValue;
			}
			return ImageBounds.Width / ImageBounds.Height;
		}

		public string GetRatioText()
		{
			if (ImageBounds.Height > PackedDataReader.ReadDouble(196))
			{
				// Text is shown only for a free ratio whose crop height passes the check.
				// Otherwise the empty string clears the label.
				if (!FixedRatio)
				{
					return string.Format(PackedStringReader.ReadString(305), ImageBounds.Width / ImageBounds.Height);
				}
			}
			return "";
		}

		/// <summary>
		/// Draws the background and the crop area into the given visuals
		/// </summary>
		public void RenderOverlay(VisualCollection visuals, double width, double height)
		{
			// Cleared on each call so repeated renders do not stack visuals.
			visuals.Clear();
			ContainerVisual container = new ContainerVisual();

			//background for the drawing area
			DrawingVisual background = new DrawingVisual();
			using (DrawingContext context = background.RenderOpen())
			{
				context.DrawRectangle(Brushes.Black, null, new Rect(PackedDataReader.ReadDouble(204),
																	 PackedDataReader.ReadDouble(212),
																	 width,
																	 height));
			}
			// Children render in the order they are added, so the background must come before the
			// crop area.
			container.Children.Add(background);

			DrawCropArea(container, new Rect(PackedDataReader.ReadDouble(220),
											 PackedDataReader.ReadDouble(228),
											 width,
											 height));

			visuals.Add(container);
		}

		/// <summary>
		/// Draws the picture and the selected crop region around it
		/// </summary>
		public void DrawCropArea(ContainerVisual container, Rect area)
		{
			// Without a picture only the black background is drawn.
			if (this.SourceImage == null)
			{
				return;
			}

			DrawingVisual visual;
			Rect fitRect;
			Rect viewRect = default(Rect);
			Rect visibleRect;
			double scale;
			double fitHeight;
			double fitWidth;

			// The layout is fitted only while SelectionRect equals this rect. SetImage resets it
			// before the dialog opens, and later renders keep the stored AnchorPoint,
			// SelectionRect and ImageBounds for as long as SelectionRect differs from it.
			if (SelectionRect == new Rect(PackedDataReader.ReadDouble(236),
										  PackedDataReader.ReadDouble(244),
										  PackedDataReader.ReadDouble(252),
										  PackedDataReader.ReadDouble(260)))
			{
				fitRect = DrawingHelper.AdjustRect(area, PackedDataReader.ReadDouble(268), PackedDataReader.ReadDouble(276));

				// Compares the picture's aspect with the area's aspect. For an 800x400 picture
				// (2.0) in a 500x500 area (1.0), it fits to width, so fitHeight = 500 * (400 /
				// 800) = 250.
				if ((this.SourceImage.Width / this.SourceImage.Height) > fitRect.Width / fitRect.Height)
				{
					// Fit to width
					fitHeight = fitRect.Width * (this.SourceImage.Height / this.SourceImage.Width);
					AnchorPoint = new Point(fitRect.X, fitRect.Y + (fitRect.Height - fitHeight) * PackedDataReader.ReadDouble(284));
					SelectionRect = new Rect(PackedDataReader.ReadDouble(292), PackedDataReader.ReadDouble(300), fitRect.Width, fitHeight);
				}
				else
				{
					// Fit to height
					fitWidth = fitRect.Height * (this.SourceImage.Width / this.SourceImage.Height);
					AnchorPoint = new Point(fitRect.X + (fitRect.Width - fitWidth) * PackedDataReader.ReadDouble(308), fitRect.Y);
					SelectionRect = new Rect(PackedDataReader.ReadDouble(316), PackedDataReader.ReadDouble(324), fitWidth, fitRect.Height);
				}

				if (RatioValue > PackedDataReader.ReadDouble(332))
				{
					// With a ratio set, the visible part comes from a view whose width is
					// RatioValue, not from the fitted picture.
					viewRect = new Rect(PackedDataReader.ReadDouble(340), PackedDataReader.ReadDouble(348), RatioValue, PackedDataReader.ReadDouble(356));
				}
				else
				{
					viewRect = SelectionRect;
				}

				visibleRect = CanvasBase.ComputeVisibleRect(this.SourceImage, viewRect, RelativeSize);
				// Maps picture units to on-screen units. An 800-wide picture shown 500 wide gives
				// 0.625, so a visible part 400 wide becomes a crop rect 250 wide.
				scale = SelectionRect.Width / this.SourceImage.Width;
				ImageBounds = new Rect(visibleRect.X * scale, visibleRect.Y * scale, visibleRect.Width * scale, visibleRect.Height * scale);
			}

			visual = new DrawingVisual();
			using (DrawingContext context = visual.RenderOpen())
			{
				// Everything below is drawn relative to AnchorPoint, so SelectionRect and
				// ImageBounds are in picture-local coordinates. GetMousePosition subtracts the
				// same AnchorPoint so hit tests use that space.
				context.PushTransform(new TranslateTransform(AnchorPoint.X, AnchorPoint.Y));

				// Draw the bitmap
				context.DrawImage(this.SourceImage, SelectionRect);

				//draw the crop region
				Geometry pictureGeometry = new RectangleGeometry(SelectionRect);
				Geometry cropGeometry = DrawingHelper.CreateShapeGeometry(ImageBounds, Shape);
				// Merges the picture rect with the crop shape. This fill is what masks the picture
				// around the crop.
				Geometry maskGeometry = new CombinedGeometry((GeometryCombineMode)PackedDataReader.ReadInt32(364), pictureGeometry, cropGeometry);
				context.DrawGeometry(new SolidColorBrush(Color.FromArgb((byte)PackedDataReader.ReadInt32(368),
																		(byte)PackedDataReader.ReadInt32(372),
																		(byte)PackedDataReader.ReadInt32(376),
																		(byte)PackedDataReader.ReadInt32(380))), null, maskGeometry);
				// Draw a red border around the crop region
				context.DrawRectangle(null, new Pen(Brushes.Red, PackedDataReader.ReadDouble(384)), ImageBounds);
			}

			container.Children.Add(visual);
		}

		private void myDrawingView_SizeChanged(Object sender, SizeChangedEventArgs e)
		{
		}


		/// <summary>
		/// Follows the mouse over the drawing view
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e">The mouse move event</param>
		private void onScreenDrawingView_MouseMove(Object sender, MouseEventArgs e)
		{
			// With the button state matched, a move resizes or moves the crop. Otherwise it only
			// updates the hover cursor.
			if (e.LeftButton == (MouseButtonState)PackedDataReader.ReadInt32(392))
			{
				performDragSize(e);
			}
			else
			{
			    performDragMove(e);         // We just follow the mouse, changing the cursor icons
            }

			// The ratio label follows every move, not just the end of a drag.
			updateStatusLabel();
		}


		private void performDragMove(MouseEventArgs e)
		{
			Point mousePoint = GetMousePosition(e);
			// The hit areas are tested in order: inside first, then left, right, top and bottom,
			// and the first match wins. The edge bands use strict comparisons, so an exact corner
			// point matches no edge.
			Rect insideArea = DrawingHelper.AdjustRect(this.ImageBounds,
												  PackedDataReader.ReadDouble(476),
												  PackedDataReader.ReadDouble(484));

			// Change the mouse cursor icon based on where we are with respect to the selected crop region.
			if (insideArea.Contains(mousePoint)){
                // Inside the crop rectangle
				this.OnScreenDrawingView.Cursor = Cursors.ScrollAll;
				return;
			}
			if (Math.Abs(mousePoint.X - ImageBounds.X) < PackedDataReader.ReadDouble(492))
			{
				if ((mousePoint.Y < (ImageBounds.Y + ImageBounds.Height)) && (mousePoint.Y > ImageBounds.Y))
				{
					// Left side
					this.OnScreenDrawingView.Cursor = Cursors.ScrollWE;
					return;
				}
			}
			if (Math.Abs(mousePoint.X - (ImageBounds.X + ImageBounds.Width)) < PackedDataReader.ReadDouble(500))
			{
				if ((mousePoint.Y < (ImageBounds.Y + ImageBounds.Height)) && (mousePoint.Y > ImageBounds.Y))
				{
					// Right side
					this.OnScreenDrawingView.Cursor = Cursors.ScrollWE;
					return;
				}
			}
			if (Math.Abs(mousePoint.Y - ImageBounds.Y) < PackedDataReader.ReadDouble(508))
			{
				if ((mousePoint.X < (ImageBounds.X + ImageBounds.Width)) && (mousePoint.X > ImageBounds.X))
				{
					// Top side
					this.OnScreenDrawingView.Cursor = Cursors.ScrollNS;
					return;
				}
			}
			if (Math.Abs(mousePoint.Y - (ImageBounds.Y + ImageBounds.Height)) < PackedDataReader.ReadDouble(516))
			{
				if ((mousePoint.X < (ImageBounds.X + ImageBounds.Width)) && (mousePoint.X > ImageBounds.X))
				{
					// Bottom side
					this.OnScreenDrawingView.Cursor = Cursors.ScrollNS;
					return;
				}
			}
			this.OnScreenDrawingView.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// Left mouse down Event Handler to crop
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void onScreenDrawingView_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
		{
			// CurrentDrag is reset before the hit tests, and all three points start at the press
			// point, so nothing carries over from an earlier drag.
			this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(524);

			Point mouseDownP = GetMousePosition(e);        // Get the mouse Point from the user
			this.PressPoint = mouseDownP;
			this.PreviousPoint = mouseDownP;
			this.LastPoint = mouseDownP;

			Rect insideArea = DrawingHelper.AdjustRect(this.ImageBounds,
												  PackedDataReader.ReadDouble(528),
												  PackedDataReader.ReadDouble(536));
			// The inside test runs before the edge tests, in the same order as performDragMove, so
			// a press does what the hover cursor showed.
			if (insideArea.Contains(mouseDownP))
			{
				this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(544);
				this.OnScreenDrawingView.Cursor = Cursors.ScrollAll;
			}
			else if (!selectEdge(mouseDownP))
			{
				this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(596);
			}

			updateStatusLabel();
		}

		/// <summary>
		/// Starts a resize when the point lies on an edge of the crop rectangle
		/// </summary>
		private bool selectEdge(Point mouseDownP)
		{
			if (Math.Abs(mouseDownP.X - ImageBounds.X) < PackedDataReader.ReadDouble(548))
			{
				if ((mouseDownP.Y < (ImageBounds.Y + ImageBounds.Height)) && (mouseDownP.Y > ImageBounds.Y))
				{
					//Left side
					this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(556);
					this.OnScreenDrawingView.Cursor = Cursors.ScrollWE;
					return true;
				}
			}
			if (Math.Abs(mouseDownP.X - (ImageBounds.X + ImageBounds.Width)) < PackedDataReader.ReadDouble(560))
			{
				if ((mouseDownP.Y < (ImageBounds.Y + ImageBounds.Height)) && (mouseDownP.Y > ImageBounds.Y))
				{
					//Right side
					this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(568);
					this.OnScreenDrawingView.Cursor = Cursors.ScrollWE;
					return true;
				}
			}
			if (Math.Abs(mouseDownP.Y - ImageBounds.Y) < PackedDataReader.ReadDouble(572))
			{
				if ((mouseDownP.X < (ImageBounds.X + ImageBounds.Width)) && (mouseDownP.X > ImageBounds.X))
				{
					//Top side
					this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(580);
					this.OnScreenDrawingView.Cursor = Cursors.ScrollNS;
					return true;
				}
			}
			if (Math.Abs(mouseDownP.Y - (ImageBounds.Y + ImageBounds.Height)) < PackedDataReader.ReadDouble(584))
			{
				if ((mouseDownP.X < (ImageBounds.X + ImageBounds.Width)) && (mouseDownP.X > ImageBounds.X))
				{
					//Bottom side
					this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(592);
					this.OnScreenDrawingView.Cursor = Cursors.ScrollNS;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Mouse up event Handler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void onScreenDrawingView_MouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
		{
			Point mouseUpPoint = GetMousePosition(e);
			// PreviousPoint keeps the position from before this release.
			this.PreviousPoint = this.LastPoint;
			this.LastPoint = mouseUpPoint;

			// The cursor is reset only when a drag state was set, but CurrentDrag is reset on
			// every release.
			if (this.CurrentDrag != 0)
			{
				this.OnScreenDrawingView.Cursor = Cursors.Arrow;
			}
			this.CurrentDrag = (SeverityLevel)PackedDataReader.ReadInt32(600);

			updateStatusLabel();
		}

		//------------------------------------------------------------------------------------------------------------------------

		private void onScreenDrawingView_MouseLeave(Object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Mouse position relative to the drawn picture
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		public Point GetMousePosition(MouseEventArgs e)
		{
			// This returns the same local space as SelectionRect and ImageBounds, because drawing
			// is translated by AnchorPoint.
			Point thePoint = e.GetPosition(OnScreenDrawingView);
			return new Point(thePoint.X - this.AnchorPoint.X, thePoint.Y - this.AnchorPoint.Y);
		}

		/// <summary>
		/// Check if the rectangle lies within the drawn picture
		/// </summary>
		/// <param name="rect1"></param>
		/// <returns></returns>
		public bool IsInsideSelection(Rect rect1)
		{
			// Only a rect with all four corners inside the adjusted picture rect and with both
			// size checks passed reaches the first return. Any failed check falls through to the
			// second return.
			Rect area = DrawingHelper.AdjustRect(SelectionRect,
												 PackedDataReader.ReadDouble(604),
												 PackedDataReader.ReadDouble(612));
			if (area.Contains(new Point(rect1.X, rect1.Y)))
			{
				if (area.Contains(new Point(rect1.X + rect1.Width, rect1.Y)))
				{
					if (area.Contains(new Point(rect1.X, rect1.Y + rect1.Height)))
					{
						if (area.Contains(new Point(rect1.X + rect1.Width, rect1.Y + rect1.Height)))
						{
							if (rect1.Width > PackedDataReader.ReadDouble(620))
							{
								if (rect1.Height > PackedDataReader.ReadDouble(628))
								{
									return PackedDataReader.ReadInt32(636) != 0;
								}
							}
						}
					}
				}
			}
			return PackedDataReader.ReadInt32(640) != 0;
		}


		//------------------------------------------------------------------------------------------------------------------------
		//
		// User Interface and Event Processing Functions
		//
		//------------------------------------------------------------------------------------------------------------------------

		/// <summary>
		/// Button click event handler that quits crop and close the window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Cancel_Click(Object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Button click event handler that crops the image and close the window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Crop_Click(object sender, RoutedEventArgs e)
		{
			// With a zero-height crop this division gives infinity or NaN rather than throwing.
			double newAspectRatio = this.ImageBounds.Width / this.ImageBounds.Height;
			// Both coordinates and the size are divided by the picture's drawn size, so the
			// viewport is relative to the picture and does not depend on the window size. A crop
			// 250 wide on a picture drawn 500 wide gives a size of 0.5.
			Viewport targetView = new Viewport((this.ImageBounds.X + this.ImageBounds.Width * PackedDataReader.ReadDouble(644)) / this.SelectionRect.Width,
											   (this.ImageBounds.Y + this.ImageBounds.Height * PackedDataReader.ReadDouble(652)) / this.SelectionRect.Height,
											   this.ImageBounds.Width / this.SelectionRect.Width);
			// Owner must be a MainWindow2. Any other owner fails this cast, and a null owner fails
			// on the next call.
			MainWindow2 mainWindow = ((MainWindow2)this.Owner);
			mainWindow.InsertElement(newAspectRatio, targetView, this.Options);
			// The result goes to the owner before closing. Cancel and Remove Crop close without
			// calling the owner.
			this.Close();
		}

		/// <summary>
		/// Button click event handler that quits crop and close the window
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RemoveCrop_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Shows the current crop ratio
		/// </summary>
		private void updateStatusLabel()
		{
			this.StatusLabel.Content = GetRatioText();
		}
		//------------------------------------------------------------------------------------------------------------------------
	}



}
