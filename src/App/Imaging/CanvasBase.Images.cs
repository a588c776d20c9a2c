using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using Newtonsoft.Json;
using System.Collections;
using System.Text;
namespace App.Imaging
{
    abstract partial class CanvasBase : ClampedRange
    {
        #region Fields and properties
        public MainWindow2 ActiveTool;
        /// <summary>
        /// Loaded bitmaps, keyed by their path.
        /// </summary>
        public Dictionary<string, BitmapImage> ImageCache;
        public long MosaicHeight;
        public long MosaicWidth;
        public long Generation;
        public string ImagePath;
        public BitmapImage CurrentImage;
        public Color BackgroundColor;
        public Viewport Fit;
        public PhaseKind Mode;
        public ArrayList Items;
        public double Scale;
        public bool IsSnapEnabled;
        public int GridSpacing;
        public double Delay;
        public bool IsCached;
        public bool IsDragging;
        public BitmapImage TextIcon;
        #endregion

        /// <summary>
        /// Opens the crop window for the current image.
        /// </summary>
        public void Render()
        {
            CropWindow cropWindow = new CropWindow();
            cropWindow.Owner = ActiveTool;
            Dictionary<string, object> outputLayers = new Dictionary<string, object>();
            outputLayers.Add(PackedStringReader.ReadString(14115), PackedStringReader.ReadString(14115));

            // MosaicWidth and MosaicHeight are divided as doubles, so a zero MosaicHeight gives
            // infinity or NaN rather than throwing.
            cropWindow.SetImage(CurrentImage, (double)MosaicWidth / (double)MosaicHeight, Fit, PackedDataReader.ReadInt32(12432) != 0, (StatusCode)PackedDataReader.ReadInt32(12436), outputLayers);
        }

        /// <summary>
        /// Exactly one target must be given: a container, which gets a new DrawingVisual added, or
        /// a drawing context, which is drawn into directly. Both or neither throws.
        /// </summary>
        void DrawImageInternal(ContainerVisual container, DrawingContext defaultDrawingContext, string path, bool reload, bool useCurrentImage, Rect bounds, Viewport viewport, double opacity, double cornerRadius)
        {
            if (container != null)
            {
                if (defaultDrawingContext != null)
                {
                    throw new ArgumentException(PackedStringReader.ReadString(26535));
                }
            }

            if (container == null && defaultDrawingContext == null)
            {
                throw new ArgumentException(PackedStringReader.ReadString(26638));
            }

            // Load picture
            BitmapImage bitmap = null;
            if (useCurrentImage)
            {
                if (CurrentImage == null)
                {
                    // LoadPage is expected to fill CurrentImage. If it stays null, nothing is
                    // drawn at the null check below.
                    LoadPage(ImagePath);
                }

                bitmap = CurrentImage;
            }
            else
            {
                bitmap = LoadBitmap(path, PackedDataReader.ReadInt32(12440) != 0, PackedDataReader.ReadInt32(12444));
            }

            if (bitmap != null)
            {
                // Measure current picture size
                Rect visibleRect = ComputeVisibleRect(bitmap, bounds, viewport);

                // Calculate width and height
                double width = bounds.Width / (visibleRect.Width / bitmap.Width);
                double height = width * (bitmap.Height / bitmap.Width);

                // Calculate position
                double x = bounds.X - visibleRect.X * width / bitmap.Width;
                double y = bounds.Y - visibleRect.Y * height / bitmap.Height;

                // Build target rectangle
                Rect target = new Rect(x, y, width, height);

                // Reloading comes after target is fixed, so only the decoded resolution changes,
                // not where the picture lands.
                if (reload)
                {
                    // Reload bitmap at the target height
                    bitmap = LoadBitmap(path, PackedDataReader.ReadInt32(12448) != 0, (int)height);
                }

                // Add picture to drawing context
                double radius = PackedDataReader.ReadDouble(12452);
                // The caller's radius is used only at or above this threshold; smaller values fall
                // back to the default radius.
                if (cornerRadius >= PackedDataReader.ReadDouble(12460))
                {
                    radius = cornerRadius;
                }
                if (container != null)
                {
                    // Provide container visual
                    var dv = new DrawingVisual();
                    // Disposing the context closes it and commits the drawing to the visual.
                    using (var dc = dv.RenderOpen())
                    {
                        // The clip keeps the scaled picture, which may be larger than bounds,
                        // inside the rounded rectangle.
                        dc.PushClip(new RectangleGeometry(bounds, radius, radius));
                        dc.DrawImage(bitmap, target);
                        // Pop must match the PushClip, or the clip stays on the context's stack.
                        dc.Pop();
                    }
                    // Opacity on the visual applies to the whole drawing at once.
                    dv.Opacity = opacity;
                    container.Children.Add(dv);
                }
                else if (defaultDrawingContext != null)
                {
                    // Provide default drawing context
                    defaultDrawingContext.PushClip(new RectangleGeometry(bounds, radius, radius));
                    defaultDrawingContext.DrawImage(bitmap, target);
                    // Remove clipping
                    defaultDrawingContext.Pop();
                }
            }
        }

