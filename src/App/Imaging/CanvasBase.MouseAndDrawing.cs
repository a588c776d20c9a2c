/*
 * Routes mouse move and button-up events on a canvas to the general handlers, the item handlers,
 * or both. The choice and order depend on the AutoSave and IsLocked2 flags plus CurrentIndex and
 * OffsetX. Hover points are bounds-checked before they reach an overridable hook. The drawing half
 * builds a page's visual tree: DrawContent adds a background or label by Mode, DrawLabel forwards
 * to DrawPage, and RenderThumbnail rasterises a label at the page's aspect ratio. RenderPage
 * layers content, label and overlay, then in copy mode may tile a trial notice. Many thresholds,
 * coordinates and flags are read from PackedDataReader at fixed offsets, so behaviour depends on
 * those stored values.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    internal abstract partial class CanvasBase
    {
        #region Mouse Handling

        /// <summary>
        /// EndPoint must take LastPoint before LastPoint is overwritten; reversing the two
        /// assignments would leave both holding the current position.
        /// </summary>
        public void HandleMouseMove2(DrawingCanvas LaunchingCanvas, Point posImages, double actualWidth, double actualHeight)
        {
            // Remember the previous and the current mouse position
            EndPoint = new Point(LastPoint.X, LastPoint.Y);
            LastPoint = new Point(posImages.X, posImages.Y);

            // With both flags false, CurrentIndex and OffsetX are compared with stored values. If
            // CurrentIndex matches one and OffsetX differs from another, OnItemDown runs first,
            // and HandleMouseMove follows only when OffsetX matches a third. Otherwise
            // HandleMouseMove runs first, and OnItemDown follows only when CurrentIndex matches a
            // fourth.
            if (AutoSave == false && IsLocked2 == false)
            {
                if (CurrentIndex == PackedDataReader.ReadInt32(12648) && OffsetX != PackedDataReader.ReadInt32(12652))
                {
                    OnItemDown(LaunchingCanvas, posImages, actualWidth, actualHeight);

                    if (OffsetX == PackedDataReader.ReadInt32(12656))
                    {
                        HandleMouseMove(LaunchingCanvas, posImages, actualWidth, actualHeight);
                    }
                }
                else
                {
                    HandleMouseMove(LaunchingCanvas, posImages, actualWidth, actualHeight);

                    if (CurrentIndex == PackedDataReader.ReadInt32(12660))
                    {
                        OnItemDown(LaunchingCanvas, posImages, actualWidth, actualHeight);
                    }
                }
            }
            else if (AutoSave && !IsLocked2)
            {
                // Exactly one flag set picks a single handler; with both set, neither branch runs
                // and only the stored points change.
                HandleMouseMove(LaunchingCanvas, posImages, actualWidth, actualHeight);
            }
            else if (IsLocked2 && !AutoSave)
            {
                OnItemDown(LaunchingCanvas, posImages, actualWidth, actualHeight);
            }
        }

        /// <summary>
        /// Mirrors HandleMouseMove2 for button release, using its own stored comparison values and
        /// passing the event arguments through to HandleMouseUp and OnItemUp.
        /// </summary>
        public void HandleMouseUp2(DrawingCanvas LaunchingCanvas, Point posImages, double actualWidth, double actualHeight, MouseButtonEventArgs e)
        {
            // Remember the previous and the current mouse position
            EndPoint = new Point(LastPoint.X, LastPoint.Y);
            LastPoint = new Point(posImages.X, posImages.Y);

            if (AutoSave == false && IsLocked2 == false)
            {
                if (CurrentIndex == PackedDataReader.ReadInt32(12664) && OffsetX != PackedDataReader.ReadInt32(12668))
                {
                    OnItemUp(LaunchingCanvas, posImages, actualWidth, actualHeight, e);

                    if (OffsetX == PackedDataReader.ReadInt32(12672))
                    {
                        HandleMouseUp(LaunchingCanvas, posImages, actualWidth, actualHeight, e);
                    }
                }
                else
                {
                    HandleMouseUp(LaunchingCanvas, posImages, actualWidth, actualHeight, e);

                    if (CurrentIndex == PackedDataReader.ReadInt32(12676))
                    {
                        OnItemUp(LaunchingCanvas, posImages, actualWidth, actualHeight, e);
                    }
                }
            }
            else if (AutoSave && !IsLocked2)
            {
                HandleMouseUp(LaunchingCanvas, posImages, actualWidth, actualHeight, e);
            }
            else if (IsLocked2 && !AutoSave)
            {
                OnItemUp(LaunchingCanvas, posImages, actualWidth, actualHeight, e);
            }
        }

        /// <summary>
        /// The upper bounds are inclusive. With actualWidth 800, an X of 800 passes but 800.5 does
        /// not. The lower bounds for X and Y are stored values.
        /// </summary>
        public virtual void CheckItemHover(DrawingCanvas LaunchingCanvas, Point posImages, double actualWidth, double actualHeight)
        {
            if (posImages.X >= PackedDataReader.ReadDouble(12680))
            {
                if (posImages.X <= actualWidth)
                {
                    if (posImages.Y >= PackedDataReader.ReadDouble(12688))
                    {
                        if (posImages.Y <= actualHeight)
                        {
                            OnItemHovered(LaunchingCanvas, posImages, actualWidth, actualHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default, so hovering has no effect unless a derived class overrides this hook.
        /// </summary>
        public virtual void OnItemHovered(DrawingCanvas LaunchingCanvas, Point posImages, double actualWidth, double actualHeight)
        {
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Mode is cast to int and matched against stored values. One match fills a background
        /// rectangle with BackgroundColor; another draws the label when an image is present.
        /// </summary>
        public void DrawContent(ContainerVisual drawingVisual, double actualWidth, double actualHeight, bool isCopyMode)
        {
            if ((int)Mode == PackedDataReader.ReadInt32(12696))
            {
                var backgroundVisual = new DrawingVisual();
                using (DrawingContext dc = backgroundVisual.RenderOpen())
                {
                    dc.DrawRectangle(new SolidColorBrush(BackgroundColor), null,
                        new Rect(PackedDataReader.ReadDouble(12700), PackedDataReader.ReadDouble(12708), actualWidth, actualHeight));
                }
                // Children render in the order they are added, so this background sits beneath
                // anything added after it.
                drawingVisual.Children.Add(backgroundVisual);
            }
            else if ((int)Mode == PackedDataReader.ReadInt32(12716))
            {
                if (CurrentImage != null)
                {
                    DrawLabel(drawingVisual, actualWidth, actualHeight, PackedDataReader.ReadDouble(12720), isCopyMode);
                }
            }

            // A second label pass runs only on screen (not copy mode), after initialisation, and
            // only with a current image. It uses a different stored scale.
            if (IsInitialized && !isCopyMode && CurrentImage != null)
            {
                DrawLabel(drawingVisual, actualWidth, actualHeight, PackedDataReader.ReadDouble(12732), isCopyMode);
            }
        }

        /// <summary>
        /// Draws ImagePath through DrawPage into an actualWidth by actualHeight rectangle at a
        /// stored origin, with the Fit setting, a stored flag and the given scale.
        /// </summary>
        public void DrawLabel(ContainerVisual drawingVisual, double actualWidth, double actualHeight, double scale, bool isCopyMode)
        {
            DrawPage(drawingVisual, ImagePath, isCopyMode, PackedDataReader.ReadInt32(12740) != 0,
                new Rect(PackedDataReader.ReadDouble(12744), PackedDataReader.ReadDouble(12752), actualWidth, actualHeight), Fit, scale);
        }

        /// <summary>
        /// The longer mosaic side receives desiredHeight. For a 400 by 300 mosaic and desiredHeight
        /// 120, grabWidth is 120 and grabHeight is (int)(120 * 0.75) = 90. Equal sides take the
        /// else branch and give a square.
        /// </summary>
        public RenderTargetBitmap RenderThumbnail(int desiredHeight)
        {
            int grabWidth, grabHeight;
            if (MosaicWidth > MosaicHeight)
            {
                grabWidth = desiredHeight;
                grabHeight = (int)(grabWidth * ((double)MosaicHeight / (double)MosaicWidth));
            }
            else
            {
                grabHeight = desiredHeight;
                grabWidth = (int)(grabHeight * ((double)MosaicWidth / (double)MosaicHeight));
            }

            var drawingVisual = new DrawingVisual();
            DrawLabel(drawingVisual, grabWidth, grabHeight, PackedDataReader.ReadDouble(12760), PackedDataReader.ReadInt32(12768) != 0);

            // At 96 DPI, one pixel equals one device-independent unit, so the bitmap matches
            // grabWidth by grabHeight exactly.
            var rBitmap = new RenderTargetBitmap(grabWidth, grabHeight, 96.0, 96.0, PixelFormats.Pbgra32);
            rBitmap.Render(drawingVisual);

            return rBitmap;
        }

        public void RenderPage(ContainerVisual drawingVisual, double actualWidth, double actualHeight, double posLeft, double posTop,
            bool isCopyMode, BackgroundWorker bw, double width, double height)
        {
            // In copy mode IsLoaded is set from a stored flag before any drawing, so the calls
            // below see that state.
            if (isCopyMode)
            {
                IsLoaded = PackedDataReader.ReadInt32(12788) != 0;
            }

            // The steps run in layering order: content first, then rendered content, then the
            // label at Scale, then the overlay. Each later layer draws over the earlier ones.
            DrawContent(drawingVisual, actualWidth, actualHeight, isCopyMode);
            RenderContent(drawingVisual, actualWidth, actualHeight, posLeft, posTop, isCopyMode, bw, width, height);
            DrawLabel(drawingVisual, actualWidth, actualHeight, Scale, isCopyMode);

            if (IsInitialized && !isCopyMode)
            {
                DrawOverlay(drawingVisual, actualWidth, actualHeight, isCopyMode);
            }

            // This branch runs only for copy output when the license status matches a stored
            // value. The final RenderPage call below runs for that status even when no trial is
            // active.
            if (isCopyMode && (int)LicenseManager.GetLicenseStatus() == PackedDataReader.ReadInt32(12792))
            {
                if (LicenseManager.IsTrialActive())
                {
                    // Tile the trial notice over the whole output
                    string noticeText = PackedStringReader.ReadString(27328);
                    double shortSide = actualWidth < actualHeight ? actualWidth : actualHeight;
                    // The font scales with the shorter side. With shortSide 600, the size is a
                    // stored base times 600 divided by a stored reference length, so the notice
                    // keeps its proportion across output sizes.
                    double fontSize = PackedDataReader.ReadDouble(12796) * (shortSide / PackedDataReader.ReadDouble(12804));

                    var typeface = new Typeface(new FontFamily(PackedStringReader.ReadString(27417)), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

                    var noticeTextFirst = new FormattedText(noticeText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize,
                        new SolidColorBrush(Color.FromRgb((byte)PackedDataReader.ReadInt32(12816), (byte)PackedDataReader.ReadInt32(12820), (byte)PackedDataReader.ReadInt32(12824))));
                    var noticeTextSecond = new FormattedText(noticeText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize,
                        new SolidColorBrush(Color.FromRgb((byte)PackedDataReader.ReadInt32(12832), (byte)PackedDataReader.ReadInt32(12836), (byte)PackedDataReader.ReadInt32(12840))));

                    // Columns count how many notice widths fit across. For example, 1000 / 240
                    // truncates to 4. Smaller results are raised to a stored minimum.
                    int columns = (int)(actualWidth / noticeTextFirst.Width);
                    if (columns < PackedDataReader.ReadInt32(12844))
                    {
                        columns = PackedDataReader.ReadInt32(12848);
                    }

                    int rows = (int)(actualHeight / noticeTextFirst.Height);
                    // Rows are the number of text heights that fit, divided by a stored factor to
                    // space lines apart, then raised to a stored minimum.
                    rows /= PackedDataReader.ReadInt32(12852);
                    if (rows < PackedDataReader.ReadInt32(12856))
                    {
                        rows = PackedDataReader.ReadInt32(12860);
                    }

                    bool useSecond = PackedDataReader.ReadInt32(12864) != 0;
                    for (int column = PackedDataReader.ReadInt32(12868); column < columns; column += PackedDataReader.ReadInt32(12900))
                    {
                        for (int row = PackedDataReader.ReadInt32(12872); row < rows; row += PackedDataReader.ReadInt32(12896))
                        {
                            var noticeVisual = new DrawingVisual();
                            using (DrawingContext dc = noticeVisual.RenderOpen())
                            {
                                // Each tile sits in a grid cell of actualWidth / columns by
                                // actualHeight / rows, shifted by a stored offset. With 1000 wide
                                // and 4 columns, column 2 starts 500 units in plus the offset.
                                var textPosition = new Point(PackedDataReader.ReadDouble(12876) + actualWidth / columns * column,
                                    PackedDataReader.ReadDouble(12884) + actualHeight / rows * row);
                                dc.DrawText(useSecond ? noticeTextSecond : noticeTextFirst, textPosition);
                            }
                            drawingVisual.Children.Add(noticeVisual);

                            // useSecond is recomputed by comparing its current state with a stored
                            // value, which decides which of the two coloured texts the next tile
                            // uses.
                            useSecond = (useSecond ? 1 : 0) == PackedDataReader.ReadInt32(12892);
                        }
                    }
                }

                // After any notice tiles are added, the same visual is handed to the four-argument
                // RenderPage overload.
                RenderPage(drawingVisual, actualWidth, actualHeight, isCopyMode);
            }
        }

        #endregion
    }
}
