using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;


using ColorPickerControl;

namespace App.Imaging {
    public partial class MainWindow2 : Window {

        // change the cell size
        private void changeCellSize(object sender, SelectionChangedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                // Controls raise change events while the window is still being set up. Returning
                // here keeps those events from touching the collage.
                return;
            }

            // ignore selections below the minimum
            if (this.CellSizeComboBox.SelectedIndex < PackedDataReader.ReadInt32(2668)) {
                // This check comes before UpdateCollage, so an ignored selection leaves the
                // collage exactly as it was.
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2672) != 0,
                PackedDataReader.ReadInt32(2676) != 0, PackedStringReader.ReadString(13675));

            // change the cell count
            this.collage.SetAspectPreset(this.CellSizeComboBox.SelectedIndex);

            // refresh all elements in the workspace
            this.ResetStatusPanel();

            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }


        // The user can use these buttons to increase the hexagon positions by a larger amount
        private void fastIncreaseHexagonPositions(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2680) != 0,
                PackedDataReader.ReadInt32(2684) != 0, PackedStringReader.ReadString(13704));

            // A fast press equals five single Advance steps, so changing the call count changes
            // only the fast step size.
            this.collage.Advance();
            this.collage.Advance();
            this.collage.Advance();
            this.collage.Advance();
            this.collage.Advance();

            // refresh all elements in the workspace
            this.ResetStatusPanel();

            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }

        // The user can use this button to increase the number of hexagon positions by one
        private void increaseHexagonPositions(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2688) != 0,
                PackedDataReader.ReadInt32(2692) != 0, PackedStringReader.ReadString(13761));

            this.collage.Advance();

            // refresh all elements in the workspace
            this.ResetStatusPanel();

            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }


        // The user can use these buttons to decrease the hexagon positions by a larger amount
        private void fastDecreaseHexagonPositions(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2696) != 0,
                PackedDataReader.ReadInt32(2700) != 0, PackedStringReader.ReadString(13810));

            // A fast press equals five single Rewind steps, matching the fast increase.
            this.collage.Rewind();
            this.collage.Rewind();
            this.collage.Rewind();
            this.collage.Rewind();
            this.collage.Rewind();


            // refresh all elements in the workspace
            this.ResetStatusPanel();

            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }

        // The user can use this button to decrease the number of hexagon positions by one
        private void decreaseHexagonPositions(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2704) != 0,
                PackedDataReader.ReadInt32(2708) != 0, PackedStringReader.ReadString(13867));

            this.collage.Rewind();

            // refresh all elements in the workspace
            this.ResetStatusPanel();

            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }

        // The user can use this slider to change the spacing between the cells on the image
        private void changeCellSpacing(object sender, RoutedPropertyChangedEventArgs<double> e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2712) != 0,
                PackedDataReader.ReadInt32(2716) != 0, PackedStringReader.ReadString(13916));

            // change the size
            this.collage.CellSpacing = this.CellSpacingSlider.Value;

            // refresh all elements in the workspace
            this.HexagonCanvas.InvalidateVisual();
        }


        // The user can use this combo box to change the background type of the image
        private void changeBackgroundIs(object sender, SelectionChangedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // ignore selections below the minimum
            if (this.BackgroundComboBox.SelectedIndex < PackedDataReader.ReadInt32(2720)) {
                // Indexes above 2 pass this check but set no mode. The collage is still updated
                // and the canvas redrawn.
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2724) != 0,
                PackedDataReader.ReadInt32(2728) != 0, PackedStringReader.ReadString(13951));

            // change the background type
            if (this.BackgroundComboBox.SelectedIndex == 0) {
                this.collage.Mode = PhaseKind.empty;
            }
            else if (this.BackgroundComboBox.SelectedIndex == 1) {
                this.collage.Mode = PhaseKind.transparent;
            }
            else if (this.BackgroundComboBox.SelectedIndex == 2) {
                this.collage.Mode = PhaseKind.color;
            }

            // refresh all elements in the workspace
            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }


        // The user can use this function to change the color of the background
        private void changeBackgroundColor(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2752) != 0,
                PackedDataReader.ReadInt32(2756) != 0, PackedStringReader.ReadString(13988));

            // create the color picker
            ColorPickerDialog colorPicker = new ColorPickerDialog();

            // show the current color
            colorPicker.StartingColor = this.collage.BackgroundColor;

            // set the owners
            colorPicker.Owner = this;

            // make sure the dialog result is true
            bool? colorDialog = colorPicker.ShowDialog();
            // ShowDialog returns a nullable bool, and only true applies the colour. A cancelled or
            // closed dialog leaves the background unchanged.
            if (colorDialog == true) {

                // set the new background color
                this.collage.BackgroundColor = colorPicker.SelectedColor;

                // refresh all elements in the workspace and update the fill
                this.HexagonCanvas.InvalidateVisual();
                // The brush is built from the colour just stored on the collage, so the swatch
                // matches the collage.
                this.BackgroundSwatch.Fill = new SolidColorBrush(this.collage.BackgroundColor);

            }

            // refresh all elements in the workspace
            this.ApplyViewState();
            this.RefreshView();
        }


        // remove the picture or text
        private void removeSelectedPictureOrText(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // update the collage
            this.UpdateCollage(PackedDataReader.ReadInt32(2760) != 0,
                PackedDataReader.ReadInt32(2764) != 0, PackedStringReader.ReadString(14031));

            this.collage.Invalidate();
            this.PopulateFileList();

            this.HexagonCanvas.InvalidateVisual();
            this.ApplyViewState();
            this.RefreshView();
        }

        // show the number of cells in the status label
        public void UpdateStatusLabel() {
            // For example, 12 layers show as "12 Cells".
            this.StatusLabel2.Content = this.collage.Layers.Count + " Cells";
        }


        // select the element or apply the zoom to it
        public void InsertElement(double initialScale,
            Viewport viewport, Dictionary<string, object> myDictionary) {

            // check the dictionary for the drag key
            if (myDictionary != null && myDictionary.ContainsKey("ImageDrag")) {

                // update the collage
                this.UpdateCollage(PackedDataReader.ReadInt32(2768) != 0,
                    PackedDataReader.ReadInt32(2772) != 0, PackedStringReader.ReadString(14160));

                // have the collage select the element
                this.collage.SetOwner(viewport);

                this.ResetImageBrowser();

                // refresh the ui
                this.ResetStatusPanel();

                // refresh the workspace
                this.HexagonCanvas.InvalidateVisual();
                this.ApplyViewState();
                this.RefreshView();
                // Returning here means a drag call never also applies the zoom below.
                return;
            }

            // This is reached when the dictionary is null or lacks the drag key. The zoom is
            // applied only when OffsetX is at least the read threshold; otherwise nothing is
            // changed or redrawn.
            if (this.collage.OffsetX >= PackedDataReader.ReadInt32(2776)) {

                // update the collage
                this.UpdateCollage(PackedDataReader.ReadInt32(2780) != 0,
                    PackedDataReader.ReadInt32(2784) != 0, PackedStringReader.ReadString(14160));

                // apply the zoom to the element
                this.collage.ApplyItemZoom(initialScale, viewport);

                // refresh the workspace
                this.HexagonCanvas.InvalidateVisual();
                this.ApplyViewState();
                this.RefreshView();
            }
        }


        // row controls
        // increase the row count
        private void increaseRowCount(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // check the alignment
            if (this.collage.Alignment == PackedStringReader.ReadString(11070)) {

                // update the collage
                this.UpdateCollage(PackedDataReader.ReadInt32(2788) != 0,
                    PackedDataReader.ReadInt32(2792) != 0, PackedStringReader.ReadString(14189));

                // change the row count
                int rowCount = this.collage.RowCount + 1;
                // The new count is RowCount plus one, and it is handed to SetRowCount.
                this.collage.SetRowCount(rowCount);

                // refresh all elements in the workspace
                this.ResetStatusPanel();

                this.HexagonCanvas.InvalidateVisual();
            }

            // This runs whether or not the alignment matched.
            this.ApplyViewState();
            this.RefreshView();
        }

        // decrease the row count
        private void decreaseRowCount(object sender, RoutedEventArgs e) {

            // check if we are initializing
            if (this.isInitializing) {
                return;
            }

            // check the alignment
            if (this.collage.Alignment == PackedStringReader.ReadString(11070)) {

                // update the collage
                this.UpdateCollage(PackedDataReader.ReadInt32(2800) != 0,
                    PackedDataReader.ReadInt32(2804) != 0, PackedStringReader.ReadString(14222));

                // change the row count
                int rowCount = this.collage.RowCount - 1;
                // The new count is RowCount minus one, and it is handed to SetRowCount.
                this.collage.SetRowCount(rowCount);

                // refresh all elements in the workspace
                this.ResetStatusPanel();

                this.HexagonCanvas.InvalidateVisual();
            }

            this.ApplyViewState();
            this.RefreshView();
        }


        // Fits the collage's aspect ratio into the given area and centers it there.
        public Rect ComputeFittedRect(Rect innerParent) {

            // the proportions of the collage
            double parentWidth = this.collage.MosaicWidth;
            double parentHeight = this.collage.MosaicHeight;

            // get the cursor offset
            Point cursorOffset = new Point(0, 0);
            // The returned offset is relative to the area's own top-left corner; innerParent.X and
            // innerParent.Y are never added. Zero sizes do not throw here, because the double
            // divisions yield infinity or NaN.
            Size inner = new Size(0, 0);

            // create the cursor offset
            if (parentHeight / parentWidth < innerParent.Height / innerParent.Width) {
                // The collage is relatively wider than the area, so it takes the full width, its
                // height is scaled, and it is centred vertically. A 4 by 3 collage in an 800 by
                // 800 area gives 3/4 < 1, so the result is 800 by 600 at offset (0, 100).
                inner = new Size(innerParent.Width, innerParent.Width / parentWidth * parentHeight);
                cursorOffset = new Point(0, (innerParent.Height - inner.Height) / 2);
            } else {
                // Otherwise the height limits the fit. A 3 by 4 collage in an 800 by 800 area
                // gives 600 by 800 at offset (100, 0). Equal ratios also land here and fill the
                // area exactly.
                inner = new Size(innerParent.Height / parentHeight * parentWidth, innerParent.Height);
                cursorOffset = new Point((innerParent.Width - inner.Width) / 2, 0);
            }

            // return the bounds
            return new Rect(cursorOffset.X, cursorOffset.Y, inner.Width, inner.Height);
        }

        /// <summary>
        /// The result is the zoomed origin position minus the padding and the fitted area's
        /// location. For X that is fitted width * zoomFactor * origin.X - width padding - fitted X,
        /// and Y works the same way with heights. With a fitted width of 800, zoomFactor 2 and
        /// origin.X 0.5, the zoomed position is 800 before the subtractions.
        /// </summary>
        private Point ComputeOriginOffset(Rect innerParent) {

            // get the fitted area
            Rect cursorDrawingRectCursorBounds = this.ComputeFittedRect(innerParent);

            // the zoomed size of the fitted area
            double cursorMovableWidth = cursorDrawingRectCursorBounds.Width * this.zoomFactor;
            double cursorMovableHeight = cursorDrawingRectCursorBounds.Height * this.zoomFactor;

            // the padding within the fitted area
            double cursorPadding = cursorDrawingRectCursorBounds.Width / PackedDataReader.ReadDouble(2868);
            // Both paddings are fractions of the fitted area before zoom, so they follow the area
            // size and not zoomFactor.
            double cursorMoveInnerPadding = cursorDrawingRectCursorBounds.Height / PackedDataReader.ReadDouble(2876);
            Point cursorMoveableLocation = new Point();

            // position of the origin in the zoomed area
            cursorMoveableLocation = new Point(cursorMovableWidth * this.origin.X,
                cursorMovableHeight * this.origin.Y);

            // offset the position by the padding and the fitted area's location
            Point innerLoc = new Point(-(cursorPadding - cursorMoveableLocation.X) - cursorDrawingRectCursorBounds.X,
                -(cursorMoveInnerPadding - cursorMoveableLocation.Y) - cursorDrawingRectCursorBounds.Y);

            // update the locations
            return innerLoc;
        }
    }

}