        void DrawBitmap(ContainerVisual container, DrawingContext defaultDrawingContext, BitmapImage bitmap, Rect bounds, Viewport viewport, double opacity)
        {
            // This follows the same exactly-one-target rule as the internal overload, but draws
            // without a clip or rounded corners.
            if (container != null && defaultDrawingContext != null)
            {
                throw new ArgumentException(PackedStringReader.ReadString(26733));
            }

            if (container == null && defaultDrawingContext == null)
            {
                throw new ArgumentException(PackedStringReader.ReadString(26840));
            }

            if (bitmap == null)
            {
                // The target checks run first, so a bad target still throws when the bitmap is
                // null.
                return;
            }

            // Measure current picture size
            Rect visibleRect = ComputeVisibleRect(bitmap, bounds, viewport);

            // Calculate width and height
            double width = bounds.Width / (visibleRect.Width / bitmap.Width);
            double height = width * (bitmap.Height / bitmap.Width);

            // Calculate position
            double x = bounds.X - visibleRect.X * width / bitmap.Width;
            double y = bounds.Y - visibleRect.Y * height / bitmap.Height;

            // Build target rectangle
            Rect target = new Rect(x, y, width, height);

            // Add picture to drawing context
            if (container != null)
            {
                // Provide container visual
                var dv = new DrawingVisual();
                using (var dc = dv.RenderOpen())
                {
                    dc.DrawImage(bitmap, target);
                }
                dv.Opacity = opacity;
                container.Children.Add(dv);
            }
            else if (defaultDrawingContext != null)
            {
                // Provide default drawing context
                defaultDrawingContext.DrawImage(bitmap, target);
            }
        }

        /// <summary>
        /// Renders the image on the specified context.
        /// </summary>
        public void DrawBitmap(DrawingContext drawingContext, BitmapImage bitmap, Rect bounds, Viewport viewport, double opacity)
        {
            // Each public overload fixes one target to null, so the exactly-one rule always holds.
            DrawBitmap((ContainerVisual)null, drawingContext, bitmap, bounds, viewport, opacity);
        }

        /// <summary>
        /// Renders the image on the specified context.
        /// </summary>
        public void DrawBitmap(ContainerVisual container, BitmapImage bitmap, Rect bounds, Viewport viewport, double opacity)
        {
            DrawBitmap(container, (DrawingContext)null, bitmap, bounds, viewport, opacity);
        }

        /// <summary>
        /// Places the text icon in the bottom-left corner of the given rectangle if it fits there.
        /// </summary>
        /// <returns>The rectangle for the text icon.</returns>
        public Rect AdjustRect(Rect rect)
        {
            // TextIcon must be loaded before this is called.
            if (rect.Width > TextIcon.Width + PackedDataReader.ReadDouble(12468))
            {
                if (rect.Height > TextIcon.Height + PackedDataReader.ReadDouble(12476))
                {
                    return new Rect(rect.X + PackedDataReader.ReadDouble(12484), rect.Y + rect.Height - PackedDataReader.ReadDouble(12492) - TextIcon.Height, TextIcon.Width, TextIcon.Height);
                }
            }

            // When the icon does not fit, a fixed rectangle is returned instead of one based on
            // rect.
            return new Rect(PackedDataReader.ReadDouble(12500), PackedDataReader.ReadDouble(12508), PackedDataReader.ReadDouble(12516), PackedDataReader.ReadDouble(12524));
        }

        /// <summary>
        /// ImageCache, TextIcon and ActiveTool are not copied. Items and CurrentImage end up shared
        /// by reference with source.
        /// </summary>
        public void CopyFrom(CanvasBase source)
        {
            IsDragging = source.IsDragging;
            BackgroundColor = source.BackgroundColor;
            ImagePath = source.ImagePath;
            CurrentImage = source.CurrentImage;
            Fit = source.Fit;
            Mode = source.Mode;
            MosaicHeight = source.MosaicHeight;
            MosaicWidth = source.MosaicWidth;
            Generation = source.Generation;
            Items = source.Items;
            CellSpacing = source.CellSpacing;
            Scale = source.Scale;
            IsSnapEnabled = source.IsSnapEnabled;
            IsCached = source.IsCached;
            GridSpacing = source.GridSpacing;
            Delay = source.Delay;
        }
        /// <summary>
        /// Loads a bitmap from file or takes it from the cache.
        /// </summary>
        public BitmapImage LoadBitmap(string path, bool fromFile, int decodeHeight)
        {
            if (fromFile)
            {
                return DrawingHelper.LoadImage(path, PackedDataReader.ReadInt32(12532) != 0, decodeHeight);
            }
            else
            {
                // A path missing from the cache throws KeyNotFoundException.
                return ImageCache[path];
            }
        }

        public string ToJson(bool detailed)
        {
            var jsonSettings = BuildDictionary(detailed);
            return JsonConvert.SerializeObject(jsonSettings, (Formatting)PackedDataReader.ReadInt32(12536));
        }
    
        private Dictionary<object, object> BuildDictionary(bool detailed)
        {
            var generateProjectSettings = new Dictionary<object, object>();
            return Serialize(generateProjectSettings, detailed);
        }

        public byte[] ToJsonBytes()
        {
            string json = ToJson(PackedDataReader.ReadInt32(12540) != 0);
            // Encoding.UTF8.GetBytes writes no byte order mark.
            return Encoding.UTF8.GetBytes(json);
        }
    }
}
