/*
 * Turns mouse activity over HexagonCanvas into collage edits and hover checks, and maps collage
 * state to cursor codes and size-option indices. Each mouse handler turns the pointer position
 * into page coordinates by adding an offset from ComputeOriginOffset. It takes the page size from
 * ComputeFittedRect scaled by zoomFactor and hands both to the collage. After a button release or
 * the pointer leaving, the canvas is redrawn, then ApplyViewState and RefreshView run in that
 * order.
 */
using System.Windows;
using System.Windows.Input;

namespace App.Imaging
{
    public partial class MainWindow2 : Window
    {
        /// <summary>
        /// While the left button is in the state read from PackedDataReader, the collage is updated
        /// and dragged, and the canvas redrawn. Otherwise only the hover state is checked.
        /// </summary>
        private void onScreenDrawingView_MouseMove(object sender, MouseEventArgs e)
        {
            Point viewPosition = e.GetPosition(this.HexagonCanvas);
            // The origin offset shifts canvas-relative points into page space; a view point (10,
            // 20) with origin (100, 50) becomes page point (110, 70).
            Point origin = this.ComputeOriginOffset(new Rect(PackedDataReader.ReadDouble(3248), PackedDataReader.ReadDouble(3256), this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight));
            Rect rect = this.ComputeFittedRect(new Rect(PackedDataReader.ReadDouble(3264), PackedDataReader.ReadDouble(3272), this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight));
            // The page size scales with zoom; a fitted width of 400 at zoomFactor 1.5 gives 600.
            double pageWidth = rect.Width * this.zoomFactor;
            double pageHeight = rect.Height * this.zoomFactor;
            Point pagePosition = new Point(viewPosition.X + origin.X, viewPosition.Y + origin.Y);
            if ((int)e.LeftButton == PackedDataReader.ReadInt32(3280))
            {
                this.UpdateCollage(PackedDataReader.ReadInt32(3284) != 0, PackedDataReader.ReadInt32(3288) != 0, PackedStringReader.ReadString(14552));
                this.collage.HandleMouseMove2(this.HexagonCanvas, pagePosition, pageWidth, pageHeight);
                this.HexagonCanvas.InvalidateVisual();
                // Returning here keeps CheckItemHover from running during a drag.
                return;
            }
            this.collage.CheckItemHover(this.HexagonCanvas, pagePosition, pageWidth, pageHeight);
        }

        /// <summary>
        /// Ends a gesture: clears or sets IsLoaded from packed data, then passes the release point
        /// and the event args to HandleMouseUp2 before redrawing and refreshing view state.
        /// </summary>
        private void onScreenDrawingView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.collage.IsLoaded = PackedDataReader.ReadInt32(3292) != 0;
            Point viewPosition = e.GetPosition(this.HexagonCanvas);
            Point origin = this.ComputeOriginOffset(new Rect(PackedDataReader.ReadDouble(3296), PackedDataReader.ReadDouble(3304), this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight));
            Rect rect = this.ComputeFittedRect(new Rect(PackedDataReader.ReadDouble(3312), PackedDataReader.ReadDouble(3320), this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight));
            double pageWidth = rect.Width * this.zoomFactor;
            double pageHeight = rect.Height * this.zoomFactor;
            Point pagePosition = new Point(viewPosition.X + origin.X, viewPosition.Y + origin.Y);
            this.collage.HandleMouseUp2(this.HexagonCanvas, pagePosition, pageWidth, pageHeight, e);
            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }

        /// <summary>
        /// Treats the pointer leaving like a release so a drag cannot stay open. Unlike the
        /// button-up handler, it passes a fixed point read from PackedDataReader and null event
        /// args instead of the pointer position.
        /// </summary>
        private void onScreenDrawingView_MouseLeave(object sender, MouseEventArgs e)
        {
            this.collage.IsLoaded = PackedDataReader.ReadInt32(3328) != 0;
            Point viewPosition = e.GetPosition(this.HexagonCanvas);
            Point origin = this.ComputeOriginOffset(new Rect(PackedDataReader.ReadDouble(3332), PackedDataReader.ReadDouble(3340), this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight));
            Rect rect = this.ComputeFittedRect(new Rect(PackedDataReader.ReadDouble(3348), PackedDataReader.ReadDouble(3356), this.HexagonCanvas.ActualWidth, this.HexagonCanvas.ActualHeight));
            double pageWidth = rect.Width * this.zoomFactor;
            double pageHeight = rect.Height * this.zoomFactor;
            Point pagePosition = new Point(viewPosition.X + origin.X, viewPosition.Y + origin.Y);
            this.collage.HandleMouseUp2(this.HexagonCanvas, new Point(PackedDataReader.ReadDouble(3364), PackedDataReader.ReadDouble(3372)), pageWidth, pageHeight, null);
            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }

        /// <summary>
        /// Returns the cursor code for the collage's Alignment string. The second branch casts the
        /// collage to LabelLayer, which throws InvalidCastException if it is not one. Any
        /// Alignment2 value outside the four checked ones falls through to the default code.
        /// </summary>
        public int GetCursorKind()
        {
            if (this.collage.Alignment == PackedStringReader.ReadString(11070))
            {
                return PackedDataReader.ReadInt32(3380);
            }
            if (this.collage.Alignment == PackedStringReader.ReadString(11079))
            {
                if ((int)((LabelLayer)(object)this.collage).Alignment2 == PackedDataReader.ReadInt32(3384))
                {
                    return PackedDataReader.ReadInt32(3388);
                }
                if ((int)((LabelLayer)(object)this.collage).Alignment2 == 0)
                {
                    return PackedDataReader.ReadInt32(3392);
                }
                if ((int)((LabelLayer)(object)this.collage).Alignment2 == PackedDataReader.ReadInt32(3396))
                {
                    return PackedDataReader.ReadInt32(3400);
                }
                if ((int)((LabelLayer)(object)this.collage).Alignment2 == PackedDataReader.ReadInt32(3404))
                {
                    return PackedDataReader.ReadInt32(3408);
                }
            }
            return PackedDataReader.ReadInt32(3412);
        }

        /// <summary>
        /// Returns the index of the first size option whose two amounts equal the mosaic dimensions
        /// in either orientation and whose quantity equals Generation. A tier with MaxAmount 30 and
        /// MinAmount 20 matches a 20 by 30 or a 30 by 20 mosaic. If nothing matches, a fallback
        /// value from PackedDataReader is returned.
        /// </summary>
        public int FindEntryIndex()
        {
            for (int i = PackedDataReader.ReadInt32(3416); i < this.collageSizeOptions.Count; i += PackedDataReader.ReadInt32(3420))
            {
                PriceTier tier = (PriceTier)this.collageSizeOptions[i];
                if ((tier.MaxAmount == this.collage.MosaicHeight && tier.MinAmount == this.collage.MosaicWidth || tier.MaxAmount == this.collage.MosaicWidth && tier.MinAmount == this.collage.MosaicHeight) && tier.quantity == this.collage.Generation)
                {
                    return i;
                }
            }
            return PackedDataReader.ReadInt32(3424);
        }

        /// <summary>
        /// The body is empty, so the calls from the release and leave handlers add nothing after
        /// ApplyViewState.
        /// </summary>
        public void RefreshView()
        {
        }
    }
}
