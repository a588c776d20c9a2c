/*
 * Static helpers that the rest of the program calls without creating an instance. They cover point
 * and rectangle math, and they pack colours, points, rectangles and crop regions into object-keyed
 * dictionaries, each with a reader that uses the same keys. They also provide hex and MD5 byte
 * helpers, unit conversion and a set of random-number helpers that share one generator. LoadBitmap
 * checks a path, decodes the picture with an optional height cap, turns it upright by reading its
 * EXIF orientation through GetExifOrientation, and re-encodes any turned picture through
 * ToBitmapImage. It keeps only the latest result in imageCache. CreateShapeGeometry builds
 * crop-shape outlines, passing polygon corners to CreatePolygonGeometry, which measures sides with
 * Distance.
 */
namespace Mosaic
{
using System;

internal static class GeometryHelpers
{
	/// <summary>
	/// Property id that GetExifOrientation looks for in PropertyIdList; the first byte of its value
	/// is cast straight to StateKind.
	/// </summary>
	private const int OrientationPropertyId = 274;

	/// <summary>
	/// One generator shared by NextRandom, RandomInt and NextBool, and through them by RandomSign,
	/// RandomFraction and Shuffle. Each of them re-creates it if it has been set to null.
	/// </summary>
	private static System.Random random = new System.Random();
	// Held as object so that the class loads without PresentationCore (the tests run under Mono).
	private static System.Collections.Generic.Dictionary<string, object> imageCache = new System.Collections.Generic.Dictionary<string, object>();

