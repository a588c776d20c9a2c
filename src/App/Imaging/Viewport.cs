/*
 * Describes which part of an image a view shows, as an offset pair plus a horizontal extent Scale.
 * ComputeZoom turns Scale into the matching vertical extent from the image and view aspect ratios.
 * IsOutOfBounds and ClampToBounds test that window against stored limits and shrink Scale to fit,
 * CreateFitted builds a starting viewport, and PanWithinBounds shifts the offsets by pixel deltas
 * without crossing the limits.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
	public class Viewport
	{
		public double OffsetX;
		public double OffsetY;
		public double Scale;
		public Viewport(double offsetX, double offsetY, double scale)
		{
			OffsetX = offsetX;
			OffsetY = offsetY;
			Scale = scale;
		}

		/// <summary>
		/// Scales Scale by the image aspect divided by the view aspect; e.g. Scale 1, image
		/// 200x100, view 400x100 gives 1*200/(100*4) = 0.5. A zero viewHeight makes the view ratio
		/// infinite, so positive inputs give 0 instead of throwing.
		/// </summary>
		public double ComputeZoom(BitmapImage image, double viewWidth, double viewHeight)
		{
			double imageWidth =HeaderHolder.Invoke(image);
			double imageHeight =Parapet.Invoke(image);
			return (( Scale * imageWidth / (imageHeight * ( (viewWidth ) / viewHeight ))) );
		}

		public bool IsOutOfBounds(BitmapImage image, double viewWidth, double viewHeight)
		{
			double zoomY =ComputeZoom(image, viewWidth, viewHeight);
			// Each of the four sides compares an offset plus or minus its extent over a stored
			// divisor with a stored limit, and any one side failing is enough.
			if ((OffsetX + Scale / PackedDataReader.ReadDouble(17216) > PackedDataReader.ReadDouble(17224)) || ((OffsetX - Scale / PackedDataReader.ReadDouble(17232) < PackedDataReader.ReadDouble(17240)) || ((OffsetY + zoomY / PackedDataReader.ReadDouble(17248) > PackedDataReader.ReadDouble(17256)) || (( (OffsetY - zoomY / PackedDataReader.ReadDouble(17264)) < PackedDataReader.ReadDouble(17272))))))
			{
				return PackedDataReader.ReadInt32(17280) != 0;
			}
			return PackedDataReader.ReadInt32(17284) != 0;
		}

		/// <summary>
		/// Only Scale changes; the offsets stay where they are.
		/// </summary>
		public bool ClampToBounds(BitmapImage image, double viewWidth, double viewHeight)
		{
			if (IsOutOfBounds(image, viewWidth, viewHeight))
			{
				double maxScaleX;
				double maxScaleY;
				// The four branches pick which stored edges to measure from, based on where the
				// offset lies, and the allowed extent is a stored factor times that distance.
				if ((OffsetX <= PackedDataReader.ReadDouble(17288)) && (OffsetY <= PackedDataReader.ReadDouble(17296)))
				{
					maxScaleX = PackedDataReader.ReadDouble(17304) * (OffsetX);
					maxScaleY = PackedDataReader.ReadDouble(17312) * (OffsetY);
				}
				else if ((OffsetX <= PackedDataReader.ReadDouble(17320)) && (OffsetY >= PackedDataReader.ReadDouble(17328)))
				{
					maxScaleX = PackedDataReader.ReadDouble(17336) * (OffsetX);
					maxScaleY = PackedDataReader.ReadDouble(17344) * ((PackedDataReader.ReadDouble(17352) - OffsetY));
				}
				else if ((OffsetX >= PackedDataReader.ReadDouble(17360)) && (OffsetY <= PackedDataReader.ReadDouble(17368)))
				{
					maxScaleX = PackedDataReader.ReadDouble(17376) * ((PackedDataReader.ReadDouble(17384) - OffsetX));
					maxScaleY = PackedDataReader.ReadDouble(17392) * (OffsetY);
				}
				else
				{
					maxScaleX = PackedDataReader.ReadDouble(17400) * ((PackedDataReader.ReadDouble(17408) - OffsetX));
					maxScaleY = PackedDataReader.ReadDouble(17416) * ((PackedDataReader.ReadDouble(17424) - OffsetY));
				}
				double imageWidth = HeaderHolder.Invoke(image);
				double imageHeight = Parapet.Invoke(image);
				if ((viewWidth / viewHeight) < ((maxScaleX * imageWidth) / (maxScaleY * imageHeight)))
				{
					// This is ComputeZoom solved backwards, so afterwards ComputeZoom returns
					// exactly maxScaleY.
					Scale = (viewWidth * maxScaleY * imageHeight / (viewHeight * imageWidth));
				}
				else
				{
					Scale = maxScaleX;
				}
				return (PackedDataReader.ReadInt32(17432) != 0);
			}
			return PackedDataReader.ReadInt32(17436) != 0;
		}

		public static Viewport CreateFitted(BitmapImage image, double viewWidth, double viewHeight)
		{
			double scale;
			if ((viewWidth / viewHeight) < ((HeaderHolder.Invoke(image) * PackedDataReader.ReadDouble(17440)) / Parapet.Invoke(image)))
			{
				// With this Scale, ComputeZoom works out to exactly 1.
				scale = ( Parapet.Invoke(image) * viewWidth / (HeaderHolder.Invoke(image) * viewHeight));
			}
			else
			{
				scale = PackedDataReader.ReadDouble(17448);
			}
			return new Viewport(PackedDataReader.ReadDouble(17456), PackedDataReader.ReadDouble(17464), scale);
		}

		public void PanWithinBounds(BitmapImage image, double viewWidth, double viewHeight, double deltaX, double deltaY)
		{
			// Pixels become viewport units through extent over view size; e.g. deltaX 100, Scale
			// 0.5, viewWidth 400 gives 0.125, and a positive delta lowers the offset.
			double shiftX = (deltaX * Scale / viewWidth);
			double zoomY =ComputeZoom(image, viewWidth, viewHeight);
			double shiftY = (deltaY * zoomY / viewHeight);
			// If the shift would carry an edge past its stored limit, the offset is snapped to a
			// value set by the extent instead; X and Y are handled independently.
			if ((OffsetX - shiftX - Scale / PackedDataReader.ReadDouble(17472)) < PackedDataReader.ReadDouble(17480))
			{
				OffsetX = (Scale / PackedDataReader.ReadDouble(17488));
			}
			else if ((OffsetX - shiftX + Scale / PackedDataReader.ReadDouble(17496)) > PackedDataReader.ReadDouble(17504))
			{
				OffsetX = (( PackedDataReader.ReadDouble(17512) - Scale / PackedDataReader.ReadDouble(17520)) );
			}
			else
			{
				OffsetX -=  shiftX;
			}
			if ((OffsetY - shiftY - zoomY / PackedDataReader.ReadDouble(17528)) < PackedDataReader.ReadDouble(17536))
			{
				OffsetY = (zoomY / PackedDataReader.ReadDouble(17544));
				return;
			}
			else if ((OffsetY - shiftY + zoomY / PackedDataReader.ReadDouble(17552)) > PackedDataReader.ReadDouble(17560))
			{
				OffsetY = (( PackedDataReader.ReadDouble(17568) - zoomY / PackedDataReader.ReadDouble(17576)) );
				return;
			}
			else
			{
				OffsetY -=  shiftY;
			}
		}
	}
}
