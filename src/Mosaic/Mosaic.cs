/*
 * Provides a font picker, a compression-quality dialog and an image crop dialog for a WPF
 * application, plus a static catalog that fills and validates the font picker. FontCatalog builds
 * its family, style and weight lists on first access and hands the same instances to every
 * FontDialogWindow, whose text boxes parse typed values through the catalog and move the list
 * selection to match. CompressionQualityWindow copies its slider into a public field. CropWindow
 * is opened through ShowFor, which clears its layout state. Its first draw fits the image into the
 * preview and derives an on-screen CropRect, its mouse handlers hit-test and drag that rectangle
 * in image-local coordinates, and Crop_Click turns it back into fractions of the image for the
 * owner MainWindow.
 */
#pragma warning disable 1591

namespace Mosaic {
    /// <summary>
    /// AssemblyInfoAttribute
    /// </summary>
    public class AssemblyInfoAttribute : System.Attribute {
        
        /// <summary>
        /// AssemblyInfoAttribute Constructor
        /// </summary>
        public AssemblyInfoAttribute(string str) {
        }
    }
}

namespace Mosaic {
	using System;
	
	using System.Collections;
	
	using System.Collections.Generic;
	
	using System.Collections.ObjectModel;
	
	
	using System.Windows;
	
	using System.Windows.Automation;
	
	using System.Windows.Controls;
	
	using System.Windows.Controls.Primitives;
	
	
	using System.Windows.Media;
	
    
	
