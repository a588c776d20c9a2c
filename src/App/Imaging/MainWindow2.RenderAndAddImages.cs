/*
 * Renders the collage page into bitmaps, wraps them in WPF image encoders and adds images to the
 * collage. RenderPage picks a drawing path by collage.Generation, which also serves as the bitmap
 * DPI. EncodeToEncoder renders with no worker and hands the bitmap to CreateEncoder, which picks
 * an encoder by file extension. AddImages loads on a BackgroundWorker, shows progress in a label
 * and, when done, refreshes the file list and view, the same refresh sequence OnImagesAdded runs
 * for an image list it is given.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
  public partial class MainWindow2 : System.Windows.Window, System.Windows.Markup.IComponentConnector
  {
    /// <summary>
    /// Returns a bitmap of (int)width by (int)height pixels whose DPI is Generation; only the way
    /// the page is drawn onto it differs between the two branches.
    /// </summary>
    private RenderTargetBitmap RenderPage(long width, long height, BackgroundWorker worker)
    {
      // Below 50 the page is drawn once, straight onto the Generation-DPI bitmap, with each extent
      // scaled by a stored factor divided by Generation.
      if(collage.Generation < 50)
      {
        RenderTargetBitmap lBitmap = new RenderTargetBitmap((int)width, (int)height, collage.Generation, collage.Generation, PixelFormats.Default);
        DrawingVisual lVisual = new DrawingVisual();

        collage.RenderPage(lVisual, width * (PackedDataReader.ReadDouble(1820) / collage.Generation), height * (PackedDataReader.ReadDouble(1828) / collage.Generation), 0, height * (PackedDataReader.ReadDouble(1844) / collage.Generation), false, worker, 0.5, 0);
        lBitmap.Render(lVisual);
        return lBitmap;
      }
      else
      {
        DrawingVisual lVisual1 = new DrawingVisual();
        // Draws the page at its full pixel size in drawing units, so the 96 DPI bitmap below
        // captures it one unit per pixel.
        collage.RenderPage(lVisual1, width, height, 0, height, false, worker, 0.0, 0);

        // At 96 DPI one drawing unit is one pixel, so the full-size drawing fills the pixel grid.
        RenderTargetBitmap lSmallBitmap = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Default);
        lSmallBitmap.Render(lVisual1);

        if (collage.Generation == 1)
        {
          return lSmallBitmap;
        }
        else
        {
          // For example, with Generation 192 the scale below is 0.5, so a width-unit rectangle
          // becomes width/2 units, and at 192 DPI each unit covers two pixels, giving back exactly
          // width pixels.
          RenderTargetBitmap lBigBitmap = new RenderTargetBitmap((int)width, (int)height, collage.Generation, collage.Generation, PixelFormats.Default);
          DrawingVisual lVisual2 = new DrawingVisual();
          DrawingContext lDC = lVisual2.RenderOpen();
          try
          {
            // Shrinks the first pass by 96/Generation before placing it on a bitmap whose DPI is
            // Generation, so the two cancel out in pixel terms.
            lDC.PushTransform(new ScaleTransform(96.0 / collage.Generation, 96.0 / collage.Generation));
            lDC.DrawImage(lSmallBitmap, new Rect(0, 0, width, height));
          }
          finally
          {
            // Closing the context ends recording; the visual has no content to render until Close
            // runs, so it sits in finally to run even when drawing throws.
            lDC.Close();
          }
          lBigBitmap.Render(lVisual2);
          return lBigBitmap;
        }
      }
    }
    /// <summary>
    /// Passes a null worker, so RenderPage is given no BackgroundWorker on this path.
    /// </summary>
    public BitmapEncoder EncodeToEncoder(string extension, double quality, int width, int height, bool includeMetadata)
    {
      DrawingHelper.EnsureLoaded();
      RenderTargetBitmap lBitmap = this.RenderPage(width, height, null);
      return this.CreateEncoder(lBitmap, quality, extension, includeMetadata);
    }
    public BitmapEncoder CreateEncoder(RenderTargetBitmap bitmap, double quality, string extension, bool includeMetadata)
    {
      BitmapEncoder lResult = null;
      BitmapMetadata lMetaData = null;
      ColorContext lColorContext;
      List<ColorContext> lColorContexts;
      BitmapFrame lImageWithMetadata;

      // The extension is matched exactly and case-sensitively; any other value, such as ".JPG" or
      // ".png", leaves lResult null, and adding the frame further down then throws
      // NullReferenceException.
      if (extension == ".jpg")
      {
        lResult = new JpegBitmapEncoder();

        // Quality is scaled so that 1.0 maps to level 75; for example 0.5 gives 37, and anything
        // below about 0.0134 truncates to 0 and is raised to the minimum level of 1.
        int lQuality = (int)(75 * quality);
        if (lQuality < 1) lQuality = 1;
        ((JpegBitmapEncoder)lResult).QualityLevel = lQuality;

        lMetaData = new BitmapMetadata("jpg");
        lMetaData.ApplicationName = "Exif_uint34665";
        lMetaData.Comment = "Exif_ushort18246";
        lMetaData.Subject = "Exif_ushort18246";
        lMetaData.Title = "Exif_ushort18246";
        List<string> lList = new List<string>();
        lList.Add("Image Mosaic software produced and published by Studio Example http://www.mosaic-studio.example");
        lMetaData.Author = new ReadOnlyCollection<string>(lList);
      }
      else if (extension == ".bmp")
      {
        lResult = new BmpBitmapEncoder();
        // BMP holds no metadata, so lMetaData stays null.
      }
      else if (extension == ".tif")
      {
        lResult = new TiffBitmapEncoder();
        ((TiffBitmapEncoder)lResult).Compression = TiffCompressOption.Zip;
        lMetaData = new BitmapMetadata("tiff");
        lMetaData.ApplicationName = "Exif_uint34665";
        lMetaData.Comment = "Exif_ushort18246";
        lMetaData.Subject = "Exif_ushort18246";
        lMetaData.Title = "Exif_ushort18246";
        List<string> lList = new List<string>();
        lList.Add("Image Mosaic software produced and published by Studio Example http://www.mosaic-studio.example");
        lMetaData.Author = new ReadOnlyCollection<string>(lList);
      }

      // A single color context built from PixelFormats.Default is attached to every frame,
      // whatever the encoder.
      lColorContext = new ColorContext(PixelFormats.Default);
      lColorContexts = new List<ColorContext>();
      lColorContexts.Add(lColorContext);

      // Metadata is attached only when includeMetadata is true; for BMP it is null in either case.
      lImageWithMetadata = BitmapFrame.Create(bitmap,
                                              null,
                                              (includeMetadata ? lMetaData : null),
                                              new ReadOnlyCollection<ColorContext>(lColorContexts));

      lResult.Frames.Add(lImageWithMetadata);
      DrawingHelper.EnsureLoaded();
      return lResult;
    }
    public void UpdateOptionsVisibility()
    {
      // Values other than the two handled here leave the panels as they already are.
      if (collage.Alignment == "curvature")
      {
        compressionPanel.Visibility = Visibility.Collapsed;
        metadataPanel.Visibility = Visibility.Collapsed;
        qualityPanel.Visibility = Visibility.Collapsed;
        layoutPanel.Visibility = Visibility.Collapsed;
      }
      else if (collage.Alignment == "layout")
      {
        compressionPanel.Visibility = Visibility.Visible;
        metadataPanel.Visibility = Visibility.Visible;
        qualityPanel.Visibility = Visibility.Visible;
        layoutPanel.Visibility = Visibility.Visible;
      }
    }

    private BitmapImage LoadThumbnail(string path, int size)
    {
      // first, check if the image is already known

      foreach (string layer in collage.Layers)
      {
        if (layer == path)
        {
          return null;
        }
      }

      // The starting 320 is always overwritten: sizes below 320 load at 240, 320 to 399 load at
      // 400, and 400 or more load at 640; for example a size of 350 loads at 400.
      long loadSize = 320;
      if (size < 320)
      {
        loadSize = 240;
      }
      else if (size < 400)
      {
        loadSize = 400;
      }
      else
      {
        loadSize = 640;
      }

      return DrawingHelper.LoadImage(path, true, loadSize);
    }
    public void AddImages(string[] paths)
    {
      // The context carries the window, the paths and the worker, so LoadImages can work on them
      // from the worker thread.
      AddImagesContext lContext = new AddImagesContext();
      lContext.owner = this;
      lContext.paths = paths;

      UpdateCollage(false, false, "Add images...");

      ShowStatusMessage("Preparing estimates...");
      lContext.worker = new BackgroundWorker();
      lContext.worker.WorkerReportsProgress = true;
      lContext.worker.ProgressChanged += new ProgressChangedEventHandler(AddImagesWorker_ProgressChanged);
      lContext.worker.DoWork += new DoWorkEventHandler(lContext.LoadImages);
      // When started from the UI thread, BackgroundWorker raises this handler and ProgressChanged
      // on that thread, so the UI controls are touched safely here.
      lContext.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object s, RunWorkerCompletedEventArgs args) =>
      {
        PopulateFileList();
        HexagonCanvas.InvalidateVisual();
        ApplyViewState();
        RefreshView();

        DrawingHelper.EnsureLoaded();

        ShowStatusAndCheck("Add images");
      }
      );
      // Returns at once; the images finish loading later, when the completed handler runs.
      lContext.worker.RunWorkerAsync();
    }

    private void AddImagesWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
    {
      Label lLabel = progressLabel;
      // A null UserState yields just the prefix, since concatenation treats null as an empty
      // string.
      string lTarget = "Pending tasks : " + e.UserState;
      if (lTarget == null) { lTarget = ""; };
      lLabel.Content = lTarget;
    }

    public void OnImagesAdded(ArrayList images)
    {
      DrawingHelper.EnsureLoaded();
      UpdateCollage(false, false, "Adding images from Bing");
      // The collage takes the supplied list first, so the refresh steps that follow show the new
      // images.
      collage.UpdatePageWindow(images);
      ResetStatusPanel();
      PopulateFileList();
      HexagonCanvas.InvalidateVisual();
      ApplyViewState();
      RefreshView();
      DrawingHelper.EnsureLoaded();
    }

    public void ShowMessage2()
    {
      // The chosen button is not returned, so callers cannot act on the answer.
      MessageBox.Show("Are you sure?", "PROMPT", MessageBoxButton.YesNo, MessageBoxImage.Question);
    }
  }
}
