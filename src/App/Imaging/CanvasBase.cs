using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace App.Imaging {
    internal abstract partial class CanvasBase {
        /// <summary>
        /// Recursive search over keys between low and high. It is only meaningful if the entry
        /// values rise with key order, because the left half is kept whenever position is at or
        /// below the middle entry's value. The search stops when the range width matches either of
        /// two stored widths.
        /// </summary>
        public int FindPageOffset(double position, List<string> keys, int low, int high) {
            if (high == low + PackedDataReader.ReadInt32(11992)) {
                return low;
            }
            if (high == low + PackedDataReader.ReadInt32(11996)) {
                return low;
            }
            // Written as low plus half the gap rather than (low + high) divided, so that low +
            // high cannot overflow int.
            int middle = low + (high - low) / PackedDataReader.ReadInt32(12000);
            string key = keys[middle];
            FileEntry entry = ExtraProperties[key];
            if (position <= entry.cd13f1ec5bfdf30f1767e5e6606bcadb0()) {
                // The left branch bounds the range by middle plus a stored offset. The right
                // branch keeps middle itself as the new low.
                return FindPageOffset(position, keys, low, middle + PackedDataReader.ReadInt32(12004));
            }
            return FindPageOffset(position, keys, middle, high);
        }
        public Size ComputeFitSize(BitmapImage image, Point point, Size targetSize) {
            // Width is a fixed stored value and height keeps the bitmap's aspect ratio. A zero
            // PixelWidth gives an infinite or NaN height.
            Size imageSize = new Size(PackedDataReader.ReadDouble(12008), image.PixelHeight * PackedDataReader.ReadDouble(12016) / image.PixelWidth);
            double maxWidth, maxHeight;
            // The four branches pick the point's quadrant. Each limit then scales with the
            // distance from the point to the nearer horizontal and vertical edge.
            if (point.X <= imageSize.Width / PackedDataReader.ReadDouble(12024) && point.Y <= imageSize.Height / PackedDataReader.ReadDouble(12032)) {
                maxWidth = PackedDataReader.ReadDouble(12040) * point.X;
                maxHeight = PackedDataReader.ReadDouble(12048) * point.Y;
            } else if (point.X <= imageSize.Width / PackedDataReader.ReadDouble(12056) && point.Y >= imageSize.Height / PackedDataReader.ReadDouble(12064)) {
                maxWidth = PackedDataReader.ReadDouble(12072) * point.X;
                maxHeight = PackedDataReader.ReadDouble(12080) * (imageSize.Height - point.Y);
            } else if (point.X >= imageSize.Width / PackedDataReader.ReadDouble(12088) && point.Y <= imageSize.Height / PackedDataReader.ReadDouble(12096)) {
                maxWidth = PackedDataReader.ReadDouble(12104) * (imageSize.Width - point.X);
                maxHeight = PackedDataReader.ReadDouble(12112) * point.Y;
            } else {
                maxWidth = PackedDataReader.ReadDouble(12120) * (imageSize.Width - point.X);
                maxHeight = PackedDataReader.ReadDouble(12128) * (imageSize.Height - point.Y);
            }
            double width, height;
            // If the target is narrower than the allowed box, height binds. For example, a 4x3
            // target in a 200x100 box gives height 100 and width 133.3.
            if (targetSize.Width / targetSize.Height < maxWidth / maxHeight) {
                height = maxHeight;
                width = height * (targetSize.Width / targetSize.Height);
            } else {
                width = maxWidth;
                height = width * (targetSize.Height / targetSize.Width);
            }
            return new Size(width, height);
        }
        /// <summary>
        /// Writes a new Scale back into viewport when it is below the stored minimum, and the
        /// caller sees that change.
        /// </summary>
        public static Rect ComputeViewport(Size imageSize, Size targetSize, Viewport viewport) {
            if (viewport.Scale < PackedDataReader.ReadDouble(12136)) {
                if (imageSize.Width / imageSize.Height > targetSize.Width / targetSize.Height) {
                    // Chosen so that the crop spans the full image height. For example, a 400x200
                    // image with a 100x100 target gives Scale 0.5 and a 200x200 crop.
                    viewport.Scale = targetSize.Width / targetSize.Height * (imageSize.Height / imageSize.Width);
                } else {
                    viewport.Scale = PackedDataReader.ReadDouble(12144);
                }
            }
            double width = imageSize.Width * viewport.Scale;
            double height = width * (targetSize.Height / targetSize.Width);
            // OffsetX and OffsetY are fractions of the image size.
            double left = imageSize.Width * viewport.OffsetX - width / PackedDataReader.ReadDouble(12152);
            double top = imageSize.Height * viewport.OffsetY - height / PackedDataReader.ReadDouble(12160);
            // If the crop spills past an edge by more than the stored tolerances, it is rebuilt
            // from the space between the offset point and the nearer edges.
            if (left < PackedDataReader.ReadDouble(12168) || (top < PackedDataReader.ReadDouble(12176) || (left + width > imageSize.Width + PackedDataReader.ReadDouble(12184) || top + height > imageSize.Height + PackedDataReader.ReadDouble(12192)))) {
                double spanX, spanY;
                if (viewport.OffsetX <= PackedDataReader.ReadDouble(12200) && viewport.OffsetY <= PackedDataReader.ReadDouble(12208)) {
                    spanX = PackedDataReader.ReadDouble(12216) * viewport.OffsetX;
                    spanY = PackedDataReader.ReadDouble(12224) * viewport.OffsetY;
                } else if (viewport.OffsetX <= PackedDataReader.ReadDouble(12232) && viewport.OffsetY >= PackedDataReader.ReadDouble(12240)) {
                    spanX = PackedDataReader.ReadDouble(12248) * viewport.OffsetX;
                    spanY = PackedDataReader.ReadDouble(12256) * (PackedDataReader.ReadDouble(12264) - viewport.OffsetY);
                } else if (viewport.OffsetX >= PackedDataReader.ReadDouble(12272) && viewport.OffsetY <= PackedDataReader.ReadDouble(12280)) {
                    spanX = PackedDataReader.ReadDouble(12288) * (PackedDataReader.ReadDouble(12296) - viewport.OffsetX);
                    spanY = PackedDataReader.ReadDouble(12304) * viewport.OffsetY;
                } else {
                    spanX = PackedDataReader.ReadDouble(12312) * (PackedDataReader.ReadDouble(12320) - viewport.OffsetX);
                    spanY = PackedDataReader.ReadDouble(12328) * (PackedDataReader.ReadDouble(12336) - viewport.OffsetY);
                }
                // The same aspect test as in ComputeFitSize: height binds when the target is
                // narrower than the span.
                if (targetSize.Width / targetSize.Height < spanX * imageSize.Width / (spanY * imageSize.Height)) {
                    height = spanY * imageSize.Height;
                    width = height * (targetSize.Width / targetSize.Height);
                    left = imageSize.Width * viewport.OffsetX - width / PackedDataReader.ReadDouble(12344);
                    top = imageSize.Height * viewport.OffsetY - height / PackedDataReader.ReadDouble(12352);
                } else {
                    width = spanX * imageSize.Width;
                    height = width * (targetSize.Height / targetSize.Width);
                    left = imageSize.Width * viewport.OffsetX - width / PackedDataReader.ReadDouble(12360);
                    top = imageSize.Height * viewport.OffsetY - height / PackedDataReader.ReadDouble(12368);
                }
            }
            return new Rect(left, top, width, height);
        }
        public static Rect ComputeImageViewport(BitmapImage image, Size targetSize, Viewport viewport) {
            Size imageSize = new Size(image.PixelWidth, image.PixelHeight);
            return ComputeViewport(imageSize, targetSize, viewport);
        }
        public static Rect ComputeVisibleRect(BitmapImage image, Rect bounds, Viewport viewport) {
            Size imageSize = new Size(image.PixelWidth, image.PixelHeight);
            Rect result, fullRect = default;
            if (viewport != null) {
                result = ComputeImageViewport(image, bounds.Size, viewport);
            } else {
                // Without a viewport the result keeps the full image size and is only shifted.
                fullRect = new Rect(PackedDataReader.ReadDouble(12376), PackedDataReader.ReadDouble(12384), imageSize.Width, imageSize.Height);
                double offsetX, offsetY;
                if (imageSize.Height / imageSize.Width < bounds.Height / bounds.Width) {
                    // This is the horizontal excess when the height fits bounds. For example, a
                    // 400x200 image in 100x100 bounds gives 400 - 100*2 = 200 before the divisor.
                    offsetX = (imageSize.Width - bounds.Width * (imageSize.Height / bounds.Height)) / PackedDataReader.ReadDouble(12392);
                    offsetY = PackedDataReader.ReadDouble(12400);
                } else {
                    offsetX = PackedDataReader.ReadDouble(12408);
                    offsetY = (imageSize.Height - bounds.Height * (imageSize.Width / bounds.Width)) / PackedDataReader.ReadDouble(12416);
                }
                result = Rect.Offset(fullRect, -offsetX, -offsetY);
            }
            return result;
        }
        public void DrawPage(DrawingContext drawingContext, string path, bool firstOption, bool secondOption, Rect bounds, Viewport viewport, double firstValue, double secondValue) {
            // Exactly one of the container and the drawing context is passed; the other is null.
            DrawImageInternal(null, drawingContext, path, firstOption, secondOption, bounds, viewport, firstValue, secondValue);
        }
        public void DrawPage(ContainerVisual container, string path, bool firstOption, bool secondOption, Rect bounds, Viewport viewport, double firstValue, double secondValue) {
            DrawImageInternal(container, null, path, firstOption, secondOption, bounds, viewport, firstValue, secondValue);
        }
        public void DrawPage(ContainerVisual container, string path, bool firstOption, bool secondOption, Rect bounds, Viewport viewport, double firstValue) {
            DrawPage(container, path, firstOption, secondOption, bounds, viewport, firstValue, PackedDataReader.ReadDouble(12424));
        }
    }
}