	/// <summary>
	/// Static choice lists and string converters shared by all font dialogs; each list is filled on
	/// its first get and the same instance is returned afterwards, so a change to it is seen by
	/// every later caller.
	/// </summary>
	public class FontCatalog
	{
		/// <summary>
		/// Null until FontFamilyChoices is first read, then a separate collection filled from
		/// Fonts.SystemFontFamilies at that moment; it is never refilled.
		/// </summary>
		private static Collection<FontFamily> fontFamilies;
		private static Collection<FontStyle> fontStyles;
		private static Collection<FontWeight> fontWeights;
		public static ICollection<FontFamily> FontFamilyChoices
		{
			get
			{
				if (fontFamilies == null)
				{
					fontFamilies = new Collection<FontFamily>();
					foreach (FontFamily current in Fonts.SystemFontFamilies)
					{
						fontFamilies.Add(current);
					}
				}
				return fontFamilies;
			}
		}
		/// <summary>
		/// Non-generic ICollection is enough for ItemsSource; the three styles appear in the order
		/// added.
		/// </summary>
		public static System.Collections.ICollection FontStyleChoices
		{
			get
			{
				if (fontStyles == null)
				{
					fontStyles = new Collection<FontStyle>();
					fontStyles.Add(FontStyles.Normal);
					fontStyles.Add(FontStyles.Oblique);
					fontStyles.Add(FontStyles.Italic);
				}
				return fontStyles;
			}
		}
		/// <summary>
		/// The list box shows these ten weights in this order, not sorted by weight value.
		/// </summary>
		public static System.Collections.ICollection FontWeightChoices
		{
			get
			{
				if (fontWeights == null)
				{
					fontWeights = new Collection<FontWeight>();
					fontWeights.Add(FontWeights.Thin);
					fontWeights.Add(FontWeights.Light);
					fontWeights.Add(FontWeights.Normal);
					fontWeights.Add(FontWeights.Medium);
					fontWeights.Add(FontWeights.Heavy);
					fontWeights.Add(FontWeights.SemiBold);
					fontWeights.Add(FontWeights.Bold);
					fontWeights.Add(FontWeights.ExtraLight);
					fontWeights.Add(FontWeights.ExtraBold);
					fontWeights.Add(FontWeights.ExtraBlack);
				}
				return fontWeights;
			}
		}
		/// <summary>
		/// Any exception thrown while FontStyleConverter converts the text becomes false instead of
		/// escaping.
		/// </summary>
		public static bool IsValidFontStyle(string text)
		{
			bool result;
			try
			{
				FontStyleConverter fontStyleConverter = new FontStyleConverter();
				fontStyleConverter.ConvertFromString(text);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Unlike IsValidFontStyle, this lets the converter's exception escape, so callers test the
		/// text first, as the dialog's text handlers do.
		/// </summary>
		public static FontStyle ParseFontStyle(string text)
		{
			FontStyleConverter fontStyleConverter = new FontStyleConverter();
			return (FontStyle)fontStyleConverter.ConvertFromString(text);
		}
		/// <summary>
		/// Same pattern as IsValidFontStyle, using FontWeightConverter.
		/// </summary>
		public static bool IsValidFontWeight(string text)
		{
			bool result;
			try
			{
				FontWeightConverter fontWeightConverter = new FontWeightConverter();
				fontWeightConverter.ConvertFromString(text);
				result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}
		public static FontWeight ParseFontWeight(string text)
		{
			FontWeightConverter fontWeightConverter = new FontWeightConverter();
			return (FontWeight)fontWeightConverter.ConvertFromString(text);
		}
	}
}

namespace Mosaic
{
	using System;
	
	using System.Collections;
	
	using System.Collections.ObjectModel;
	
	
	using System.Windows;
	
	using System.Windows.Automation;
	
	using System.Windows.Controls;
	
	using System.Windows.Controls.Primitives;
	
	
	using System.Windows.Media;
	
	public partial class FontDialogWindow : Window
	{
		/// <summary>
		/// Declared with new, so through a FontDialogWindow reference this reads and writes the
		/// list selection, not the window's own font; the setter also scrolls the chosen entry into
		/// view.
		/// </summary>
		public new FontFamily FontFamily
		{
			get
			{
				return (FontFamily)this.FontFamilyListBox.SelectedItem;
			}
			set
			{
				this.FontFamilyListBox.SelectedItem = value;
				this.FontFamilyListBox.ScrollIntoView(value);
			}
		}
		/// <summary>
		/// Hides Window.FontStyle in the same way, backed by FontStyleListBox.
		/// </summary>
		public new FontStyle FontStyle
		{
			get
			{
				return (FontStyle)this.FontStyleListBox.SelectedItem;
			}
			set
			{
				this.FontStyleListBox.SelectedItem = value;
				this.FontStyleListBox.ScrollIntoView(value);
			}
		}
		public new FontWeight FontWeight
		{
			get
			{
				return (FontWeight)this.FontWeightListBox.SelectedItem;
			}
			set
			{
				this.FontWeightListBox.SelectedItem = value;
				this.FontWeightListBox.ScrollIntoView(value);
			}
		}
		/// <summary>
		/// ItemsSource is assigned after InitializeComponent, which creates the named list boxes;
		/// each gets the catalog's shared list.
		/// </summary>
		public FontDialogWindow()
		{
			InitializeComponent();
			this.FontFamilyListBox.ItemsSource = FontCatalog.FontFamilyChoices;
			this.FontStyleListBox.ItemsSource = FontCatalog.FontStyleChoices;
			this.FontWeightListBox.ItemsSource = FontCatalog.FontWeightChoices;
		}
		/// <summary>
		/// Setting DialogResult on a window shown with ShowDialog also closes it.
		/// </summary>
		private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.DialogResult = new bool?(true);
		}
		/// <summary>
		/// Every text change builds a FontFamily from the raw text and tries to select it, with no
		/// validity test, unlike style and weight.
		/// </summary>
		private void fontFamilyTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			this.FontFamily = new FontFamily(this.FontFamilyTextBox.Text);
		}
		/// <summary>
		/// Text that does not parse, such as a partly typed name, leaves the previous selection in
		/// place; valid text is converted twice, once to test and once to parse.
		/// </summary>
		private void fontStyleTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (FontCatalog.IsValidFontStyle(this.FontStyleTextBox.Text))
			{
				this.FontStyle = FontCatalog.ParseFontStyle(this.FontStyleTextBox.Text);
			}
		}
		private void fontWeightTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			if (FontCatalog.IsValidFontWeight(this.FontWeightTextBox.Text))
			{
				this.FontWeight = FontCatalog.ParseFontWeight(this.FontWeightTextBox.Text);
			}
		}
	}
}