	/// <summary>
	/// Plain Euclidean distance, for example (0,0) to (3,4) gives 5. CreatePolygonGeometry uses it
	/// for its side lengths.
	/// </summary>
	public static double Distance(System.Windows.Point first, System.Windows.Point second)
	{
		var deltaX = first.X - second.X;
		var deltaY = first.Y - second.Y;
		return System.Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));
	}

	/// <summary>
	/// Every element must be a boxed System.Windows.Point and the list must hold at least one,
	/// because points[0] seeds the minimum and maximum before the loop. For example, (1,5) and
	/// (4,2) give Rect(1,2,3,3), and a single point gives a rect of zero size at that point.
	/// </summary>
	public static System.Windows.Rect GetBoundingRect(System.Collections.ArrayList points)
	{
		var point = (System.Windows.Point)points[0];
		var minX = point.X;
		var minY = point.Y;
		var maxX = point.X;
		var maxY = point.Y;
		// Starts at 1 because the first point has already set all four bounds.
		var index = 1;
		while (index < points.Count)
		{
			point = (System.Windows.Point)points[index];
			if (point.X < minX)
			{
				minX = point.X;
			}

			if (point.Y < minY)
			{
				minY = point.Y;
			}

			if (point.X > maxX)
			{
				maxX = point.X;
			}

			if (point.Y > maxY)
			{
				maxY = point.Y;
			}

			index = index + 1;
		}

		return new System.Windows.Rect(minX, minY, maxX - minX, maxY - minY);
	}

	/// <summary>
	/// Scales each channel byte into the range 0 to 1, so A=255 is stored as 1.0 and R=51 as 0.2.
	/// ColorFromDictionary multiplies by 255 again and reads the same four keys.
	/// </summary>
	public static System.Collections.Generic.Dictionary<object, object> ColorToDictionary(System.Windows.Media.Color color)
	{
		var map = new System.Collections.Generic.Dictionary<object, object>();
		map["a"] = color.A / 255.0;
		map["r"] = color.R / 255.0;
		map["g"] = color.G / 255.0;
		map["b"] = color.B / 255.0;
		return map;
	}

	/// <summary>
	/// Paired with PointFromDictionary, which reads back the same "pox" and "poy" keys.
	/// </summary>
	public static System.Collections.Generic.Dictionary<object, object> PointToDictionary(System.Windows.Point point)
	{
		var map = new System.Collections.Generic.Dictionary<object, object>();
		map["pox"] = point.X;
		map["poy"] = point.Y;
		return map;
	}

	/// <summary>
	/// Paired with MapToRect. The single-letter keys X, Y, W and H must match on both sides.
	/// </summary>
	public static System.Collections.Generic.Dictionary<object, object> RectToMap(System.Windows.Rect rect)
	{
		var map = new System.Collections.Generic.Dictionary<object, object>();
		map["X"] = rect.X;
		map["Y"] = rect.Y;
		map["W"] = rect.Width;
		map["H"] = rect.Height;
		return map;
	}

	public static System.Collections.Generic.Dictionary<object, object> CropRegionToDictionary(ImageCropRegion region)
	{
		var map = new System.Collections.Generic.Dictionary<object, object>();
		// CropRegionFromDictionary reads the same keys, so both must change together.
		map["panzcx"] = region.CenterX;
		map["panzcy"] = region.CenterY;
		map["panzl"] = region.Scale;
		return map;
	}

	public static System.Windows.Media.Color ColorFromDictionary(System.Collections.Generic.Dictionary<object, object> map)
	{
		if (map != null)
		{
			return System.Windows.Media.Color.FromArgb((byte)(System.Convert.ToDouble(map["a"]) * 255.0), (byte)(System.Convert.ToDouble(map["r"]) * 255.0), (byte)(System.Convert.ToDouble(map["g"]) * 255.0), (byte)(System.Convert.ToDouble(map["b"]) * 255.0));
		}

		// A null map gives opaque black, not a transparent colour.
		return System.Windows.Media.Color.FromArgb(0xFF, 0, 0, 0);
	}

	/// <summary>
	/// A null map gives the origin. A map with a missing key throws instead of falling back.
	/// </summary>
	public static System.Windows.Point PointFromDictionary(System.Collections.Generic.Dictionary<object, object> map)
	{
		if (map != null)
		{
			return new System.Windows.Point(System.Convert.ToDouble(map["pox"]), System.Convert.ToDouble(map["poy"]));
		}

		return new System.Windows.Point(0, 0);
	}

	/// <summary>
	/// A null map gives an empty rect at the origin. Negative W or H values make the Rect
	/// constructor throw.
	/// </summary>
	public static System.Windows.Rect MapToRect(System.Collections.Generic.Dictionary<object, object> map)
	{
		if (map != null)
		{
			return new System.Windows.Rect(System.Convert.ToDouble(map["X"]), System.Convert.ToDouble(map["Y"]), System.Convert.ToDouble(map["W"]), System.Convert.ToDouble(map["H"]));
		}

		return new System.Windows.Rect(0, 0, 0, 0);
	}

	public static ImageCropRegion CropRegionFromDictionary(System.Collections.Generic.Dictionary<object, object> map)
	{
		if (map != null)
		{
			// A null map gives a crop region of all zeros.
			return new ImageCropRegion(System.Convert.ToDouble(map["panzcx"]), System.Convert.ToDouble(map["panzcy"]), System.Convert.ToDouble(map["panzl"]));
		}

		return new ImageCropRegion(0, 0, 0);
	}

	/// <summary>
	/// Two upper-case hex digits per byte, so {0x0A, 0xFF} gives "0AFF". ToBytes reverses this.
	/// </summary>
	public static string getHexString(byte[] bytes)
	{
		var builder = new System.Text.StringBuilder(bytes.Length * 2);
		byte[] source = bytes;
		for (var index = 0; index < source.Length; index = index + 1)
		{
			var value = source[index];
			builder.AppendFormat("{0:X2}", value);
		}

		return builder.ToString();
	}

	/// <summary>
	/// Expects an even number of hex digits. Each pair is parsed in base 16, so "0AFF" gives {0x0A,
	/// 0xFF}, and digits of either case are accepted.
	/// </summary>
	public static byte[] ToBytes(string hex)
	{
		var length = hex.Length;
		var bytes = new byte[length / 2];
		for (var index = 0; index < length; index = index + 2)
		{
			bytes[index / 2] = System.Convert.ToByte(hex.Substring(index, 2), 16);
		}

		return bytes;
	}

	/// <summary>
	/// MD5 over the whole array, which always gives a 16-byte digest. Pass the result to
	/// getHexString for its 32-digit text form.
	/// </summary>
	public static byte[] ComputeHash(byte[] data)
	{
		return ComputeHashRange(data, 0, data.Length);
	}

	public static byte[] ComputeHashRange(byte[] data, int offset, int count)
	{
		var hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
		return hasher.ComputeHash(data, offset, count);
	}

	/// <summary>
	/// Builds the folder path under the machine-wide application-data folder. Only the
	/// DirectoryInfo constructor is tried, so the result is null only when that path is rejected.
	/// The folder is never created here.
	/// </summary>
	public static string GetCacheFolder()
	{
		var commonData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
		string folder = System.IO.Path.Combine(commonData, "MosaicContents");
		try
		{
			var directory = new System.IO.DirectoryInfo(folder);
		}
		catch (System.Exception)
		{
			return null;
		}

		return folder;
	}

	public static void DoNothing()
	{
	}

	/// <summary>
	/// unit follows the codes that UnitName names. Code 0 multiplies by resolution, 1 by 2.54 ×
	/// resolution, 2 by 96 × resolution, 3 returns the value unchanged, and any other code gives 0.
	/// For example, 10 with unit 1 and resolution 2 gives 50.8.
	/// </summary>
	public static double ToDeviceUnits(double value, int unit, int resolution)
	{
		switch (unit)
		{
			case 0:
				return value * resolution;

			case 1:
				return value * 2.54 * resolution;

			case 2:
				return value * 96 * resolution;

			case 3:
				return value;

			default:
				return 0;
		}
	}

	/// <summary>
	/// The inverse of ToDeviceUnits for the same unit and resolution, so 50.8 with unit 1 and
	/// resolution 2 gives 10 again. A resolution of 0 divides by zero and gives an infinity or NaN
	/// for codes 0 to 2.
	/// </summary>
	public static double FromDeviceUnits(double value, int unit, int resolution)
	{
		switch (unit)
		{
			case 0:
				return value / resolution;

			case 1:
				return value / (2.54 * resolution);

			case 2:
				return value / (96 * resolution);

			case 3:
				return value;

			default:
				return 0;
		}
	}

	/// <summary>
	/// Labels for the unit codes used by the two conversions. An unknown code gives an empty label.
	/// </summary>
	public static string UnitName(int unit)
	{
		switch (unit)
		{
			case 0:
				return "PX";

			case 1:
				return "MM";

			case 2:
				return "IN";

			case 3:
				return "%";

			default:
				return "";
		}
	}

	/// <summary>
	/// Forces a full collection. LoadBitmap calls it before every new decode.
	/// </summary>
	public static void CollectGarbage()
	{
		System.GC.Collect();
	}

	/// <summary>
	/// Empties the image cache, so the next LoadBitmap call decodes from disk again.
	/// </summary>
	public static void ReleaseRenderResources()
	{
		if (imageCache != null)
		{
			imageCache.Clear();
		}
	}

	/// <summary>
	/// Returns a frozen, upright picture, or null after logging when the path fails a check or
	/// anything throws. Checks run in a fixed order: empty path, cache hit, extension list, drive
	/// root, directory, existence and file attributes. The cache is consulted before the file
	/// checks, so a hit is returned even if the file has since changed or gone.
	/// </summary>
	public static System.Windows.Media.Imaging.BitmapImage LoadBitmap(string path, bool deferDecode, long maxHeight)
	{
		try
		{
			// A null path is caught here before Trim, so Trim is never called on null.
			if (path == null || path.Trim().Length <= 0)
			{
				object[] details =
				{
						"CreateBitmapImage input exceeds MAX_PATH - 260: ",
						path,
						" err:",
						deferDecode,
						" num:",
						maxHeight
				};
				Log(string.Concat(details));
				return null;
			}

			// The key joins all three arguments, for example "C:\p\a.jpg" with false and 600 gives
			// "C:\p\a.jpgFalse600". The same file at another height or decode mode is a separate
			// entry.
			string cacheKey = path + deferDecode.ToString() + maxHeight;
			if (imageCache.ContainsKey(cacheKey))
			{
				return (System.Windows.Media.Imaging.BitmapImage)imageCache[cacheKey];
			}

			string extension = System.IO.Path.GetExtension(path).ToLower();
			// The extension is lower-cased first, so ".JPG" matches ".jpg".
			if (!extension.Equals(".jpg") && !extension.Equals(".bmp") && !extension.Equals(".jpeg") && !extension.Equals(".dib") && !extension.Equals(".rle") && !extension.Equals(".jfif") && !extension.Equals(".gif") && !extension.Equals(".tif") && !extension.Equals(".tiff") && !extension.Equals(".png"))
			{
				object[] details =
				{
						"CreateBitmapImage input is not image: ",
						path,
						" err:",
						deferDecode,
						" num:",
						maxHeight
				};
				Log(string.Concat(details));
				return null;
			}

			// Rejects a path whose root begins with upper-case "A". The comparison is
			// case-sensitive, and relative paths have an empty root, so they skip this check.
			string root = System.IO.Path.GetPathRoot(path);
			if (root.Length > 0)
			{
				if (root.StartsWith("A"))
				{
					object[] details =
					{
							"CreateBitmapImage input is not drive: ",
							path,
							" err:",
							deferDecode,
							" num:",
							maxHeight
					};
					Log(string.Concat(details));
					return null;
				}
			}

			if (System.IO.Directory.Exists(path))
			{
				object[] details =
				{
						"CreateBitmapImage input is not file: ",
						path,
						" err:",
						deferDecode,
						" num:",
						maxHeight
				};
				Log(string.Concat(details));
				return null;
			}

			if (!System.IO.File.Exists(path))
			{
				object[] details =
				{
						"CreateBitmapImage input file doesn't exist: ",
						path,
						" err:",
						deferDecode,
						" num:",
						maxHeight
				};
				Log(string.Concat(details));
				return null;
			}

			// The file is refused if any of four attribute bits is set.
			System.IO.FileAttributes attributes = System.IO.File.GetAttributes(path);
			if (((int)attributes & 0x200000) == 0x200000 || ((int)attributes & 0x400000) == 0x400000 || ((int)attributes & 512) == 512 || ((int)attributes & 1024) == 1024)
			{
				object[] details =
				{
						"CreateBitmapImage input file not supported: ",
						path,
						" err:",
						deferDecode,
						" num:",
						maxHeight
				};
				Log(string.Concat(details));
				return null;
			}

			CollectGarbage();
			var image = new System.Windows.Media.Imaging.BitmapImage();
			image.BeginInit();
			// Deferred mode first loads without a decode height just to learn PixelHeight. It
			// decodes again below only when that height exceeds maxHeight.
			if (deferDecode)
			{
				image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.None;
				image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreColorProfile;
			}
			else
			{
				// Setting only DecodePixelHeight keeps the aspect ratio, so a 4000×3000 picture
				// with maxHeight 600 decodes to 800×600. A maxHeight of 0 leaves the default,
				// which is full size.
				image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
				image.DecodePixelHeight = (int)maxHeight;
			}

			image.UriSource = new Uri(path);
			image.EndInit();
			// Freezing makes the bitmap read-only, so it can be handed to other threads and stored
			// in the shared cache.
			image.Freeze();
			int pixelHeight = image.PixelHeight;
			// Only in deferred mode. A picture that already fits keeps the first, lazily loaded
			// bitmap, and a taller one is decoded again at maxHeight with OnLoad.
			if (deferDecode && maxHeight < pixelHeight)
			{
				image = null;
				image = new System.Windows.Media.Imaging.BitmapImage();
				image.BeginInit();
				image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
				image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
				image.DecodePixelHeight = (int)maxHeight;
				image.UriSource = new Uri(path);
				image.EndInit();
				image.Freeze();
			}

			// UNDEFINED (file unreadable by System.Drawing) and NORMAL (no orientation tag) both
			// leave the picture untouched. Every other listed value draws it into a new target and
			// re-encodes it through ToBitmapImage.
			StateKind orientation = GetExifOrientation(path);
			if (orientation != StateKind.UNDEFINED && orientation != StateKind.NORMAL)
			{
				// The turned picture keeps the decoded pixel size (drawn at 96 dpi, one unit per
				// pixel), so a picture decoded at maxHeight is not blown up.
				var targetHeight = image.PixelHeight;
				var targetWidth = image.PixelWidth;
				if (orientation == StateKind.FLIP_HORIZONTAL)
				{
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetWidth, targetHeight, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						// Pushed transforms apply innermost-last, so a point first moves by (-w,
						// 0) and is then mirrored, giving (x, y) → (w - x, y) inside the same w×h
						// target.
						context.PushTransform(new System.Windows.Media.ScaleTransform(-1, 1));
						context.PushTransform(new System.Windows.Media.TranslateTransform(-targetWidth, 0));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
				else if (orientation == StateKind.ROTATE_180)
				{
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetWidth, targetHeight, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						// Rotating by 180 and then shifting by (w, h) maps (x, y) to (w - x, h -
						// y), which keeps the picture inside the w×h target.
						context.PushTransform(new System.Windows.Media.TranslateTransform(targetWidth, targetHeight));
						context.PushTransform(new System.Windows.Media.RotateTransform(180));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
				else if (orientation == StateKind.FLIP_VERTICAL)
				{
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetWidth, targetHeight, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						// The inner 180 rotation, the (0, h) shift and the outer mirror combine to
						// (x, y) → (x, h - y), a top-to-bottom flip in the same w×h target.
						context.PushTransform(new System.Windows.Media.ScaleTransform(-1, 1));
						context.PushTransform(new System.Windows.Media.TranslateTransform(0, targetHeight));
						context.PushTransform(new System.Windows.Media.RotateTransform(180));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
				else if (orientation == StateKind.TRANSPOSE)
				{
					// The target swaps width and height. A 90° rotation followed by the mirror
					// maps (x, y) to (y, x), so a 400×300 picture fills a 300×400 target.
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetHeight, targetWidth, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						context.PushTransform(new System.Windows.Media.ScaleTransform(-1, 1));
						context.PushTransform(new System.Windows.Media.RotateTransform(90));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
				else if (orientation == StateKind.ROTATE_90)
				{
					// The target swaps width and height. WPF rotates clockwise for a positive
					// angle, so (x, y) becomes (-y, x), and the shift by h gives (h - y, x). The
					// top-left corner of a 400×300 picture lands at (300, 0).
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetHeight, targetWidth, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						context.PushTransform(new System.Windows.Media.TranslateTransform(targetHeight, 0));
						context.PushTransform(new System.Windows.Media.RotateTransform(90));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
				else if (orientation == StateKind.TRANSVERSE)
				{
					// Reading the pushes from the inside out: rotate 180, shift (w, h), rotate 90,
					// mirror. Together they map (x, y) to (h - y, w - x), which lies inside the
					// swapped h×w target.
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetHeight, targetWidth, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						context.PushTransform(new System.Windows.Media.ScaleTransform(-1, 1));
						context.PushTransform(new System.Windows.Media.RotateTransform(90));
						context.PushTransform(new System.Windows.Media.TranslateTransform(targetWidth, targetHeight));
						context.PushTransform(new System.Windows.Media.RotateTransform(180));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
				else if (orientation == StateKind.ROTATE_270)
				{
					// The 270° rotation maps (x, y) to (y, -x), and the shift by the picture width
					// gives (y, w - x). That lies inside the swapped h×w target.
					var target = new System.Windows.Media.Imaging.RenderTargetBitmap(targetHeight, targetWidth, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
					var visual = new System.Windows.Media.DrawingVisual();
					System.Windows.Media.DrawingContext context = visual.RenderOpen();
					try
					{
						context.PushTransform(new System.Windows.Media.TranslateTransform(0, targetWidth));
						context.PushTransform(new System.Windows.Media.RotateTransform(270));
						context.DrawImage(image, new System.Windows.Rect(0, 0, targetWidth, targetHeight));
					}
					finally
					{
						if (context != null) ((System.IDisposable)context).Dispose();
					}

					target.Render(visual);
					image = ToBitmapImage(target);
				}
			}

			// Clearing before adding keeps at most one entry, the latest picture, so memory holds
			// only one decoded image at a time.
			if (image != null)
			{
				imageCache.Clear();
				imageCache.Add(cacheKey, image);
			}

			return image;
		}
		catch (System.Exception)
		{
			// Any exception from decoding, EXIF reading or re-rendering ends here, and the caller
			// sees the same null as for a rejected path.
			object[] details =
			{
					"CreateBitmapImage input Exception: ",
					path,
					" err:",
					deferDecode,
					" num:",
					maxHeight
			};
			Log(string.Concat(details));
			return null;
		}
	}

	public static byte[] GetPixelBytes(System.Windows.Media.Imaging.RenderTargetBitmap bitmap)
	{
		// Four bytes per pixel match the Pbgra32 format ToRenderTargetBitmap creates. Example:
		// 10×5 pixels gives stride 40 and 200 bytes.
		var stride = bitmap.PixelWidth * 4;
		int size = bitmap.PixelHeight * stride;
		var pixels = new byte[size];
		// Offset 0 and the full stride copy every row of the bitmap into the array.
		bitmap.CopyPixels(pixels, stride, 0);
		return pixels;
	}

	/// <summary>
	/// Sizes the target from Width and Height in 1/96-inch units, so a 300×200-pixel picture at 72
	/// dpi gives a 400×266 target. It falls back to the pixel size when either side truncates to 0
	/// or less.
	/// </summary>
	public static System.Windows.Media.Imaging.RenderTargetBitmap ToRenderTargetBitmap(System.Windows.Media.Imaging.BitmapSource source)
	{
		double width = source.Width;
		double height = source.Height;
		if ((int)width <= 0 || (int)height <= 0)
		{
			width = source.PixelWidth;
			height = source.PixelHeight;
		}

		var target = new System.Windows.Media.Imaging.RenderTargetBitmap((int)width, (int)height, 0, 0, System.Windows.Media.PixelFormats.Pbgra32);
		var visual = new System.Windows.Media.DrawingVisual();
		System.Windows.Media.DrawingContext context = visual.RenderOpen();
		try
		{
			context.DrawImage(source, new System.Windows.Rect(0, 0, width, height));
		}
		finally
		{
			if (context != null) ((System.IDisposable)context).Dispose();
		}

		target.Render(visual);
		return target;
	}

	/// <summary>
	/// Encodes the rendered bitmap as PNG in memory and decodes it back into a BitmapImage, so
	/// callers get the same type that LoadBitmap returns.
	/// </summary>
	public static System.Windows.Media.Imaging.BitmapImage ToBitmapImage(System.Windows.Media.Imaging.RenderTargetBitmap bitmap)
	{
		var image = new System.Windows.Media.Imaging.BitmapImage();
		System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
		encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmap));
		System.IO.MemoryStream stream = new System.IO.MemoryStream();
		try
		{
			encoder.Save(stream);
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			image.BeginInit();
			// OnLoad reads the whole stream during EndInit, which is why the finally block can
			// dispose the stream right afterwards.
			image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
			image.StreamSource = stream;
			image.EndInit();
		}
		finally
		{
			if (stream != null)
			{
				stream.Dispose();
			}
		}

		Log("CreateBitmapImage(RenderTargetBitmap) height:" + image.Width);
		Log("CreateBitmapImage(RenderTargetBitmap) width:" + image.Height);
		Log("CreateBitmapImage(RenderTargetBitmap) rawStride:" + image.PixelWidth);
		Log("CreateBitmapImage(RenderTargetBitmap) format:" + image.PixelHeight);
		Log("CreateBitmapImage(RenderTargetBitmap) dpiX:" + image.DpiX);
		Log("CreateBitmapImage(RenderTargetBitmap) dpiY:" + image.DpiY);
		image.Freeze();
		return image;
	}

	/// <summary>
	/// Opens the file with System.Drawing only to read its tag, and the using block releases it.
	/// Any failure to open or read returns UNDEFINED, not NORMAL.
	/// </summary>
	public static StateKind GetExifOrientation(string path)
	{
		try
		{
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(path))
			{
				return GetExifOrientation(bitmap);
			}
		}
		catch (System.Exception)
		{
		}

		return StateKind.UNDEFINED;
	}

	/// <summary>
	/// NORMAL means the tag is absent. Otherwise only the first byte of the tag's value is used as
	/// the StateKind number.
	/// </summary>
	public static StateKind GetExifOrientation(System.Drawing.Image image)
	{
		var index = System.Array.IndexOf<int>(image.PropertyIdList, OrientationPropertyId);
		if (index < 0)
		{
			return StateKind.NORMAL;
		}

		return (StateKind)image.GetPropertyItem(OrientationPropertyId).Value[0];
	}

	/// <summary>
	/// Any non-negative int that Random.Next can return.
	/// </summary>
	public static int NextRandom()
	{
		if (random == null)
		{
			random = new System.Random();
		}

		return random.Next();
	}

	/// <summary>
	/// A maxValue below 1 returns 0 without drawing. Otherwise the result is from 0 up to maxValue
	/// - 1, so RandomInt(1) is always 0.
	/// </summary>
	public static int RandomInt(int maxValue)
	{
		if (maxValue < 1)
		{
			return 0;
		}

		if (random == null)
		{
			random = new System.Random();
		}

		return random.Next(maxValue);
	}

	/// <summary>
	/// True when the draw is 0, so each outcome has one of two equal chances.
	/// </summary>
	public static bool NextBool()
	{
		if (random == null)
		{
			random = new System.Random();
		}

		return random.Next(2) == 0;
	}

	/// <summary>
	/// Gives +1 when NextBool is false and -1 when it is true.
	/// </summary>
	public static int RandomSign()
	{
		if (!NextBool())
		{
			return 1;
		}

		return -1;
	}

	public static double RandomFraction()
	{
		// RandomInt(0xFFFFFF) is at most 0xFFFFFE, so the result lies in [0, 1) and never reaches
		// 1.0.
		return RandomInt(0xFFFFFF) / (double)0xFFFFFF;
	}

	/// <summary>
	/// Different counts are never equal, even when the shorter range is a prefix of the longer one.
	/// Zero counts compare equal without touching either array. Offset plus count must stay within
	/// each array or the indexer throws.
	/// </summary>
	public static bool BytesEqual(byte[] first, int firstOffset, int firstCount, byte[] second, int secondOffset, int secondCount)
	{
		if (firstCount != secondCount)
		{
			return false;
		}

		for (var index = 0; index < firstCount; index = index + 1)
		{
			if (first[index + firstOffset] != second[index + secondOffset])
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns a new list and leaves items unchanged. The items are copied into a working list, and
	/// each pass moves a randomly chosen one to the output, so an empty list gives an empty list.
	/// </summary>
	public static System.Collections.Generic.List<T> Shuffle<T>(System.Collections.Generic.List<T> items)
	{
		var remaining = new System.Collections.Generic.List<T>(items.Count);
		System.Collections.Generic.List<T> shuffled;
		using (System.Collections.Generic.List<T>.Enumerator enumerator = items.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				T item = enumerator.Current;
				remaining.Add(item);
			}
		}

		shuffled = new System.Collections.Generic.List<T>(items.Count);
		{
			var count = 0;
			while (count < items.Count)
			{
				// remaining.Count is at least 1 inside the loop, so RandomInt returns a valid
				// index.
				var pick = RandomInt(remaining.Count);
				shuffled.Add(remaining[pick]);
				remaining.RemoveAt(pick);
				count = count + 1;
			}

			return shuffled;
		}
	}

	/// <summary>
	/// Grows a grid of rows × columns until it holds at least minimumCount cells. Counts of zero or
	/// less start at 1 row, 1 column and a minimum of 16. For 1600×900 the grid goes 1×2, 2×2, 2×3,
	/// 2×4, 3×4, 3×5, 3×6 and returns Coordinate(3, 6).
	/// </summary>
	public static Coordinate ComputeTileLayout(int width, int height, int rows, int columns, int minimumCount)
	{
		if (rows <= 0)
		{
			rows = 1;
		}

		if (columns <= 0)
		{
			columns = 1;
		}

		if (minimumCount <= 0)
		{
			minimumCount = 16;
		}

		while (rows * columns < minimumCount)
		{
			// Both sides are multiplied by the same factor, so this compares the grid's
			// column-to-row ratio with width/height. It adds a column while the grid is narrower
			// than the area, and a row otherwise. A height of 0 makes the right side infinite for
			// a positive width, so columns grow.
			if (((columns * 25600.0) / rows) < ((width * 25600.0) / height))
			{
				columns = columns + 1;
			}
			else
			{
				rows = rows + 1;
			}
		}

		return new Coordinate(rows, columns);
	}

	public static bool IsValidEmail(string address)
	{
		try
		{
			System.Net.Mail.MailAddress mailAddress = new System.Net.Mail.MailAddress(address);
			return string.Equals(mailAddress.Address, address);
		}
		catch
		{
			return false;
		}
	}

	public static string DefaultValue()
	{
		return "baseLogsUrl.txt";
	}

	/// <summary>
	/// Moves each edge inward by the given amount, so Rect(0,0,100,50) inset by 10 and 5 gives
	/// Rect(10,5,80,40). Negative amounts grow the rect, and an inset larger than half a side makes
	/// the Rect constructor throw.
	/// </summary>
	public static System.Windows.Rect InsetRect(System.Windows.Rect rect, double horizontal, double vertical)
	{
		return new System.Windows.Rect(rect.X + horizontal, rect.Y + vertical, rect.Width - 2 * horizontal, rect.Height - 2 * vertical);
	}

	/// <summary>
	/// Corner i is points[i+1], with points[i] and points[i+2] as its neighbours, wrapping around
	/// the list. Each corner adds two tangent points to corners, one toward each neighbour. The
	/// angle math divides by both side lengths, so neighbouring points must differ.
	/// </summary>
	public static System.Windows.Media.Geometry CreatePolygonGeometry(System.Collections.ArrayList points, double radius)
	{
		// CreateShapeGeometry passes -10, so its shapes arrive here with a radius of 0.
		if (radius < 0)
		{
			radius = 0;
		}

		var corners = new System.Collections.ArrayList();
		System.Windows.Media.PathFigure figure = new System.Windows.Media.PathFigure();
		System.Windows.Media.PathSegmentCollection segments = new System.Windows.Media.PathSegmentCollection();
		{
			var index = 0;
			while (index < points.Count)
			{
				var previous = (System.Windows.Point)points[index % points.Count];
				var current = (System.Windows.Point)points[(index + 1) % points.Count];
				var next = (System.Windows.Point)points[(index + 2) % points.Count];
				var firstSide = Distance(previous, current);
				var secondSide = Distance(current, next);
				var thirdSide = Distance(previous, next);
				// The law of cosines gives the corner angle, which is halved. A right angle gives
				// a half angle of 45°, where tan is 1.
				var halfAngle = System.Math.Acos((firstSide * firstSide + secondSide * secondSide - thirdSide * thirdSide) / (2 * firstSide * secondSide)) / 2;
				// The distance from the corner to where a circle of this radius touches each side.
				// For a right angle and radius 5 that is 5 units along each edge, and a radius of
				// 0 puts both tangent points on the corner itself.
				var offset = radius / System.Math.Tan(halfAngle);
				double startX = current.X + offset * ((previous.X - current.X) / firstSide);
				double startY = current.Y + offset * ((previous.Y - current.Y) / firstSide);
				double endX = current.X + offset * ((next.X - current.X) / secondSide);
				double endY = current.Y + offset * ((next.Y - current.Y) / secondSide);
				corners.Add(new System.Windows.Point(startX, startY));
				corners.Add(new System.Windows.Point(endX, endY));
				index = index + 1;
			}
		}

		// The figure starts at corners[0], the point near points[1]. With radius 0 the lines then
		// run to points[2] and onward through points[0], and IsClosed joins the last point back to
		// the start.
		figure.StartPoint = (System.Windows.Point)corners[0];
		{
			var segmentIndex = 1;
			while (segmentIndex < points.Count)
			{
				System.Windows.Media.LineSegment line;
				// With a positive radius, each step first adds a counterclockwise arc of that
				// radius ending at corners[2s], then a line to corners[2s+1]. With radius 0 only
				// the lines are added.
				if (radius > 0)
				{
					System.Windows.Media.ArcSegment arc = new System.Windows.Media.ArcSegment((System.Windows.Point)corners[(segmentIndex * 2 + 0) % corners.Count], new System.Windows.Size(radius, radius), 0, true, System.Windows.Media.SweepDirection.Counterclockwise, true);
					arc.IsStroked = true;
					segments.Add(arc);
				}

				line = new System.Windows.Media.LineSegment();
				line.Point = (System.Windows.Point)corners[(segmentIndex * 2 + 1) % corners.Count];
				segments.Add(line);
				segmentIndex = segmentIndex + 1;
			}
		}

		figure.Segments = segments;
		figure.IsClosed = true;
		System.Windows.Media.PathFigureCollection figures = new System.Windows.Media.PathFigureCollection();
		figures.Add(figure);
		var geometry = new System.Windows.Media.PathGeometry();
		geometry.Figures = figures;
		return geometry;
	}

	/// <summary>
	/// Every size comes from the diagonal. For a 300×400 rect the diagonal is 500, step 125, inner
	/// 125, margin 250 and arcRadius 8000. The path runs clockwise from the top-left corner along
	/// the top, right, bottom and left edges.
	/// </summary>
	public static System.Windows.Media.Geometry CreateRoundedRectGeometry(System.Windows.Rect rect)
	{
		var diagonal = System.Math.Sqrt(rect.Width * rect.Width + rect.Height * rect.Height);
		var step = diagonal / 4;
		var arcRadius = step * 16 * 4;
		var inner = step * 1;
		var outer = step * 3;
		var margin = outer - inner;
		System.Windows.Media.PathFigure figure = new System.Windows.Media.PathFigure();
		System.Windows.Media.PathSegmentCollection segments = new System.Windows.Media.PathSegmentCollection();
		figure.StartPoint = new System.Windows.Point(rect.X, rect.Y);
		double position = 0;
		System.Windows.Media.LineSegment line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(position + rect.X + margin, rect.Y);
		segments.Add(line);
		position = margin;
		System.Windows.Media.PathFigureCollection figures;
		System.Windows.Media.PathGeometry geometry;
		// Adds a line-and-arc pair only while position + step still fits the edge. For the
		// 300-wide top edge, 250 + 125 exceeds 300, so that edge gets none. Each arc ends
		// arcRadius past its line end along the edge.
		while (position + step <= rect.Width)
		{
			line = new System.Windows.Media.LineSegment();
			line.Point = new System.Windows.Point(position + rect.X + inner, rect.Y);
			segments.Add(line);
			System.Windows.Media.ArcSegment arc = new System.Windows.Media.ArcSegment(new System.Windows.Point(position + rect.X + inner + 1 * arcRadius, rect.Y), new System.Windows.Size(arcRadius, arcRadius), 0, true, System.Windows.Media.SweepDirection.Clockwise, true);
			arc.IsStroked = true;
			segments.Add(arc);
			position = position + step;
		}

		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X + rect.Width, rect.Y);
		segments.Add(line);
		// On the right, bottom and left edges the first line is one unit longer than margin,
		// because position is reset to 1 before it.
		position = 1;
		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X + rect.Width, rect.Y + position + margin);
		segments.Add(line);
		position = margin;
		while (position + step <= rect.Height)
		{
			line = new System.Windows.Media.LineSegment();
			line.Point = new System.Windows.Point(rect.X + rect.Width, rect.Y + position + inner);
			segments.Add(line);
			System.Windows.Media.ArcSegment arc = new System.Windows.Media.ArcSegment(new System.Windows.Point(rect.X + rect.Width, position + rect.Y + inner + 1 * arcRadius), new System.Windows.Size(arcRadius, arcRadius), 0, true, System.Windows.Media.SweepDirection.Clockwise, true);
			arc.IsStroked = true;
			segments.Add(arc);
			position = position + step;
		}

		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X + rect.Width, rect.Y + rect.Height);
		segments.Add(line);
		position = 1;
		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X + rect.Width - position - margin, rect.Y + rect.Height);
		segments.Add(line);
		position = margin;
		while (position + step <= rect.Width)
		{
			line = new System.Windows.Media.LineSegment();
			line.Point = new System.Windows.Point(rect.X + rect.Width - position - inner, rect.Y + rect.Height);
			segments.Add(line);
			System.Windows.Media.ArcSegment arc = new System.Windows.Media.ArcSegment(new System.Windows.Point(rect.X + rect.Width - position - inner - 1 * arcRadius, rect.Y + rect.Height), new System.Windows.Size(arcRadius, arcRadius), 0, true, System.Windows.Media.SweepDirection.Clockwise, true);
			arc.IsStroked = true;
			segments.Add(arc);
			position = position + step;
		}

		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X, rect.Y + rect.Height);
		segments.Add(line);
		position = 1;
		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X, rect.Y + rect.Height - position - margin);
		segments.Add(line);
		position = margin;
		while (position + step <= rect.Height)
		{
			line = new System.Windows.Media.LineSegment();
			line.Point = new System.Windows.Point(rect.X, rect.Y + rect.Height - position - inner);
			segments.Add(line);
			System.Windows.Media.ArcSegment arc = new System.Windows.Media.ArcSegment(new System.Windows.Point(rect.X, rect.Y + rect.Height - position - inner - 1 * arcRadius), new System.Windows.Size(arcRadius, arcRadius), 0, true, System.Windows.Media.SweepDirection.Clockwise, true);
			arc.IsStroked = true;
			segments.Add(arc);
			position = position + step;
		}

		// The last line returns to the start point, and IsClosed is left unset.
		line = new System.Windows.Media.LineSegment();
		line.Point = new System.Windows.Point(rect.X, rect.Y);
		segments.Add(line);
		figure.Segments = segments;
		figures = new System.Windows.Media.PathFigureCollection();
		figures.Add(figure);
		geometry = new System.Windows.Media.PathGeometry();
		geometry.Figures = figures;
		return geometry;
	}

	/// <summary>
	/// Polygon shapes list their corners inside the given bounds and go through
	/// CreatePolygonGeometry with sharp corners. Any mode not handled below throws.
	/// </summary>
	public static System.Windows.Media.Geometry CreateShapeGeometry(System.Windows.Rect rect, CropAspectMode shape)
	{
		var bounds = rect;
		// Rectangle, None and Fixed produce the same geometry and fill the given rect as is.
		if (shape == CropAspectMode.Rectangle || shape == CropAspectMode.None)
		{
			return new System.Windows.Media.RectangleGeometry(rect);
		}

		if (shape == CropAspectMode.Circle)
		{
			return new System.Windows.Media.EllipseGeometry(bounds);
		}

		if (shape == CropAspectMode.Fixed)
		{
			return new System.Windows.Media.RectangleGeometry(rect);
		}

		// Flat top and bottom with corners at the quarter widths. In Rect(0,0,100,80) they are
		// (25,0), (75,0), (100,40), (75,80), (25,80) and (0,40).
		if (shape == CropAspectMode.Hexagon)
		{
			var points = new System.Collections.ArrayList();
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.25, bounds.Y));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.75, bounds.Y));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width, bounds.Y + bounds.Height * 0.5));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.75, bounds.Y + bounds.Height));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.25, bounds.Y + bounds.Height));
			points.Add(new System.Windows.Point(bounds.X, bounds.Y + bounds.Height * 0.5));
			return CreatePolygonGeometry(points, -10);
		}

		// Pointed top and bottom, with corners at the quarter heights on the left and right sides.
		if (shape == CropAspectMode.RotatedHexagon)
		{
			var points = new System.Collections.ArrayList();
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.5, bounds.Y));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width, bounds.Y + bounds.Height * 0.25));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width, bounds.Y + bounds.Height * 0.75));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.5, bounds.Y + bounds.Height));
			points.Add(new System.Windows.Point(bounds.X, bounds.Y + bounds.Height * 0.75));
			points.Add(new System.Windows.Point(bounds.X, bounds.Y + bounds.Height * 0.25));
			return CreatePolygonGeometry(points, -10);
		}

		// Four corners at the midpoints of the bounding rect's edges.
		if (shape == CropAspectMode.Diamond)
		{
			var points = new System.Collections.ArrayList();
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.5, bounds.Y));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width, bounds.Y + bounds.Height * 0.5));
			points.Add(new System.Windows.Point(bounds.X + bounds.Width * 0.5, bounds.Y + bounds.Height));
			points.Add(new System.Windows.Point(bounds.X, bounds.Y + bounds.Height * 0.5));
			return CreatePolygonGeometry(points, -10);
		}

		// Reached for any CropAspectMode value not handled above.
		throw new System.Exception("Unknown shape type");
	}

	public static System.Windows.Input.Cursor CursorForDirection(ResizeDirection direction)
	{
		switch (direction)
		{
			case ResizeDirection.Diagonal:
				return System.Windows.Input.Cursors.SizeNWSE;
			case ResizeDirection.AntiDiagonal:
				return System.Windows.Input.Cursors.SizeNESW;
			case ResizeDirection.Horizontal:
				return System.Windows.Input.Cursors.SizeWE;
			case ResizeDirection.Vertical:
				return System.Windows.Input.Cursors.SizeNS;
			default:
				// Unlisted directions fall back to the diagonal resize cursor.
				return System.Windows.Input.Cursors.SizeNWSE;
		}
	}

	/// <summary>
	/// Rounds to a whole number before the literal percent sign, so 12.6 gives "13%". The value is
	/// not multiplied by 100.
	/// </summary>
	public static string FormatValue(double value)
	{
		return String.Format("{0:0}%", value);
	}

	/// <summary>
	/// Worked values for one channel: 0 gives 254, 128 gives 126, and 255 gives 0.
	/// </summary>
	public static System.Windows.Media.Color GetContrastColor(System.Windows.Media.Color color)
	{
		// Alpha is kept; each colour channel becomes about 255 minus itself (the byte cast wraps;
		// the half level is capped at 127 so that 255 gives 0).
		return System.Windows.Media.Color.FromArgb(color.A, (byte)((0xFF - System.Math.Min((int)(color.R * 128.0 / 255.0), 127)) * 2), (byte)((0xFF - System.Math.Min((int)(color.G * 128.0 / 255.0), 127)) * 2), (byte)((0xFF - System.Math.Min((int)(color.B * 128.0 / 255.0), 127)) * 2));
	}

	public static void Log(string message)
	{
	}

	/// <summary>
	/// Null stays null. Only the "%20" sequence is decoded, so " %20AB%20CD " becomes "AB CD", and
	/// other escapes are left as they are.
	/// </summary>
	public static string validateRegCodeContent(string text)
	{
		if (text == null)
		{
			return null;
		}

		return text.Replace("%20", " ").Trim();
	}

	public static void Initialize()
	{
		// Called once while the main window is built. Log writes nothing and the shared state
		// (random generator, image cache) is created where it is declared, so nothing else is
		// prepared here.
	}

	public static string GetTimestamp()
	{
		// Appended to log lines, for example "imageBrowser_KeyDown 14:03:07.215".
		return " " + DateTime.Now.ToString("HH:mm:ss.fff");
	}

	public static string GetDocumentsFolder()
	{
		return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
	}

	public static string getAppVer()
	{
		// The assembly version, for example "1.0.0.0".
		return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
	}

	public static string FormatNumber(double value)
	{
		// Plain number text that parses back: at most two decimals, trailing zeros dropped, in
		// the current culture (8.5 gives "8.5", 6.0 gives "6"), as PrintSize.FormatDimension.
		return String.Format("{0:0.##}", value);
	}
}

}
