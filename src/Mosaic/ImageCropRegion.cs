/*
 * Describes which part of an image fills a frame of a given width and height, as a window with a
 * centre and a width measured in fractions of the image. The window's height isn't stored;
 * ComputeHeight derives it each time from the image and frame aspect ratios. CreateCentered builds
 * a starting window, and Translate moves it by a pointer drag while keeping it inside the image.
 * ExtendsOutside and TryFitScale detect and repair a window that has spilled past an edge.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace Mosaic
{
  public class ImageCropRegion
  {
    public double CenterX;
    public double CenterY;
    /// <summary>
    /// CenterX and CenterY are fractions of image width and height; Scale is the window width as a
    /// fraction of image width.
    /// </summary>
    public double Scale;
    public ImageCropRegion(double centerX, double centerY, double scale)
    {
      CenterX = centerX;
      CenterY = centerY;
      Scale = scale;
    }

    /// <summary>
    /// Window height as a fraction of image height, chosen so the window has the frame's aspect
    /// ratio. Example: a 2000 × 1000 image in a square frame with Scale 0.5 gives 0.5 × 2000 /
    /// (1000 × 1) = 1.0, the full height.
    /// </summary>
    public double ComputeHeight(BitmapImage image, double width, double height)
    {
      return this.Scale * image.Width / (image.Height * (width / height));
    }

    public bool ExtendsOutside(BitmapImage image, double width, double height)
    {
      double windowHeight = this.ComputeHeight(image, width, height);
      // An edge may overshoot by up to 1e-9 before it counts as outside, which absorbs rounding
      // error.
      if (this.CenterX + this.Scale / 2.0 > 1.00000000100000 || this.CenterX - this.Scale / 2.0 < -1.0 / 1000000000.0 || (this.CenterY + windowHeight / 2.0 > 1.00000000100000 || this.CenterY - windowHeight / 2.0 < -1.0 / 1000000000.0))
        return true;
      return false;
    }

    /// <summary>
    /// Keeps the centre and shrinks Scale to the largest window that fits. maxWidth and maxHeight are
    /// twice the distance to the nearer horizontal and vertical edge. Returns false, with nothing
    /// changed, when the window already fits.
    /// </summary>
    public bool TryFitScale(BitmapImage image, double width, double height)
    {
      if (this.ExtendsOutside(image, width, height))
      {
        double maxWidth;
        double maxHeight;
        if (this.CenterX <= 0.5 && this.CenterY <= 0.5)
        {
          maxWidth = 2.0 * this.CenterX;
          maxHeight = 2.0 * this.CenterY;
        }
        else if (this.CenterX <= 0.5 && this.CenterY >= 0.5)
        {
          maxWidth = 2.0 * this.CenterX;
          maxHeight = 2.0 * (1.0 - this.CenterY);
        }
        else if (this.CenterX >= 0.5 && this.CenterY <= 0.5)
        {
          maxWidth = 2.0 * (1.0 - this.CenterX);
          maxHeight = 2.0 * this.CenterY;
        }
        else
        {
          maxWidth = 2.0 * (1.0 - this.CenterX);
          maxHeight = 2.0 * (1.0 - this.CenterY);
        }
        // When the frame is narrower than the largest allowed window, height is the limit and
        // Scale is set so that ComputeHeight equals maxHeight. Otherwise width is the limit and
        // Scale becomes maxWidth.
        if (width / height < (maxWidth * image.Width) / (maxHeight * image.Height))
          this.Scale = (width * maxHeight * image.Height) / (height * image.Width);
        else
          this.Scale = maxWidth;
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// A frame narrower than the image gets a window spanning the full image height; otherwise the
    /// window spans the full width. Example: a 2000 × 1000 image in a square frame gives Scale 1000
    /// / 2000 = 0.5 and height 1.0.
    /// </summary>
    public static ImageCropRegion CreateCentered(BitmapImage image, double width, double height)
    {
      double scale;
      if (width / height < image.Width * 1.0 / image.Height)
        scale = image.Height * width / (image.Width * height);
      else
        scale = 1.0;
      return new ImageCropRegion(0.5, 0.5, scale);
    }

    public void Translate(BitmapImage image, double width, double height, double deltaX, double deltaY)
    {
      // Pixel deltas in the frame are converted to image fractions and subtracted, so the image
      // content follows the pointer. On each axis a move that would cross an edge snaps the window
      // to that edge instead, so the window stays within [0, 1].
      double shiftX = deltaX * this.Scale / width;
      double windowHeight = this.ComputeHeight(image, width, height);
      double shiftY = deltaY * windowHeight / height;
      if (this.CenterX - shiftX - this.Scale / 2.0 < 0.0)
        this.CenterX = this.Scale / 2.0;
      else if (this.CenterX - shiftX + this.Scale / 2.0 > 1.0)
        this.CenterX = 1.0 - this.Scale / 2.0;
      else
        this.CenterX -= shiftX;
      if (this.CenterY - shiftY - windowHeight / 2.0 < 0.0)
      {
        this.CenterY = windowHeight / 2.0;
      }
      else
      {
        if (this.CenterY - shiftY + windowHeight / 2.0 <= 1.0)
        {
          this.CenterY -= shiftY;
          return;
        }
        this.CenterY = 1.0 - windowHeight / 2.0;
      }
    }
  }
}