namespace Mosaic {
	using System;
	
	using System.Collections;
	
	using System.Collections.ObjectModel;
	
	
	using System.Windows;
	
	using System.Windows.Automation;
	
	using System.Windows.Controls;
	
	using System.Windows.Controls.Primitives;
	
	
	using System.Windows.Media;
	
	public partial class CompressionQualityWindow : Window
	{
        /// <summary>
        /// Last slider value, read by the caller after the dialog closes; starts at 0.95 and is set
        /// again in the constructor.
        /// </summary>
        public double Compression = 0.95;
		public CompressionQualityWindow()
		{
			this.InitializeComponent();
			this.Compression = 0.95;
			this.CompressionSlider.Value = 0.95;
		}
		/// <summary>
		/// Tracks every slider change, so after a cancel Compression still holds the last slider
		/// value; only DialogResult tells confirm from cancel.
		/// </summary>
		private void changeCompression(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
		{
			this.Compression = this.CompressionSlider.Value;
		}
		private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.DialogResult = new bool?(true);
			base.Close();
		}
		private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.DialogResult = new bool?(false);
			base.Close();
		}
	}
}

namespace Mosaic {
	using System;
	
	using System.Collections;
	
	using System.Collections.Generic;
	
	using System.Collections.ObjectModel;
	
	
	using System.Windows;
	
	using System.Windows.Automation;
	
	using System.Windows.Controls;
	
	using System.Windows.Controls.Primitives;
	
	
	using System.Windows.Input;
	
	using System.Windows.Media;
	
	using System.Windows.Media.Imaging;
	
	public partial class CropWindow : Window
	{
		/// <summary>
		/// Tolerance, in image-local units, used by UpdateCursor and the mouse-down handler both
		/// for the interior inset and for the distance to each edge.
		/// </summary>
		public const double HandleSize = 4.0;
		public BitmapImage SourceImage;
		/// <summary>
		/// Target width/height ratio; ShowFor requires it to be positive when IsFixedRatio is set,
		/// and DrawCropContent uses it for the initial crop whenever it is positive, even with a
		/// free ratio.
		/// </summary>
		public double FixedAspect;
		/// <summary>
		/// Incoming region, read only when the initial CropRect is computed.
		/// </summary>
		public ImageCropRegion CropRegion;
		public bool IsFixedRatio;
		public CropAspectMode ShapeMode;
		public Dictionary<string, object> Options;
		/// <summary>
		/// Displayed image size at origin (0,0) in image-local space; a zero rect means no layout
		/// yet and makes the next draw fit the image.
		/// </summary>
		public Rect ImageBounds;
		/// <summary>
		/// Top-left of the displayed image inside PreviewView; drawing translates by it and
		/// GetLocalPosition subtracts it, so CropRect and mouse points share one space.
		/// </summary>
		public Point ImageOffset;
		public Rect CropRect;
		/// <summary>
		/// None outside a drag, and also when the press landed outside the crop.
		/// </summary>
		public LayoutMode ActiveHandle;
		/// <summary>
		/// Stored at press only; drag steps use PreviousPoint and CurrentPoint instead.
		/// </summary>
		public Point DragOrigin;
		public Point CurrentPoint;
		public Point PreviousPoint;
		public CropWindow()
		{
			this.InitializeComponent();
			// Must follow InitializeComponent, which creates PreviewView.
			this.PreviewView.Drawer = this;
		}
		public void ShowFor(BitmapImage image, double aspect, ImageCropRegion region, bool fixedRatio, CropAspectMode shapeMode, Dictionary<string, object> options)
		{
			if (image == null)
			{
				return;
			}
			// Zeroing both rects makes DrawCropContent refit and recompute the crop from region
			// for this image.
			this.ImageBounds = new Rect(0.0, 0.0, 0.0, 0.0);
			this.CropRect = new Rect(0.0, 0.0, 0.0, 0.0);
			this.SourceImage = image;
			this.CropRegion = region;
			this.IsFixedRatio = fixedRatio;
			this.FixedAspect = aspect;
			this.ShapeMode = shapeMode;
			this.Options = options;
			// The negated test also catches NaN, since !(NaN > 0.0) is true.
			if (this.IsFixedRatio && !(this.FixedAspect > 0.0))
			{
				throw new System.Exception("CropWindow: crop: this should never happen");
			}
			// Removing the crop is offered only for CropAspectMode.Rectangle with a free ratio.
			if (this.ShapeMode == CropAspectMode.Rectangle && !this.IsFixedRatio)
			{
				this.RemoveCropButton.Visibility = System.Windows.Visibility.Visible;
			}
			else
			{
				this.RemoveCropButton.Visibility = System.Windows.Visibility.Collapsed;
			}
			// Blocks until the window closes through Cancel, Crop or Remove.
			base.ShowDialog();
		}
		/// <summary>
		/// With a free ratio this is the crop's current shape, e.g. 150x50 gives 3, so a Shift-drag
		/// keeps the proportions the crop had before that step.
		/// </summary>
		public double GetAspectRatio()
		{
			double result;
			if (this.IsFixedRatio)
			{
				result = this.FixedAspect;
			}
			else
			{
				result = this.CropRect.Width / this.CropRect.Height;
			}
			return result;
		}
		public string FormatRatioText()
		{
			string result;
			if (this.CropRect.Height > 0.0 && !this.IsFixedRatio)
			{
				// "0.##" trims to two decimals, e.g. 640/480 shows "Width/Height: 1.33"; fixed
				// ratios and zero height show nothing.
				result = string.Format("Width/Height: {0:0.##}", this.CropRect.Width / this.CropRect.Height);
			}
			else
			{
				result = "";
			}
			return result;
		}
		/// <summary>
		/// Rebuilds the whole visual tree on every call; the gray background is added first so the
		/// image and crop overlay draw on top of it.
		/// </summary>
		public void DrawBackdrop(VisualCollection visuals, double width, double height)
		{
			visuals.Clear();
			ContainerVisual containerVisual = new ContainerVisual();
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				drawingContext.DrawRectangle(Brushes.LightGray, null, new Rect(0.0, 0.0, width, height));
			}
			containerVisual.Children.Add(drawingVisual);
			this.DrawCropContent(containerVisual, new Rect(0.0, 0.0, width, height));
			visuals.Add(containerVisual);
		}
		public void DrawCropContent(ContainerVisual container, Rect bounds)
		{
			if (this.SourceImage == null)
			{
				return;
			}
			// Fitting runs only while ImageBounds is zero, i.e. the first draw after ShowFor;
			// later draws reuse the same offset and bounds.
			if (Rect.Equals(this.ImageBounds, new Rect(0.0, 0.0, 0.0, 0.0)))
			{
				Rect area = GeometryHelpers.InsetRect(bounds, 3.0, 3.0);
				Rect cropTarget;
				// Wider than the area fits to width and centres vertically: image 400x200 in a
				// 300x200 area (2 > 1.5) gives height 150, offset Y = area.Y + 25, ImageBounds
				// 300x150.
				if (this.SourceImage.Width / this.SourceImage.Height > area.Width / area.Height)
				{
					double heightPerWidth = this.SourceImage.Height / this.SourceImage.Width;
					double height = area.Width * heightPerWidth;
					this.ImageOffset = new Point(area.X, area.Y + (area.Height - height) * 0.5);
					this.ImageBounds = new Rect(0.0, 0.0, area.Width, height);
				}
				else
				{
					double widthPerHeight = this.SourceImage.Width / this.SourceImage.Height;
					double width = area.Height * widthPerHeight;
					this.ImageOffset = new Point(area.X + (area.Width - width) * 0.5, area.Y);
					this.ImageBounds = new Rect(0.0, 0.0, width, area.Height);
				}
				// cropTarget supplies only a shape: FixedAspect:1 when positive, otherwise the
				// displayed image proportions.
				if (this.FixedAspect > 0.0)
				{
					cropTarget = new Rect(0.0, 0.0, this.FixedAspect, 1.0);
				}
				else
				{
					cropTarget = this.ImageBounds;
				}
				Rect imageCrop = MosaicEditorBase.ComputeImageRect(this.SourceImage, cropTarget, this.CropRegion);
				// ComputeImageRect's result is treated as source-image units and scaled to the
				// preview; with 300/400 = 0.75, an X of 40 becomes 30.
				double scale = this.ImageBounds.Width / this.SourceImage.Width;
				this.CropRect = new Rect(imageCrop.X * scale, imageCrop.Y * scale, imageCrop.Width * scale, imageCrop.Height * scale);
			}
			DrawingVisual drawingVisual = new DrawingVisual();
			using (DrawingContext drawingContext = drawingVisual.RenderOpen())
			{
				drawingContext.PushTransform(new TranslateTransform(this.ImageOffset.X, this.ImageOffset.Y));
				drawingContext.DrawImage(this.SourceImage, this.ImageBounds);
				Geometry imageGeometry = new RectangleGeometry(this.ImageBounds);
				Geometry cropGeometry = GeometryHelpers.CreateShapeGeometry(this.CropRect, this.ShapeMode);
				// Darkens the image minus the crop shape from CreateShapeGeometry, so a
				// non-rectangular shape shows through; the yellow outline is always CropRect's
				// bounding rectangle.
				Geometry outsideGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, imageGeometry, cropGeometry);
				drawingContext.DrawGeometry(new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)), null, outsideGeometry);
				drawingContext.DrawRectangle(null, new Pen(Brushes.Yellow, 3.0), this.CropRect);
			}
			container.Children.Add(drawingVisual);
		}
		private void myDrawingView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}
		/// <summary>
		/// With the left button down the move is a drag step; otherwise it only updates the cursor.
		/// The ratio label refreshes either way.
		/// </summary>
		private void onScreenDrawingView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				this.DragCrop(e);
			}
			else
			{
				this.UpdateCursor(e);
			}
			this.UpdateRatioLabel();
		}
		private void DragCrop(System.Windows.Input.MouseEventArgs args)
		{
			Point point = this.GetLocalPosition(args);
			this.PreviousPoint = this.CurrentPoint;
			this.CurrentPoint = point;
			// Deltas are per event, measured from the previous move, not from DragOrigin.
			double deltaX = this.CurrentPoint.X - this.PreviousPoint.X;
			double deltaY = this.CurrentPoint.Y - this.PreviousPoint.Y;
			// Shift forces the ratio even on a free crop, using the ratio before this step.
			bool keepRatio = this.IsFixedRatio || System.Windows.Input.Keyboard.IsKeyDown(Key.LeftShift) || System.Windows.Input.Keyboard.IsKeyDown(Key.RightShift);
			// If ActiveHandle is None, rect stays zero, fails IsValidCrop's size test, and the
			// crop does not change.
			Rect rect = new Rect(0.0, 0.0, 0.0, 0.0);
			if (this.ActiveHandle == LayoutMode.Move)
			{
				rect = new Rect(this.CropRect.X + deltaX, this.CropRect.Y + deltaY, this.CropRect.Width, this.CropRect.Height);
			}
			else if (this.ActiveHandle == LayoutMode.LeftEdge)
			{
				rect = new Rect(this.CropRect.X + deltaX, this.CropRect.Y, this.CropRect.Width - deltaX, this.CropRect.Height);
				if (keepRatio)
				{
					double height = rect.Width * (1.0 / this.GetAspectRatio());
					// Bottom edge stays put: ratio 2, width 120 gives height 60, and Y = 10 + 50 -
					// 60 = 0 for a crop at Y 10 with height 50.
					rect = new Rect(rect.X, rect.Y + rect.Height - height, rect.Width, height);
				}
			}
			else if (this.ActiveHandle == LayoutMode.RightEdge)
			{
				rect = new Rect(this.CropRect.X, this.CropRect.Y, this.CropRect.Width + deltaX, this.CropRect.Height);
				if (keepRatio)
				{
					double height = rect.Width * (1.0 / this.GetAspectRatio());
					// Top edge stays put and only the height follows the new width.
					rect = new Rect(rect.X, rect.Y, rect.Width, height);
				}
			}
			else if (this.ActiveHandle == LayoutMode.BottomEdge)
			{
				rect = new Rect(this.CropRect.X, this.CropRect.Y, this.CropRect.Width, this.CropRect.Height + deltaY);
				if (keepRatio)
				{
					double width = rect.Height * this.GetAspectRatio();
					// Left edge stays put and only the width follows the new height.
					rect = new Rect(rect.X, rect.Y, width, rect.Height);
				}
			}
			else if (this.ActiveHandle == LayoutMode.TopEdge)
			{
				rect = new Rect(this.CropRect.X, this.CropRect.Y + deltaY, this.CropRect.Width, this.CropRect.Height - deltaY);
				if (keepRatio)
				{
					double width = rect.Height * this.GetAspectRatio();
					// Right edge stays put, so X moves by the change in width.
					rect = new Rect(rect.X + rect.Width - width, rect.Y, width, rect.Height);
				}
			}
			// A rejected step is dropped, not accumulated, because CurrentPoint has already
			// advanced, so the crop stops at the image border.
			if (this.IsValidCrop(rect))
			{
				this.CropRect = rect;
				this.PreviewView.InvalidateVisual();
			}
		}
		/// <summary>
		/// Gives each region the cursor the mouse-down handler assigns to the same region; Arrow
		/// means a press there does nothing.
		/// </summary>
		private void UpdateCursor(System.Windows.Input.MouseEventArgs args)
		{
			Point point = this.GetLocalPosition(args);
			if (GeometryHelpers.InsetRect(this.CropRect, HandleSize, HandleSize).Contains(point))
			{
				this.PreviewView.Cursor = Cursors.Hand;
			}
			else if (System.Math.Abs(point.X - this.CropRect.X) < HandleSize && point.Y < this.CropRect.Y + this.CropRect.Height && point.Y > this.CropRect.Y)
			{
				this.PreviewView.Cursor = Cursors.SizeWE;
			}
			else if (System.Math.Abs(point.X - (this.CropRect.X + this.CropRect.Width)) < HandleSize && point.Y < this.CropRect.Y + this.CropRect.Height && point.Y > this.CropRect.Y)
			{
				this.PreviewView.Cursor = Cursors.SizeWE;
			}
			else if (System.Math.Abs(point.Y - this.CropRect.Y) < HandleSize && point.X < this.CropRect.X + this.CropRect.Width && point.X > this.CropRect.X)
			{
				this.PreviewView.Cursor = Cursors.SizeNS;
			}
			else if (System.Math.Abs(point.Y - (this.CropRect.Y + this.CropRect.Height)) < HandleSize && point.X < this.CropRect.X + this.CropRect.Width && point.X > this.CropRect.X)
			{
				this.PreviewView.Cursor = Cursors.SizeNS;
			}
			else
			{
				this.PreviewView.Cursor = Cursors.Arrow;
			}
		}
		private void onScreenDrawingView_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			this.ActiveHandle = LayoutMode.None;
			Point point = this.GetLocalPosition(e);
			this.DragOrigin = point;
			this.PreviousPoint = point;
			this.CurrentPoint = point;
			// The interior test comes first, so a point matching both it and an edge test starts a
			// move. This order and the HandleSize tolerance must match UpdateCursor, so the cursor always
			// shows what a press will do.
			if (GeometryHelpers.InsetRect(this.CropRect, HandleSize, HandleSize).Contains(point))
			{
				this.ActiveHandle = LayoutMode.Move;
				this.PreviewView.Cursor = Cursors.Hand;
			}
			else if (System.Math.Abs(point.X - this.CropRect.X) < HandleSize && point.Y < this.CropRect.Y + this.CropRect.Height && point.Y > this.CropRect.Y)
			{
				this.ActiveHandle = LayoutMode.LeftEdge;
				this.PreviewView.Cursor = Cursors.SizeWE;
			}
			else if (System.Math.Abs(point.X - (this.CropRect.X + this.CropRect.Width)) < HandleSize && point.Y < this.CropRect.Y + this.CropRect.Height && point.Y > this.CropRect.Y)
			{
				this.ActiveHandle = LayoutMode.RightEdge;
				this.PreviewView.Cursor = Cursors.SizeWE;
			}
			else if (System.Math.Abs(point.Y - this.CropRect.Y) < HandleSize && point.X < this.CropRect.X + this.CropRect.Width && point.X > this.CropRect.X)
			{
				this.ActiveHandle = LayoutMode.TopEdge;
				this.PreviewView.Cursor = Cursors.SizeNS;
			}
			else if (System.Math.Abs(point.Y - (this.CropRect.Y + this.CropRect.Height)) < HandleSize && point.X < this.CropRect.X + this.CropRect.Width && point.X > this.CropRect.X)
			{
				this.ActiveHandle = LayoutMode.BottomEdge;
				this.PreviewView.Cursor = Cursors.SizeNS;
			}
			else
			{
				this.ActiveHandle = LayoutMode.None;
			}
			this.UpdateRatioLabel();
		}
		/// <summary>
		/// Clearing ActiveHandle makes later moves without the button only update the cursor; the
		/// Arrow cursor is restored only if a drag was active.
		/// </summary>
		private void onScreenDrawingView_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			Point point = this.GetLocalPosition(e);
			this.PreviousPoint = this.CurrentPoint;
			this.CurrentPoint = point;
			if (this.ActiveHandle != LayoutMode.None)
			{
				this.PreviewView.Cursor = Cursors.Arrow;
			}
			this.ActiveHandle = LayoutMode.None;
			this.UpdateRatioLabel();
		}
		private void onScreenDrawingView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
		}
		/// <summary>
		/// Matches the TranslateTransform in DrawCropContent, so the result is in CropRect's
		/// coordinate space.
		/// </summary>
		public Point GetLocalPosition(System.Windows.Input.MouseEventArgs args)
		{
			Point position = args.GetPosition(this.PreviewView);
			return new Point(position.X - this.ImageOffset.X, position.Y - this.ImageOffset.Y);
		}
		/// <summary>
		/// Valid when all four corners lie within ImageBounds, with a -1E-08 inset as a tiny
		/// rounding tolerance, and both sides exceed 20 units. Rect.Contains counts edge points as
		/// inside.
		/// </summary>
		public bool IsValidCrop(Rect candidate)
		{
			Rect rect = GeometryHelpers.InsetRect(this.ImageBounds, -1E-08, -1E-08);
			return rect.Contains(new Point(candidate.X, candidate.Y)) && rect.Contains(new Point(candidate.X + candidate.Width, candidate.Y)) && rect.Contains(new Point(candidate.X, candidate.Y + candidate.Height)) && rect.Contains(new Point(candidate.X + candidate.Width, candidate.Y + candidate.Height)) && candidate.Width > 20.0 && candidate.Height > 20.0;
		}
		private void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			base.Close();
		}
		private void Crop_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			double ratio = this.CropRect.Width / this.CropRect.Height;
			// Passes centre and width as fractions of the displayed image: CropRect (50,25,100,50)
			// in 300x150 gives centre (0.333, 0.333) and width 0.333, along with ratio 2 and the
			// options, to the owner, which must be a MainWindow.
			ImageCropRegion region = new ImageCropRegion((this.CropRect.X + this.CropRect.Width * 0.5) / this.ImageBounds.Width, (this.CropRect.Y + this.CropRect.Height * 0.5) / this.ImageBounds.Height, this.CropRect.Width / this.ImageBounds.Width);
			((MainWindow)base.Owner).CropSelectedTo(ratio, region, this.Options);
			base.Close();
		}
		private void RemoveCrop_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			// Closes without calling the owner, unlike Crop_Click.
			base.Close();
		}
		private void UpdateRatioLabel()
		{
			this.RatioLabel.Content = this.FormatRatioText();
		}
		/// <summary>
		/// Binds the named instance method on this window as a delegate of the requested type
		/// through Delegate.CreateDelegate.
		/// </summary>
		[global::System.Diagnostics.DebuggerNonUserCode, global::System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate CreateHandler(global::System.Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}
	}
}
