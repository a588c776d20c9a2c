/*
 * Builds a photo mosaic on a checkerboard of row and column slots, with tiles shaped as hexagons,
 * rotated hexagons, circles or diamonds. The grid is sized by growing one count (columns when the
 * mosaic is narrow for its shape, rows otherwise) and fitting the other to the mosaic, until the
 * cell count reaches a target. Generation renders the main picture and orders positions by edge
 * strength, then in outward rings. It computes one colour palette per position and one per tile
 * picture. It then gives each position the closest picture that no nearby position already holds,
 * and can replace repeated pictures with unused ones. Drawing, hit testing, drag-to-swap and crop
 * editing all read the MosaicCells, CellPalettes and ImagePalettes dictionaries that generation
 * fills.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Collections.Generic;

namespace Mosaic
{

    /// <summary>
    /// Lays tiles on a checkerboard of rows and columns: a slot is a cell only where row and column
    /// share parity, so hexagons, circles and diamonds interlock. Positions run two beyond each
    /// edge, from -2 to count + 1, to hold tiles cut by the border. MosaicCells, CellPalettes
    /// and ListedCells are keyed by ToCellKey.
    /// </summary>
    class MosaicGenerator : MosaicEffectBase
    {

        /// <summary>
        /// Cell target used when RecalculateLayout does not keep the current count: 90 × 60 = 5400
        /// cells, excluding border positions.
        /// </summary>
        public const int DefaultCellTarget = 90 * 60;
        /// <summary>
        /// Starting row and column count for a fresh grid. ShrinkGrid also rebuilds the non-driving
        /// count from this value and refuses to go below it.
        /// </summary>
        public const int InitialGridSize = 8;

        /// <summary>
        /// Every geometry switch in this class branches on this value, so changing it without
        /// calling RecalculateLayout leaves counts sized for the old shape.
        /// </summary>
        public TileShape Shape;

        /// <summary>
        /// A new generator starts as a hexagon mosaic and sizes its grid at once, so MosaicWidth
        /// and MosaicHeight must already hold usable values when the base part is built.
        /// </summary>
        public MosaicGenerator()
        {
            this.LayoutType = "hexagon";
            this.Shape = TileShape.Hexagon;
            // false makes the grid grow toward DefaultCellTarget rather than toward a previous
            // cell count, which would be zero here.
            this.RecalculateLayout(false);
        }

        /// <summary>
        /// Maps the tile shape to the crop window's mode, so a cropped picture shows the same
        /// outline as its tile. Shapes without a branch get CropAspectMode.None.
        /// </summary>
        public CropAspectMode GetCropMode()
        {
            CropAspectMode mode = CropAspectMode.None;
            if (this.Shape == TileShape.Hexagon)
            {
                mode = CropAspectMode.Hexagon;
            }
            else if (this.Shape == TileShape.RotatedHexagon)
            {
                mode = CropAspectMode.RotatedHexagon;
            }
            else if (this.Shape == TileShape.Circle)
            {
                mode = CropAspectMode.Circle;
            }
            else if (this.Shape == TileShape.Diamond)
            {
                mode = CropAspectMode.Diamond;
            }
            return mode;
        }

        /// <summary>
        /// Width-to-height ratio of one tile picture, used for the crop window in OpenPreview.
        /// ComputeColorPalette repeats this same table inline, so a change here must be made there
        /// too.
        /// </summary>
        public double GetAspectRatio()
        {
            double ratio = 1;
            if (this.Shape == TileShape.Hexagon)
            {
                // About 1.155, so a hexagon tile is wider than tall. RotatedHexagon below uses the
                // reciprocal, about 0.866.
                ratio = 2 / Math.Sqrt(3);//width/height is 2:sqrt(3)
            }
            else if (this.Shape == TileShape.Circle || this.Shape == TileShape.Diamond)
            {
                ratio = 1;
            }
            else if (this.Shape == TileShape.RotatedHexagon)
            {
                ratio = Math.Sqrt(3) / 2;
            }
            else if (this.Shape == TileShape.CircledHexagon)
            {
                throw new Exception("Needs implementation");
            }
            return ratio;
        }

        /// <summary>
        /// Counts only full cells, not the border positions that also receive tiles.
        /// </summary>
        public override int GetCellCount()
        {
            return CountCells();
        }

        /// <summary>
        /// Decides which count drives the layout. True means columns set the cell size from the
        /// width and rows are fitted to the height; false means the reverse. For Hexagon and Circle
        /// the limit is 7 / (3√3) ≈ 1.347: a 1000 × 800 mosaic has ratio 1.25 and uses column
        /// layout, while 1600 × 800 (ratio 2) uses row layout.
        /// </summary>
        public bool IsColumnLayout()
        {
            bool result = false;
            if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle)
            {
                result = (((double)this.MosaicWidth) * 1) / ((double)this.MosaicHeight) < 7 / (3 * Math.Sqrt(3));
            }
            else if (this.Shape == TileShape.RotatedHexagon)
            {
                // Limit ≈ 0.742, the reciprocal of the hexagon limit, since the rotated tile turns
                // the grid by a quarter turn.
                result = (((double)this.MosaicWidth) * 1) / ((double)this.MosaicHeight) < (3 * Math.Sqrt(3) / 7);
            }
            else if (this.Shape == TileShape.Diamond)
            {
                // Diamonds are square, so the mosaic's own squareness decides.
                result = ((double)this.MosaicWidth) * 1 / ((double)this.MosaicHeight) < 1;
            }
            else if (this.Shape == TileShape.CircledHexagon)
            {
                result = ((double)this.MosaicWidth) * 1 / ((double)this.MosaicHeight) < 2 / Math.Sqrt(3);
            }
            return result;
        }

        /// <summary>
        /// Returns the tile size for a drawing area of the given size. It is 0 until the grid has
        /// counts, which happens before the first GrowGrid. Callers pass either the mosaic size or
        /// a render or bitmap size, and the result scales with it.
        /// </summary>
        public double GetCellSize(double width, double height)
        {
            double size = 0;
            if (this.RowCount != 0 && this.ColumnCount != 0)
            {
                // The same driving count GrowGrid grew is used here, so the size fills that
                // dimension exactly and the other dimension holds at least as much as its fitted
                // count needs.
                if (this.IsColumnLayout())
                {
                    size = this.ComputeCellWidth(width, this.ColumnCount);
                }
                else
                {
                    size = this.ComputeCellHeight(height, this.RowCount);
                }
            }
            return size;
        }

        /// <summary>
        /// Inverse of GetGridWidth for each shape: it solves width = GetGridWidth(columns, size)
        /// for size. For Hexagon and Circle, width 1000 and 8 columns give 1000 / (12 + 0.5) = 80,
        /// and GetGridWidth(8, 80) gives 80 × 12.5 = 1000 again. Shapes without a branch return 0.
        /// </summary>
        public double ComputeCellWidth(double width, int columns)
        {
            double size = 0.0;
            if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle)
            {
                // Each column adds 1.5 × size and the outer half tiles add 0.5 × size more.
                size = width * 1 / (1.5 * columns + 0.5);
            }
            else if (this.Shape == TileShape.RotatedHexagon)
            {
                size = (width * 2) / (Math.Sqrt(3) * (columns + 1));
            }
            else if (this.Shape == TileShape.Diamond)
            {
                size = (width * Math.Sqrt(2)) / (columns + 1);
            }
            else if (this.Shape == TileShape.CircledHexagon)
            {
                size = (width * 2) / (columns + 1);
            }
            return size;
        }

        /// <summary>
        /// Inverse of GetGridHeight for each shape. For Hexagon and Circle, height 800 and 12 rows
        /// give 1600 / (√3 × 13) ≈ 71.06, and GetGridHeight(12, 71.06) returns 800.
        /// </summary>
        public double ComputeCellHeight(double height, int rows)
        {
            double size = 0.0;
            if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle)
            {
                // Each row is half a hexagon height (√3 / 2 × size), plus one more half for the
                // outer tiles.
                size = 2 * height / (Math.Sqrt(3) * (1 + rows));
            }
            else if (this.Shape == TileShape.RotatedHexagon)
            {
                // Rows of rotated hexagons advance by 1.5 × size, with half a size more at the
                // ends: height = size / 2 × (3 × rows + 1).
                size = (height * 2) / ((3 * rows + 1));
            }
            else if (this.Shape == TileShape.Diamond)
            {
                size = (height * Math.Sqrt(2)) / (rows + 1);
            }
            else if (this.Shape == TileShape.CircledHexagon)
            {
                size = (height * 2) / (Math.Sqrt(3) * rows);
            }
            return size;
        }

        /// <summary>
        /// Inset between tiles: the grid size scaled by CellSpacing, and by a further 0.7 for
        /// CircledHexagon.
        /// </summary>
        public double GetSpacingInset(double width, double height)
        {
            // Scales with the tile size, so the gap keeps the same proportion at any render size.
            // It is 0 when the grid has no counts.
            double inset = this.GetCellSize(width, height) * this.CellSpacing;
            if (this.Shape == TileShape.CircledHexagon)
            {
                inset = 0.7 * inset;//for hexagon with circumference
            }
            return inset;
        }

        /// <summary>
        /// Height spanned by rowCount rows, used in column layout. It grows with rowCount when
        /// cellSize is positive, which is what ends the row loops in GrowGrid and ShrinkGrid.
        /// </summary>
        public static double GetGridHeight(int rowCount, double cellSize, TileShape shape)
        {
            double height = 0.0;
            if (shape == TileShape.Hexagon || shape == TileShape.Circle)
            {
                height = cellSize * Math.Sqrt(3) / 2 * (1 + rowCount);
            }
            else if (shape == TileShape.RotatedHexagon)
            {
                height = cellSize * 1 / 2 * (1 + 3 * rowCount);
            }
            else if (shape == TileShape.Diamond)
            {
                height = cellSize * 1 / 2 * Math.Sqrt(2) * (1 + rowCount);
            }
            else if (shape == TileShape.CircledHexagon)
            {
                height = cellSize * Math.Sqrt(3) / 2 * rowCount;
            }
            return height;
        }

        /// <summary>
        /// Width spanned by columnCount columns, used in row layout. The same rule about a
        /// positive cellSize applies.
        /// </summary>
        public static double GetGridWidth(int columnCount, double cellSize, TileShape shape)
        {
            double width = 0.0;
            if (shape == TileShape.Hexagon || shape == TileShape.Circle)
            {
                width = cellSize * (0.5 + 1.5 * columnCount);
            }
            else if (shape == TileShape.RotatedHexagon)
            {
                width = cellSize * Math.Sqrt(3)/2*(1+columnCount);
            }
            else if (shape == TileShape.Diamond)
            {
                width = cellSize * 1 / 2 * Math.Sqrt(2) * (1 + columnCount);
            }
            else if (shape == TileShape.CircledHexagon)
            {
                width = cellSize * 0.5 * (1 + columnCount);
            }
            return width;
        }

        /// <summary>
        /// Resets both counts and regrows from InitialGridSize until the cell count reaches the
        /// target. With keepCellCount the target is the current count, so a change of shape or size
        /// keeps roughly as many cells. Because GrowGrid steps one row or column at a time, the
        /// result can overshoot the target by up to one row or column of cells.
        /// </summary>
        public override void RecalculateLayout(bool keepCellCount)
        {
            int target = MosaicGenerator.DefaultCellTarget;
            if (keepCellCount)
            {
                // Read before the counts are zeroed below. After zeroing, CountCells would return
                // 0.
                target = this.CountCells();
            }
            // Zero counts make the first GrowGrid jump straight to an 8 × 8 grid.
            this.RowCount = 0;
            this.ColumnCount = 0;
            // Each GrowGrid adds a row or column to a grid of at least 8 × 8, and any such row or
            // column holds cells under the parity rule, so the count rises and the loop ends.
            while (this.CountCells() < target)
            {
                this.GrowGrid();
            }
        }

        /// <summary>
        /// Adds one to the driving count, recomputes the tile size from it, and then adds to the
        /// other count while one more still fits. Example, Hexagon on 1000 × 800 (column layout): 8
        /// columns give size 80. GetGridHeight(9, 80) ≈ 692.8 and GetGridHeight(10, 80) ≈ 762.1 are
        /// under 800, so rows rise to 10, and GetGridHeight(11, 80) ≈ 831.4 stops the loop. The 10
        /// × 8 grid holds 40 cells.
        /// </summary>
        public void GrowGrid()
        {
            double cellSize;
            if (this.IsColumnLayout())
            {
                // A zero column count means a fresh grid from RecalculateLayout, so both counts
                // are set at once.
                if (this.ColumnCount == 0)
                {
                    this.ColumnCount = InitialGridSize;
                    this.RowCount = InitialGridSize;
                }
                else
                {
                    ++this.ColumnCount;
                }
                // Uses the counts just set, so the size follows the new column count before rows
                // are fitted.
                cellSize = this.GetCellSize(this.MosaicWidth, this.MosaicHeight);
                // The loop only adds rows, starting from the current RowCount. Its bound depends
                // on cellSize being positive, as GetGridHeight notes.
                while (MosaicGenerator.GetGridHeight(this.RowCount + 1, cellSize, this.Shape) < this.MosaicHeight)
                {
                    ++this.RowCount;
                }
            }
            else
            {
                // Row layout mirrors the branch above: rows drive and columns are fitted to the
                // width.
                if (this.RowCount == 0)
                {
                    this.RowCount = InitialGridSize;
                    this.ColumnCount = InitialGridSize;
                }
                else
                {
                    ++this.RowCount;
                }
                cellSize = this.GetCellSize(this.MosaicWidth, this.MosaicHeight);
                while (MosaicGenerator.GetGridWidth(this.ColumnCount + 1, cellSize, this.Shape) < this.MosaicWidth)
                {
                    ++this.ColumnCount;
                }
            }
            this.ResetMosaic();
        }

        /// <summary>
        /// Inverse step of GrowGrid. It drops the driving count by one, rebuilds the other count
        /// from InitialGridSize, and grows it to fit the now larger tile. Example, Hexagon on 1000
        /// × 800 with 9 columns: columns become 8, the tile width becomes 80, and rows regrow from
        /// 8 to 10, undoing one GrowGrid. Nothing changes unless both counts exceed 8.
        /// </summary>
        public void ShrinkGrid()
        {
            if (this.RowCount > InitialGridSize && this.ColumnCount > InitialGridSize)
            {
                // Both start at the minimum. The branch below overwrites the driving one, and the
                // fitted one is regrown from 8 rather than cut back from its current value.
                int rows = InitialGridSize;
                int columns = InitialGridSize;
                if (this.IsColumnLayout())
                {
                    columns = this.ColumnCount;
                    columns--;
                    // The width comes from the reduced column count, not from GetCellSize, because
                    // ColumnCount is not yet updated.
                    double cellWidth = this.ComputeCellWidth(this.MosaicWidth, columns);
                    while (MosaicGenerator.GetGridHeight(rows + 1, cellWidth, this.Shape) < this.MosaicHeight)
                    {
                        ++rows;
                    }
                }
                else
                {
                    rows = this.RowCount;
                    rows--;
                    double cellHeight = this.ComputeCellHeight(this.MosaicHeight, rows);
                    while (MosaicGenerator.GetGridWidth(columns + 1, cellHeight, this.Shape) < this.MosaicWidth)
                    {
                        ++columns;
                    }
                }
                // Both counts are written together only after fitting, so the IsColumnLayout
                // result used above stays tied to the old counts.
                this.RowCount = rows;
                this.ColumnCount = columns;
                this.ResetMosaic();
            }
        }

        /// <summary>
        /// Counts cells plus border positions over the slot range −2 to count + 1. GenerateMosaic
        /// uses it to cap how many pictures it demands. IsPosition may build tile bounds for corner
        /// slots, so this costs more than CountCells.
        /// </summary>
        public int CountAllPositions()
        {
            int count = 0;
            for (int row = -2; row <= this.RowCount + 1; row++)
            {
                for (int column = -2; column <= this.ColumnCount + 1; column++)
                {
                    if (this.IsPosition(row, column))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public int CountCells()
        {
            return this.CountCellsInGrid(this.RowCount, this.ColumnCount);
        }

        /// <summary>
        /// Zero in either count gives 0. Otherwise the cells are counted slot by slot. An 8 × 8
        /// grid gives 32, and 8 rows by 9 columns give 4 even rows × 5 even columns + 4 odd rows ×
        /// 4 odd columns = 36.
        /// </summary>
        public int CountCellsInGrid(int rows, int columns)
        {
            int result;
            if (rows == 0 || columns == 0)
            {
                result = 0;
            }
            else
            {
                int count = 0;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        if (this.IsCell(i, j))
                        {
                            count++;
                        }
                    }
                }
                result = count;
            }
            return result;
        }

        /// <summary>
        /// True only for an in-grid slot whose row and column are both even or both odd. For
        /// CircledHexagon every in-grid slot counts, and other shapes give false.
        /// </summary>
        private bool IsCell(int row, int column)
        {
            bool result;
            if (row < 0 || row >= this.RowCount || column < 0 || column >= this.ColumnCount)
            {
                result = false;
            }
            else if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.RotatedHexagon || this.Shape == TileShape.Circle || this.Shape == TileShape.Diamond)
            {
                // The range test above keeps row and column non-negative here, so the absolute
                // value only matters in the copy of this test inside IsPosition.
                bool rowEven = Math.Abs(row % 2) == 0;
                bool columnEven = Math.Abs(column % 2) == 0;
                result = ((rowEven && columnEven) || (!rowEven && !columnEven));
            }
            else
            {
                result = (this.Shape == TileShape.CircledHexagon);
            }
            return result;
        }

        /// <summary>
        /// Accepts three kinds of slot. Cells come first. Then come parity-matching slots in the
        /// strips just outside the grid: rows −1 and RowCount within the column range, or columns
        /// −1 and ColumnCount within the row range. Last come other parity-matching slots in the
        /// two-slot margin whose tile bounds overlap the mosaic with positive area. Row −2 and
        /// column −2 can only pass the last test. For example, row −1 and column 1 pass the strip
        /// test, while row −1 and column −1 need the geometric test.
        /// </summary>
        private bool IsPosition(int row, int column)
        {
            bool result;
            if (this.IsCell(row, column))
            {
                result = true;
                return result;
            }
            // Slots beyond two past any edge are never positions. This bounds every loop that
            // scans −2 to count + 1.
            if (row < -2 || row >= this.RowCount + 2 || column < -2 || column >= this.ColumnCount + 2)
            {
                result = false;
                return result;
            }
            if (this.Shape == TileShape.CircledHexagon)
            {
                throw new Exception("Needs Implementation");
            }
            if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.RotatedHexagon || this.Shape == TileShape.Circle || this.Shape == TileShape.Diamond)
            {
                // Math.Abs matters here because a negative index gives a negative remainder in C#:
                // −1 % 2 is −1.
                bool rowEven = Math.Abs(row % 2) == 0;
                bool columnEven = Math.Abs(column % 2) == 0;
                if ((rowEven && columnEven) || (!rowEven && !columnEven))
                {
                    // Top and bottom strip: these tiles are cut by the mosaic edge but always
                    // overlap it, so no geometry is needed.
                    if (row >= -1 && row <= this.RowCount && column >= 0 && column < this.ColumnCount)
                    {
                        result = true;
                        return result;
                    }
                    if (column >= -1 && column <= this.ColumnCount && row >= 0 && row < this.RowCount)
                    {
                        result = true;
                        return result;
                    }
                    // Sized from the mosaic's own dimensions, so the answer does not depend on the
                    // render size.
                    double cellSize = this.GetCellSize((double)this.MosaicWidth, (double)this.MosaicHeight);
                    Rect rect = TilePattern.GetBounds(cellSize, (double)this.MosaicWidth, (double)this.MosaicHeight, this.RowCount, this.ColumnCount, row, column, this.Shape);
                    rect.Intersect(new Rect(0.0, 0.0, (double)this.MosaicWidth, (double)this.MosaicHeight));
                    // The area test drops slots that only touch the mosaic along an edge or at a
                    // corner. A slot that misses it leaves Rect.Empty, whose infinite sides would
                    // pass the test.
                    if (!rect.IsEmpty && rect.Width * rect.Height > 0.00000001)
                    {
                        result = true;
                        return result;
                    }
                }
            }
            result = false;
            return result;
        }

        /// <summary>
        /// Any slot that is not a cell, out-of-range slots included. GenerateMosaic uses it to
        /// leave edge tiles out when counting which pictures are used.
        /// </summary>
        private bool IsBorderPosition(int row, int column)
        {
            return !this.IsCell(row, column);
        }

        /// <summary>
        /// Returns the key of the first position, in row-major order, whose inset tile shape
        /// contains the point. The key is always non-negative. It returns −1 when nothing is hit,
        /// when there are no cells, or while NeedsGeneration is set. The shape uses the same
        /// spacing inset as DrawTiles, so a click in the gap between tiles misses.
        /// </summary>
        public override int HitTest(Point point, double width, double height)
        {
            // Corner radius and extra inset stay zero to match the geometry DrawTiles draws.
            double cornerRadius = 0.0;
            double spacingInset = this.GetSpacingInset(width, height);
            double inset = 0.0;
            double cellSize = this.GetCellSize(width, height);
            int result;
            if (this.MosaicCells.Count > 0 && !this.NeedsGeneration)
            {
                for (int i = -2; i <= this.RowCount + 1; i++)
                {
                    for (int j = -2; j <= this.ColumnCount + 1; j++)
                    {
                        if (this.IsPosition(i, j))
                        {
                            int key = MosaicGenerator.ToCellKey(i, j);
                            if (this.MosaicCells.ContainsKey(key))
                            {
                                // Safe as a cast because CreateCell and GenerateMosaic only store
                                // TilePattern objects.
                                TilePattern tile = (TilePattern)this.MosaicCells[key];
                                // Tiles without a picture cannot be hit, so clicks on them fall
                                // through to a later position or to −1.
                                if (tile != null && !tile.HasNoPath())
                                {
                                    Geometry geometry = TilePattern.CreateShapeGeometry(spacingInset, inset, cellSize, cornerRadius, width, height, this.RowCount, this.ColumnCount, i, j, this.Shape);
                                    if (geometry.FillContains(point))
                                    {
                                        result = key;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            result = -1;
            return result;
        }

        /// <summary>
        /// The base values are written first, then the shape is added as an int. Dictionary.Add
        /// throws if the key is already in the dictionary passed in.
        /// </summary>
        public override Dictionary<object, object> FillSaveData(Dictionary<object, object> data, bool excludeSelection)
        {
            base.FillSaveData(data, excludeSelection);
            data.Add("hxexsh", (int)Shape);
            return data;
        }

        /// <summary>
        /// The shape is read last so it overrides anything the base loader set. Data without the
        /// shape key falls back to Hexagon, or to Circle when the boolean under the other key is
        /// true.
        /// </summary>
        public override void LoadSaveData(Dictionary<object, object> data)
        {
            base.LoadSaveData(data);
            bool isCircle = false;
            if (data.ContainsKey("hexcirc"))
            {
                isCircle = ((bool)data["hexcirc"]);
            }
            if (data.ContainsKey("hxexsh"))
            {
                // Unboxes a long first and then narrows it. Unboxing a boxed long straight to int
                // would throw, so the loaded data is taken to box whole numbers as long.
                Shape = (TileShape)(int)((long)data["hxexsh"]);
            }
            else
            {
                this.Shape = TileShape.Hexagon;
                if (isCircle)
                {
                    this.Shape = TileShape.Circle;
                }
            }
        }

        /// <summary>
        /// Every cell is a TilePattern, which keeps the casts in HitTest, DrawTiles and the mouse
        /// handlers valid.
        /// </summary>
        public override PageSettings CreateCell()
        {
            return new TilePattern();
        }

        /// <summary>
        /// Shifts both indices by 2 so the lowest slot −2, −2 maps to key 0 and every key is
        /// non-negative. Row 0, column 0 maps to 2 × MaxPixelCount + 2. Decoding with GetRowFromKey
        /// and GetColumnFromKey only round-trips while ColumnCount + 3 stays below MaxPixelCount.
        /// </summary>
        private static int ToCellKey(int row, int column)
        {
            return (row + 2) * MaxPixelCount + (column + 2);
        }

        /// <summary>
        /// Integer division inverts ToCellKey because both shifted parts are non-negative.
        /// </summary>
        private static int GetRowFromKey(int key)
        {
            return key / MaxPixelCount - 2;
        }

        private static int GetColumnFromKey(int key)
        {
            return key % MaxPixelCount - 2;
        }

        /// <summary>
        /// Preview-only outline of every position, border positions included, drawn with a
        /// one-pixel pen in a colour that contrasts with the background. It uses the plain tile
        /// geometry without the spacing inset, so outlines sit on the full tile edges.
        /// </summary>
        public override void DrawGridLines(ContainerVisual container, double width, double height, bool isExport)
        {
            if (!isExport)
            {
                double cellSize = this.GetCellSize(width, height);
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    Color color = GeometryHelpers.GetContrastColor(this.BackgroundColor);
                    Pen pen = new Pen(new SolidColorBrush(color), 1.0);
                    for (int i = -2; i <= this.RowCount + 1; i++)
                    {
                        for (int j = -2; j <= this.ColumnCount + 1; j++)
                        {
                            if (this.IsPosition(i, j))
                            {
                                Geometry geometry = TilePattern.CreateGeometry(cellSize, width, height, this.RowCount, this.ColumnCount, i, j, this.Shape);
                                drawingContext.DrawGeometry(null, pen, geometry);
                            }
                        }
                    }
                }

                container.Children.Add(drawingVisual);
            }
        }

        /// <summary>
        /// Draws every tile with a picture in one visual. First it groups keys by picture path,
        /// then draws group by group, so tiles sharing a picture are drawn one after another. Each
        /// visible tile is clipped to its inset shape, its picture is drawn through a translate or
        /// a mirror transform, and then a colour overlay is laid inside the same clip. In the
        /// preview the selected tile is outlined, and while dragging a faded copy follows the
        /// mouse.
        /// </summary>
        public override void DrawTiles(ContainerVisual container, double width, double height, double visibleTop, double visibleHeight, bool isExport, BackgroundWorker worker, double progressStart, double progressRange)
        {
            // Returns without adding a visual, so the container gets no tile layer when nothing
            // has been generated.
            if (this.MosaicCells.Count == 0)
            {
                return;
            }
            // Stays the zero-sized default rect at the origin unless the selected tile is drawn in
            // this pass, and the drag preview below builds on it.
            Rect selectedRect = default(Rect);
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                double cornerRadius = 0.0;
                double spacingInset = this.GetSpacingInset(width, height);
                double inset = 0.0;
                double opacity = 1.0;
                double cellSize = this.GetCellSize(width, height);
                if (this.MosaicCells.Count > 0 && !this.NeedsGeneration)
                {
                    // Grouping only changes draw order; every tile is still clipped to its own
                    // shape, so overlapping order does not matter.
                    Dictionary<string, List<int>> cellsByImage = new Dictionary<string, List<int>>();
                    for (int i = -2; i <= this.RowCount + 1; i++)
                    {
                        for (int j = -2; j <= this.ColumnCount + 1; j++)
                        {
                            if (this.IsPosition(i, j))
                            {
                                int key = MosaicGenerator.ToCellKey(i, j);
                                if (this.MosaicCells.ContainsKey(key))
                                {
                                    PageSettings cell = this.MosaicCells[key];
                                    if (cell != null && !cell.HasNoPath())
                                    {
                                        if (!cellsByImage.ContainsKey(cell.PagePath))
                                        {
                                            cellsByImage[cell.PagePath] = new List<int>();
                                        }
                                        cellsByImage[cell.PagePath].Add(key);
                                    }
                                }
                            }
                        }
                    }
                    // Counts tiles across all groups and is used only to pace export progress.
                    int drawnCount = 0;
                    foreach (KeyValuePair<string, List<int>> current in cellsByImage)
                    {
                        List<int> keys = current.Value;
                        using (List<int>.Enumerator enumerator = keys.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                int key = enumerator.Current;
                                drawnCount++;
                                if (worker != null && isExport)
                                {
                                    // Reports about once per 1 % of cells: with 5000 cells the
                                    // step is 1 + 50 = 51 tiles.
                                    if (drawnCount % (1 + this.MosaicCells.Count / 100) == 0)
                                    {
                                        // Maps the fraction drawn into the caller's progress
                                        // window, from progressStart to progressStart +
                                        // progressRange.
                                        worker.ReportProgress((int)(progressStart + progressRange * (1.0 * drawnCount / (double)this.MosaicCells.Count)));
                                    }
                                }
                                int row = MosaicGenerator.GetRowFromKey(key);
                                int column = MosaicGenerator.GetColumnFromKey(key);
                                TilePattern tile = (TilePattern)this.MosaicCells[key];
                                Rect tileRect = TilePattern.GetInsetBounds(spacingInset, inset, cellSize, width, height, this.RowCount, this.ColumnCount, row, column, this.Shape);
                                // Only the vertical band is tested, with one pixel of slack on
                                // each side. A tile outside the band is skipped whatever its
                                // horizontal position.
                                if (tileRect.Y + tileRect.Height >= visibleTop - 1.0 && tileRect.Y <= visibleTop + visibleHeight + 1.0 && !tile.HasNoPath())
                                {
                                    // Built in mosaic coordinates and reused for the clip and for
                                    // the selection outline below.
                                    Geometry geometry = TilePattern.CreateShapeGeometry(spacingInset, inset, cellSize, cornerRadius, width, height, this.RowCount, this.ColumnCount, row, column, this.Shape);
                                    TransformGroup transformGroup = new TransformGroup();
                                    if (tile.IsMirrored)
                                    {
                                        // The matrix maps local x to (X + Width) − x. Local 0
                                        // lands on the tile's right edge and local Width on its
                                        // left edge, so the picture drawn into the local rect
                                        // shows flipped inside the same tileRect.
                                        transformGroup.Children.Add(new MatrixTransform(-1.0, 0.0, 0.0, 1.0, tileRect.X + tileRect.Width, tileRect.Y));
                                    }
                                    else
                                    {
                                        transformGroup.Children.Add(new TranslateTransform(tileRect.X, tileRect.Y));
                                    }
                                    // The clip is pushed before the transform, so it stays in
                                    // mosaic coordinates while the picture is drawn in tile-local
                                    // ones.
                                    drawingContext.PushClip(geometry);
                                    drawingContext.PushTransform(transformGroup);
                                    ImageCropRegion crop = null;
                                    if (this.ImageCrops.ContainsKey(tile.PagePath))
                                    {
                                        crop = this.ImageCrops[tile.PagePath];
                                    }
                                    // The picture fills a local rect of the tile's size starting
                                    // at 0, 0, and the transform places it. The last argument is 0
                                    // here because both radius and inset are 0.
                                    this.DrawMainImage(drawingContext, tile.PagePath, isExport, false, new Rect(0.0, 0.0, tileRect.Width, tileRect.Height), crop, opacity, cornerRadius - inset);
                                    // Pops only the transform. The overlay below uses tileRect in
                                    // mosaic coordinates and is still clipped to the tile shape.
                                    drawingContext.Pop();
                                    if (tile.PaletteDistances != null)
                                    {
                                        ColorPalette cellPalette = this.CellPalettes[key];
                                        // The tint grows with the tile's mismatch, its first
                                        // palette distance, and is capped at ThumbnailRatio.
                                        // Example: CellColorization 0.5 and PaletteDistances[0] /
                                        // ScaleConstant = 0.1 give 4 × 0.5 × 0.1 = 0.2, an alpha
                                        // byte of 51 if the cap is higher.
                                        double overlay = 4.0 * this.CellColorization * (tile.PaletteDistances[0] / ScaleConstant);
                                        if (overlay > ThumbnailRatio)
                                        {
                                            overlay = ThumbnailRatio;
                                        }
                                        // The tint colour is the position's average colour. Its
                                        // components are averages of byte / 256, so each is below
                                        // 1 and fits a byte after scaling.
                                        drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb((byte)(255.0 * overlay), (byte)(255.0 * cellPalette.Red), (byte)(255.0 * cellPalette.Green), (byte)(255.0 * cellPalette.Blue))), null, tileRect);
                                    }
                                    // Pops the clip, so the selection outline below is not cut by
                                    // the tile shape.
                                    drawingContext.Pop();
                                    //begin preview selected tile highlight
                                    if (!isExport && this.SelectedCellIndex == key)
                                    {
                                        selectedRect = tileRect;
                                        drawingContext.DrawGeometry(null, new Pen(Brushes.White, 2.5), geometry);
                                        drawingContext.DrawGeometry(null, new Pen(Brushes.Blue, 1.5), geometry);
                                    }
                                    //end preview selected tile highlight
                                }
                            }
                        }
                    }
                }
            }
            // After an export render, shared render resources are released once all tiles are
            // drawn.
            if (isExport)
            {
                GeometryHelpers.ReleaseRenderResources();
            }
            // The tile layer is added before the drag preview, so the preview sits on top.
            container.Children.Add(drawingVisual);
            //begin show selected tile preview
            if (this.SelectedCellIndex >= 0 && !isExport)
            {
                TilePattern tile = (TilePattern)this.MosaicCells[this.SelectedCellIndex];
                // The preview shows only when dragging a whole tile, not while moving or resizing
                // the picture inside it.
                if (this.IsDragging && this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage && !tile.HasNoPath())
                {
                    // Offsets the selected tile's drawn rect by the mouse movement since the
                    // press. If the tile was outside the visible band, the rect is zero-sized and
                    // starts at the drag offset.
                    Rect dragRect = new Rect(selectedRect.X + (this.CurrentMousePoint.X - this.MouseDownPoint.X), selectedRect.Y + (this.CurrentMousePoint.Y - this.MouseDownPoint.Y), selectedRect.Width, selectedRect.Height);
                    ImageCropRegion crop = null;
                    if (this.ImageCrops.ContainsKey(tile.PagePath))
                    {
                        crop = this.ImageCrops[tile.PagePath];
                    }
                    // Drawn as its own visual at 0.7 opacity, outside the tile clip, so the faded
                    // copy can float over other tiles.
                    this.DrawMainImageToVisualWithOpacity(container, tile.PagePath, isExport, false, dragRect, crop, 0.7);
                }
            }
            //end show selected tile preview
        }

        /// <summary>
        /// These shapes produce no picture arrangement, so a fixed message is returned instead.
        /// </summary>
        public override string ExportArrangement()
        {
            return "//You can export a picture arrangement for mosaics with Rectangular tiles only. You can't export a picture arrangement for mosaics with Hexagonal or Circular tiles.";
        }

        /// <summary>
        /// Number of tiles strictly between two positions along the shape's adjacency: neighbours
        /// give 0, a position with itself gives −1, and −1 is also returned when either slot is not
        /// a position. Hexagon example: (r + 2, c) gives 2 / 2 − 1 = 0, (r + 4, c) gives 1, and (r,
        /// c + 2), reached by two diagonal steps, gives 2 − 1 = 1.
        /// </summary>
        private int GetCellDistance(int row1, int column1, int row2, int column2)
        {
            int result = -1;
            if (this.IsPosition(row1, column1) && this.IsPosition(row2, column2))
            {
                int rowDistance = Math.Abs(row1 - row2);
                int columnDistance = Math.Abs(column1 - column2);
                if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle)
                {
                    if (rowDistance >= columnDistance)
                    {
                        // Integer division: for rowDistance 3 and columnDistance 1 the result is 4
                        // / 2 − 1 = 1.
                        result = (rowDistance + columnDistance) / 2 - 1;
                    }
                    else
                    {
                        result = columnDistance - 1;
                    }
                }
                else if (this.Shape == TileShape.RotatedHexagon)
                {
                    // The rotated grid swaps the roles of rows and columns, matching the
                    // RotatedHexagon neighbour list in AnalyseBackgroundImage.
                    if (columnDistance >= rowDistance)
                    {
                        result = (rowDistance + columnDistance) / 2 - 1;
                    }
                    else
                    {
                        result = rowDistance - 1;
                    }
                }
                else if (this.Shape == TileShape.Diamond)
                {
                    // Diamonds use eight neighbours, so a diagonal step (1, 1) and a straight step
                    // (2, 0) both give distance 0.
                    result = (rowDistance + columnDistance) / 2 - 1;
                }
                else
                {
                    throw new Exception("Needs Implementation");
                }
            }
            return result;
        }

        /// <summary>
        /// True when no already-assigned position closer than DuplicateSpacing holds the same
        /// picture. Each tile step moves at most two slots along a coordinate, so a window of ±2 ×
        /// DuplicateSpacing covers every position within that many steps. With DuplicateSpacing 1
        /// only direct neighbours (distance 0) are checked, so the same picture may appear one tile
        /// apart. With 0 the window holds only the position itself, which is skipped, so the result
        /// is always true.
        /// </summary>
        private bool IsFarFromDuplicates(string imageName, int row, int column, Dictionary<int, string> assignments)
        {
            int firstRow = row - 2 * this.DuplicateSpacing;
            int firstColumn = column - 2 * this.DuplicateSpacing;
            int lastRow = row + 2 * this.DuplicateSpacing;
            int lastColumn = column + 2 * this.DuplicateSpacing;
            bool result = true;
            for (int i = firstRow; i <= lastRow; i++)
            {
                for (int j = firstColumn; j <= lastColumn; j++)
                {
                    if (this.IsPosition(i, j))
                    {
                        // The position being filled is skipped, so its own earlier assignment
                        // never blocks it.
                        if (i != row || j != column)
                        {
                            if (this.GetCellDistance(row, column, i, j) < this.DuplicateSpacing)
                            {
                                // Only positions filled earlier in the fill order can block,
                                // because assignments grows as the fill proceeds.
                                if (assignments.ContainsKey(MosaicGenerator.ToCellKey(i, j)))
                                {
                                    string assigned = assignments[MosaicGenerator.ToCellKey(i, j)];
                                    if (string.Equals(imageName, assigned))
                                    {
                                        result = false;
                                        return result;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gathers up to 100 pictures near the cell's luminance that pass the duplicate check. It
        /// starts at the index FindInsertIndex returns and walks outward, each step taking from
        /// whichever side's next picture is closer in luminance. Rejected pictures still use up a
        /// step. The list can come back short, or empty, when every nearby picture is blocked.
        /// </summary>
        private List<string> FindCandidateImages(List<string> sortedNames, double luminance, Dictionary<int, string> assignments, int row, int column)
        {
            int start = this.FindInsertIndex(luminance, sortedNames, 0, sortedNames.Count);
            // Caps the work per cell. The fill then scores only these candidates by full palette
            // distance.
            int maxCandidates = 100;
            List<string> candidates = new List<string>();
            string nearestName = sortedNames[start];
            if (this.IsFarFromDuplicates(nearestName, row, column, assignments))
            {
                candidates.Add(nearestName);
            }
            int lower = start - 1;
            int upper = start + 1;
            while (candidates.Count < maxCandidates)
            {
                // Both ends used up: every picture has been considered.
                if (lower < 0 && upper >= sortedNames.Count)
                {
                    break;
                }
                if (lower < 0)
                {
                    string upperName = sortedNames[upper];
                    if (this.IsFarFromDuplicates(upperName, row, column, assignments))
                    {
                        candidates.Add(upperName);
                    }
                    upper++;
                }
                else if (upper >= sortedNames.Count)
                {
                    string lowerName = sortedNames[lower];
                    if (this.IsFarFromDuplicates(lowerName, row, column, assignments))
                    {
                        candidates.Add(lowerName);
                    }
                    lower--;
                }
                else
                {
                    ColorPalette lowerPalette = this.ImagePalettes[sortedNames[lower]];
                    ColorPalette upperPalette = this.ImagePalettes[sortedNames[upper]];
                    // Ties go to the upper side.
                    if (Math.Abs(lowerPalette.Luminance() - luminance) < Math.Abs(upperPalette.Luminance() - luminance))
                    {
                        string lowerName = sortedNames[lower];
                        if (this.IsFarFromDuplicates(lowerName, row, column, assignments))
                        {
                            candidates.Add(lowerName);
                        }
                        lower--;
                    }
                    else
                    {
                        string upperName = sortedNames[upper];
                        if (this.IsFarFromDuplicates(upperName, row, column, assignments))
                        {
                            candidates.Add(upperName);
                        }
                        upper++;
                    }
                }
            }
            return candidates;
        }

        /// <summary>
        /// Returns null on success, or a dictionary with a title and a message under fixed keys
        /// when a precondition fails. On success the steps run in this order: analyse the main
        /// picture (fill order and cell palettes), analyse the tile pictures, fill positions in
        /// fill order, optionally replace repeats with unused pictures, then log the final usage.
        /// Progress runs 5, then 5–20 for edges, 20–30 for cell palettes, 30–40 for tile pictures,
        /// 40–90 for the fill and 90–100 for replacements.
        /// </summary>
        public override Dictionary<string, string> GenerateMosaic(BackgroundWorker worker)
        {
            Dictionary<string, string> result;
            if (this.BackgroundImage == null)
            {
                Dictionary<string, string> error = new Dictionary<string, string>();
                error["GENERATE_MOSAIC_ERROR_TITLE_KEY"] = "No Main Picture";
                error["GENERATE_MOSAIC_ERROR_MESSAGE_KEY"] = "Please add a Main Picture.";
                result = error;
                return result;
            }
            // Up to this many palette-nearest pictures per cell, and later nearest cells per
            // unused picture, go into the win-count contest.
            int candidateCount = 4;
            int requiredPictures = 0;
            if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle || this.Shape == TileShape.RotatedHexagon)
            {
                // Tile count within DuplicateSpacing steps of one tile on a six-neighbour grid:
                // 3D(D + 1) + 1, giving 7 for D = 1 and 19 for D = 2.
                requiredPictures = 3 * this.DuplicateSpacing * (this.DuplicateSpacing + 1) + 1;
            }
            else if (this.Shape == TileShape.Diamond)
            {
                // Eight-neighbour grid, so the neighbourhood is a square of side 2D + 1: 9 for D =
                // 1 and 25 for D = 2.
                requiredPictures = (2 * this.DuplicateSpacing + 1) * (2 * this.DuplicateSpacing + 1);
            }
            else if (this.Shape == TileShape.CircledHexagon)
            {
                throw new Exception("Needs Implementation");
            }
            int maxPositions = this.CountAllPositions();
            GeometryHelpers.Log("maxPossibleNumberOfPositionsToFill: " + maxPositions);
            // A small grid cannot demand more distinct pictures than it has positions.
            if (requiredPictures > maxPositions)
            {
                requiredPictures = maxPositions;
            }
            // ImageNames.Count counts every listed name, a repeated name included.
            if (this.ImageNames.Count < requiredPictures)
            {
                Dictionary<string, string> error = new Dictionary<string, string>();
                error["GENERATE_MOSAIC_ERROR_TITLE_KEY"] = "Add Tile Pictures or Reduce Duplicate Spacing.";
                error["GENERATE_MOSAIC_ERROR_MESSAGE_KEY"] = string.Concat(new object[]
                {
                    "Need atleast ",
                    requiredPictures,
                    " Tile Pictures for a Duplicate Spacing of ",
                    this.DuplicateSpacing,
                    ".\n\nYou have added ",
                    this.ImageNames.Count,
                    " Tile Pictures."
                });
                result = error;
            }
            else
            {
                // Only full cells count here, matching the use-all pass below, which also ignores
                // border positions.
                int cellCount = this.CountCells();
                // With UseAllPictures every tile picture must appear at least once, so there
                // must be at least one cell per picture.
                if (this.UseAllPictures && cellCount < this.ImageNames.Count)
                {
                    Dictionary<string, string> error = new Dictionary<string, string>();
                    error["GENERATE_MOSAIC_ERROR_TITLE_KEY"] = "Increase the number of cells.";
                    error["GENERATE_MOSAIC_ERROR_MESSAGE_KEY"] = string.Concat(new object[]
                    {
                        "Your mosaic has ",
                        cellCount,
                        " cells to fill, while you have added ",
                        this.ImageNames.Count,
                        " tile pictures.\n\nIf you're looking to use each tile picture at least once, please increase the number of cells."
                    });
                    result = error;
                }
                else
                {
                    // Clearing happens only after every check passes, so a failed precondition
                    // leaves the current mosaic untouched.
                    this.ClearSelection();
                    this.MosaicCells.Clear();
                    worker.ReportProgress(5);
                    // Must run before the fill: it builds FillOrder and CellPalettes, which the
                    // loop below reads.
                    this.AnalyseBackgroundImage(worker);
                    GeometryHelpers.CollectGarbage();
                    GeometryHelpers.Log("analyseBackgroundImage done");
                    // Rebuilds ImagePalettes from scratch, applying each picture's stored crop.
                    this.AnalyseLibraryImages(worker);
                    GeometryHelpers.CollectGarbage();
                    GeometryHelpers.Log("analyseLibraryImages done");
                    Dictionary<int, string> assignments = new Dictionary<int, string>(this.RowCount * this.ColumnCount);
                    // The order FindCandidateImages walks; FindInsertIndex searches this same
                    // list.
                    List<string> sortedNames = this.GetSortedImageNames();
                    // Cells are filled in FillOrder. Cells found at the highest edge
                    // threshold come first, then rings spreading outward. Earlier cells get first
                    // choice, and later cells must avoid their pictures within the spacing.
                    foreach (int key in this.FillOrder)
                    {
                        int row = MosaicGenerator.GetRowFromKey(key);
                        int column = MosaicGenerator.GetColumnFromKey(key);
                        // Indexed without a check, so every key in FillOrder needs a palette from
                        // AnalyseBackgroundImage.
                        ColorPalette cellPalette = this.CellPalettes[key];
                        List<string> candidates = this.FindCandidateImages(sortedNames, cellPalette.Luminance(), assignments, row, column);
                        List<string> bestCandidates = new List<string>();
                        HashSet<int> usedIndices = new HashSet<int>();
                        // Repeated selection: each round takes the unused candidate with the
                        // smallest DistanceTo, giving up to four in ascending distance. It stops
                        // early when all remaining candidates are taken or blocked.
                        while (bestCandidates.Count < candidateCount)
                        {
                            double bestDistance = 100000000.0;
                            int bestIndex = -1;
                            for (int j = 0; j < candidates.Count; j++)
                            {
                                if (!usedIndices.Contains(j) && this.IsFarFromDuplicates(candidates[j], row, column, assignments))
                                {
                                    double distance = this.ImagePalettes[candidates[j]].DistanceTo(cellPalette);
                                    if (distance < bestDistance)
                                    {
                                        bestDistance = distance;
                                        bestIndex = j;
                                    }
                                }
                            }
                            if (bestIndex == -1)
                            {
                                GeometryHelpers.Log("Breaking out of find possible images loop.");
                                break;
                            }
                            usedIndices.Add(bestIndex);
                            bestCandidates.Add(candidates[bestIndex]);
                        }
                        // The nearest candidate is the starting champion. Comparing it with itself
                        // yields no strict wins, so only another candidate, or its own mirrored
                        // palette, can replace it.
                        double[] bestScores = cellPalette.ComponentDistances(this.ImagePalettes[bestCandidates[0]]);
                        string bestName = bestCandidates[0];
                        bool mirrored = false;
                        // A challenger needs strictly lower scores than the champion on more than
                        // bestWins of components 1 to 4, so at least 3 of 4 at first. Each
                        // replacement raises the bar to its own win count: after a 3-win
                        // replacement, the next challenger must beat all four. Component 0 is not
                        // voted on; DrawTiles reads it for the tint.
                        int bestWins = 2;
                        foreach (string name in bestCandidates)
                        {
                            // With AllowCellMirroring each name is also tried with its palette permuted. A
                            // win with the permuted palette marks the tile mirrored, and DrawTiles
                            // then shows it flipped.
                            for (int i = 0; i < (this.AllowCellMirroring ? 2 : 1); i++)
                            {
                                ColorPalette imagePalette = this.ImagePalettes[name];
                                if (i == 1)
                                {
                                    imagePalette = imagePalette.Permuted();
                                }
                                // Scores compare the cell's palette with the picture's, the same
                                // order RefreshCellScore uses when it recomputes a moved tile.
                                double[] scores = cellPalette.ComponentDistances(imagePalette);
                                int wins = 0;
                                for (int k = 1; k < 5; k++)
                                {
                                    if (scores[k] < bestScores[k])
                                    {
                                        wins++;
                                    }
                                }
                                if (wins > bestWins)
                                {
                                    bestScores = scores;
                                    bestName = name;
                                    mirrored = (i == 1);
                                    if (wins > bestWins)
                                    {
                                        bestWins = wins;
                                    }
                                }
                            }
                        }
                        TilePattern tile = new TilePattern(bestName);
                        tile.PaletteDistances = bestScores;
                        tile.IsMirrored = mirrored;
                        // The tile gets the champion's scores, so DrawTiles can tint it without
                        // recomputing.
                        this.MosaicCells[key] = tile;
                        // Recorded at once so later cells in FillOrder see this picture in
                        // IsFarFromDuplicates.
                        assignments[key] = bestName;
                        // Maps fill progress to 40-90. CellPalettes holds one palette per
                        // position.
                        worker.ReportProgress((int)Math.Floor(40.0 + 50 * (1.0 * this.MosaicCells.Count / this.CellPalettes.Count)));
                    }
                    // Tries to put every unused picture on a full cell by replacing a repeated
                    // picture, choosing cells by palette closeness.
                    if (this.UseAllPictures)
                    {
                        // Usage counts only full cells, so a picture shown only on border
                        // positions counts as unused.
                        HashSet<string> usedNames = new HashSet<string>();
                        foreach (int key in this.FillOrder)
                        {
                            if (!this.IsBorderPosition(MosaicGenerator.GetRowFromKey(key), MosaicGenerator.GetColumnFromKey(key)))
                            {
                                usedNames.Add(assignments[key]);
                            }
                        }
                        HashSet<string> unusedNames = new HashSet<string>();
                        foreach (string imageName in this.ImageNames)
                        {
                            if (!usedNames.Contains(imageName))
                            {
                                unusedNames.Add(imageName);
                            }
                        }
                        GeometryHelpers.Log(string.Concat(new object[]
                        {
                            "Before use all pictures step, Total Pictures:",
                            this.ImageNames.Count,
                            " Used Pictures:",
                            usedNames.Count,
                            " Unused pictures:",
                            unusedNames.Count
                        }));
                        // Nothing to do when every picture already appears on a full cell.
                        if (unusedNames.Count > 0)
                        {
                            Dictionary<string, int> usageCounts = new Dictionary<string, int>();
                            // duplicateCells collects every cell whose picture already appeared on
                            // an earlier cell in FillOrder. Replacing only these keeps
                            // each used picture on its first cell, so no used picture drops out.
                            List<int> duplicateCells = new List<int>();
                            foreach (int key in this.FillOrder)
                            {
                                if (!this.IsBorderPosition(MosaicGenerator.GetRowFromKey(key), MosaicGenerator.GetColumnFromKey(key)))
                                {
                                    string name = assignments[key];
                                    if (usageCounts.ContainsKey(name))
                                    {
                                        usageCounts[name] = 1 + usageCounts[name];
                                        duplicateCells.Add(key);
                                    }
                                    else
                                    {
                                        usageCounts[name] = 1;
                                    }
                                }
                            }
                            // Each unused picture takes a different duplicate cell, so there must
                            // be at least one duplicate cell per unused picture. Otherwise no
                            // replacement is made and all unused pictures stay unused.
                            if (duplicateCells.Count >= unusedNames.Count)
                            {
                                int replacedCount = 0;
                                // Stops two unused pictures from taking the same cell. Because
                                // fewer cells have been replaced than there are unused pictures,
                                // and duplicate cells are at least as many, some duplicate cell is
                                // always free, so bestCells is never empty.
                                HashSet<int> replacedCells = new HashSet<int>();
                                foreach (string unusedName in unusedNames)
                                {
                                    ColorPalette imagePalette = this.ImagePalettes[unusedName];
                                    List<int> bestCells = new List<int>();
                                    HashSet<int> usedIndices = new HashSet<int>();
                                    // Same repeated selection as in the main fill, but it ranks
                                    // duplicate cells by closeness to one picture.
                                    while (bestCells.Count < candidateCount)
                                    {
                                        double bestDistance = 100000000.0;
                                        int bestIndex = -1;
                                        for (int l = 0; l < duplicateCells.Count; l++)
                                        {
                                            int cellKey = duplicateCells[l];
                                            if (!usedIndices.Contains(l) && !replacedCells.Contains(cellKey))
                                            {
                                                ColorPalette cellPalette = this.CellPalettes[cellKey];
                                                double distance = imagePalette.DistanceTo(cellPalette);
                                                if (distance < bestDistance)
                                                {
                                                    bestDistance = distance;
                                                    bestIndex = l;
                                                }
                                            }
                                        }
                                        if (bestIndex == -1)
                                        {
                                            GeometryHelpers.Log("Breaking out of find possible images loop.");
                                            break;
                                        }
                                        usedIndices.Add(bestIndex);
                                        bestCells.Add(duplicateCells[bestIndex]);
                                    }
                                    // The nearest cell starts as champion, and the same win-count
                                    // contest with a starting bar of 2 picks among the candidate
                                    // cells.
                                    double[] bestScores = imagePalette.ComponentDistances(this.CellPalettes[bestCells[0]]);
                                    int bestCell = bestCells[0];
                                    bool mirrored = false;
                                    int bestWins = 2;
                                    // Both indices only feed the log line below.
                                    int candidateIndex = 0;
                                    int chosenIndex = 0;
                                    foreach (int cellKey in bestCells)
                                    {
                                        // Here mirroring permutes the cell's palette rather than
                                        // the picture's, and the tile is marked mirrored if the
                                        // permuted side wins.
                                        for (int m = 0; m < (this.AllowCellMirroring ? 2 : 1); m++)
                                        {
                                            ColorPalette cellPalette = this.CellPalettes[cellKey];
                                            if (m == 1)
                                            {
                                                cellPalette = cellPalette.Permuted();
                                            }
                                            double[] scores = cellPalette.ComponentDistances(imagePalette);
                                            int wins = 0;
                                            for (int k = 1; k < 5; k++)
                                            {
                                                if (scores[k] < bestScores[k])
                                                {
                                                    wins++;
                                                }
                                            }
                                            if (wins > bestWins)
                                            {
                                                bestScores = scores;
                                                bestCell = cellKey;
                                                mirrored = (m == 1);
                                                chosenIndex = candidateIndex;
                                                if (wins > bestWins)
                                                {
                                                    bestWins = wins;
                                                }
                                            }
                                        }
                                        candidateIndex++;
                                    }
                                    TilePattern tile = new TilePattern(unusedName);
                                    tile.PaletteDistances = bestScores;
                                    tile.IsMirrored = mirrored;
                                    string mirrorText = tile.IsMirrored ? "mirror" : "no mirror";
                                    GeometryHelpers.Log(string.Concat(new object[]
                                    {
                                        "cid used:",
                                        chosenIndex,
                                        mirrorText,
                                        " row:",
                                        MosaicGenerator.GetRowFromKey(bestCell),
                                        " column:",
                                        MosaicGenerator.GetColumnFromKey(bestCell)
                                    }));
                                    // Overwrites a repeated picture. Its first use stays in place
                                    // earlier in FillOrder, so no picture that was used drops out.
                                    this.MosaicCells[bestCell] = tile;
                                    assignments[bestCell] = unusedName;
                                    replacedCells.Add(bestCell);
                                    replacedCount++;
                                    // Maps replacement progress to 90–100.
                                    worker.ReportProgress((int)Math.Floor(90.0 + 10 * (replacedCount * 1.0 / unusedNames.Count)));
                                }
                            }
                        }
                    }
                    // Recounts usage after replacement. The result only feeds the log.
                    HashSet<string> finalUsedNames = new HashSet<string>();
                    foreach (int key in this.FillOrder)
                    {
                        if (!this.IsBorderPosition(MosaicGenerator.GetRowFromKey(key), MosaicGenerator.GetColumnFromKey(key)))
                        {
                            finalUsedNames.Add(assignments[key]);
                        }
                    }
                    HashSet<string> finalUnusedNames = new HashSet<string>();
                    foreach (string imageName in this.ImageNames)
                    {
                        if (!finalUsedNames.Contains(imageName))
                        {
                            finalUnusedNames.Add(imageName);
                        }
                    }
                    GeometryHelpers.Log(string.Concat(new object[]
                    {
                        "In the end, Total Pictures:",
                        this.ImageNames.Count,
                        " Used Pictures:",
                        finalUsedNames.Count,
                        " Unused pictures:",
                        finalUnusedNames.Count
                    }));
                    // Null tells the caller that generation succeeded.
                    result = null;
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the fill order in FillOrder and one palette per position from the rendered
        /// main picture.
        /// </summary>
        private void AnalyseBackgroundImage(BackgroundWorker worker)
        {
            // Rebuilt on every run. FillOrder gives the fill order, and ListedCells marks
            // positions already placed in it.
            this.FillOrder = new List<int>(this.RowCount * this.ColumnCount);
            this.ListedCells = new Dictionary<int, bool>(this.RowCount * this.ColumnCount);
            // One render of the main picture serves both edge detection and the palettes, so both
            // work in the same pixel space.
            RenderTargetBitmap renderTargetBitmap = this.RenderToBitmap(1000);
            // Without AllowEditing no edge pass runs, and FillOrder starts from the centre
            // fallback below.
            if (this.AllowEditing)
            {
                // Tile size in bitmap pixels, so tile vertices line up with the rendered picture
                // rather than the mosaic.
                double cellSize = this.GetCellSize(renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight);
                // Six Canny passes, with high thresholds 240, 200, 160, 120, 80 and 40 and each
                // low threshold 5 below. A cell is appended in the first pass that finds an edge
                // pixel inside its shape, so cells with stronger edges come earlier in
                // FillOrder.
                int passes = 6;
                for (int i = 0; i < passes; i++)
                {
                    // Pass 0 uses 240 and 235, and pass 5 uses 40 and 35, so detection grows more
                    // sensitive each pass.
                    double highThreshold = (double)(240 - i * 40);
                    double lowThreshold = highThreshold - 5.0;
                    CannyEdgeDetector detector = new CannyEdgeDetector(renderTargetBitmap, (float)highThreshold, (float)lowThreshold, 5, 1f);
                    for (int j = -2; j <= this.RowCount + 1; j++)
                    {
                        for (int k = -2; k <= this.ColumnCount + 1; k++)
                        {
                            if (this.IsPosition(j, k))
                            {
                                int key = MosaicGenerator.ToCellKey(j, k);
                                // Positions already listed by a stronger pass are skipped, so each
                                // position enters FillOrder at most once.
                                if (!this.ListedCells.ContainsKey(key))
                                {
                                    ArrayList vertices = TilePattern.GetVertices(cellSize, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight, this.RowCount, this.ColumnCount, j, k, this.Shape);
                                    // The pixel scan covers the tile's bounding box, floored at
                                    // the start and ceilinged in size so partial pixels are
                                    // included.
                                    Rect rect = GeometryHelpers.GetBoundingRect(vertices);
                                    int left = (int)Math.Floor(rect.X);
                                    int top = (int)Math.Floor(rect.Y);
                                    int rectWidth = (int)Math.Ceiling(rect.Width);
                                    int rectHeight = (int)Math.Ceiling(rect.Height);
                                    Geometry geometry = null;
                                    if (this.Shape == TileShape.Circle)
                                    {
                                        geometry = new EllipseGeometry(rect);
                                    }
                                    else
                                    {
                                        geometry = GeometryHelpers.CreatePolygonGeometry(vertices, 0.0);
                                    }
                                    bool hasEdge = false;
                                    for (int x = left; x < left + rectWidth; x++)
                                    {
                                        for (int y = top; y < top + rectHeight; y++)
                                        {
                                            // Pixels outside the bitmap or outside the tile shape
                                            // are ignored, so border tiles only sample the part
                                            // that lies on the picture.
                                            if (x >= 0 && x < detector.ImageWidth && y >= 0 && y < detector.ImageHeight && geometry.FillContains(new Point((double)x, (double)y)))
                                            {
                                                if (detector.edgeMap[x, y] == 255)
                                                {
                                                    hasEdge = true;
                                                }
                                            }
                                            // Both breaks stop the scan at the first edge pixel;
                                            // one hit is enough to list the tile.
                                            if (hasEdge)
                                            {
                                                break;
                                            }
                                        }
                                        if (hasEdge)
                                        {
                                            break;
                                        }
                                    }
                                    if (hasEdge)
                                    {
                                        this.ListedCells[key] = true;
                                        this.FillOrder.Add(key);
                                    }
                                }
                            }
                        }
                    }
                    // Edge passes report 5 to 17, from floor(5 + 15 × i / 6).
                    worker.ReportProgress((int)Math.Floor(5.0 + (double)(15 * i) / (double)passes));
                }
            }
            GeometryHelpers.Log("cells alloted as per edge detection: " + this.FillOrder.Count);
            // Seeds the ring growth when no tile had an edge, or when edge passes did not run.
            if (this.FillOrder.Count <= 0)
            {
                int centerRow = this.RowCount / 2;
                int centerColumn = this.ColumnCount / 2;
                // The centre slot can miss the parity rule, and then the column steps one left to
                // reach a cell. RowCount 10 and ColumnCount 9 give (5, 4), which fails, so (5, 3)
                // is used.
                if (!this.IsPosition(centerRow, centerColumn))
                {
                    centerColumn--;
                }
                int centerKey = MosaicGenerator.ToCellKey(centerRow, centerColumn);
                this.ListedCells[centerKey] = true;
                this.FillOrder.Add(centerKey);
            }
            // Grows FillOrder in rings. Each round adds every unvisited neighbour of every
            // selected cell, until every position is in ListedCells. Each position enters
            // FillOrder once.
            bool hasUnvisited = true;
            // Each round first checks whether any position is still unlisted, stopping at the
            // first one found. Then it adds, as one ring, every unlisted neighbour of every listed
            // tile. In the last round the check finds none, the neighbour set comes back empty and
            // the loop ends.
            while (hasUnvisited)
            {
                hasUnvisited = false;
                for (int row = -2; row <= this.RowCount + 1; row++)
                {
                    for (int column = -2; column <= this.ColumnCount + 1; column++)
                    {
                        if (this.IsPosition(row, column))
                        {
                            int key = MosaicGenerator.ToCellKey(row, column);
                            if (!this.ListedCells.ContainsKey(key))
                            {
                                hasUnvisited = true;
                            }
                        }
                        if (hasUnvisited)
                        {
                            break;
                        }
                    }
                    if (hasUnvisited)
                    {
                        break;
                    }
                }
                // A set, so a tile next to several listed tiles joins the ring once.
                HashSet<int> neighbours = new HashSet<int>();
                foreach (int cellKey in this.FillOrder)
                {
                    int row = MosaicGenerator.GetRowFromKey(cellKey);
                    int column = MosaicGenerator.GetColumnFromKey(cellKey);
                    List<Coordinate> adjacent = new List<Coordinate>();
                    // Hexagon and Circle stack tiles vertically, so neighbours are (r ± 2, c) and
                    // the four diagonals (r ± 1, c ± 1).
                    if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle)
                    {
                        adjacent.Add(new Coordinate(row - 1, column - 1));
                        adjacent.Add(new Coordinate(row + 1, column - 1));
                        adjacent.Add(new Coordinate(row + 2, column));
                        adjacent.Add(new Coordinate(row + 1, column + 1));
                        adjacent.Add(new Coordinate(row - 1, column + 1));
                        adjacent.Add(new Coordinate(row - 2, column));
                    }
                    else if (this.Shape == TileShape.RotatedHexagon)
                    {
                        // Rotated hexagons sit side by side, so neighbours are (r, c ± 2) and the
                        // four diagonals.
                        adjacent.Add(new Coordinate(row, column - 2));
                        adjacent.Add(new Coordinate(row + 1, column - 1));
                        adjacent.Add(new Coordinate(row + 1, column + 1));
                        adjacent.Add(new Coordinate(row, column + 2));
                        adjacent.Add(new Coordinate(row - 1, column + 1));
                        adjacent.Add(new Coordinate(row - 1, column - 1));
                    }
                    else if (this.Shape == TileShape.Diamond)
                    {
                        // Diamonds use all eight: the four diagonals and the four two-slot
                        // straight steps.
                        adjacent.Add(new Coordinate(row, column - 2));
                        adjacent.Add(new Coordinate(row + 1, column - 1));
                        adjacent.Add(new Coordinate(row + 2, column));
                        adjacent.Add(new Coordinate(row + 1, column + 1));
                        adjacent.Add(new Coordinate(row, column + 2));
                        adjacent.Add(new Coordinate(row - 1, column + 1));
                        adjacent.Add(new Coordinate(row - 2, column));
                        adjacent.Add(new Coordinate(row - 1, column - 1));
                    }
                    else if (this.Shape == TileShape.CircledHexagon)
                    {
                        throw new Exception("Needs implementation");
                    }
                    foreach (Coordinate coordinate in adjacent)
                    {
                        // Neighbours that are not positions are dropped. Border positions are
                        // positions, so rings spread into the margin too.
                        if (this.IsPosition(coordinate.Row, coordinate.Column))
                        {
                            if (!this.ListedCells.ContainsKey(MosaicGenerator.ToCellKey(coordinate.Row, coordinate.Column)))
                            {
                                neighbours.Add(MosaicGenerator.ToCellKey(coordinate.Row, coordinate.Column));
                            }
                        }
                    }
                }
                // Added only after the whole round, so the ring just found does not grow further
                // within the same round.
                foreach (int neighbour in neighbours)
                {
                    this.ListedCells[neighbour] = true;
                    this.FillOrder.Add(neighbour);
                }
            }
            // Second pass: one palette per position from the same bitmap, stored in
            // CellPalettes under the position key. Border positions are included because
            // FillOrder holds them and the fill reads their palettes.
            byte[] pixels = GeometryHelpers.GetPixelBytes(renderTargetBitmap);
            // Same pixel-space tile size as the edge passes, recomputed because those passes only
            // run with AllowEditing.
            double pixelCellSize = this.GetCellSize(renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight);
            for (int row = -2; row <= this.RowCount + 1; row++)
            {
                for (int column = -2; column <= this.ColumnCount + 1; column++)
                {
                    if (this.IsPosition(row, column))
                    {
                        int key = MosaicGenerator.ToCellKey(row, column);
                        ArrayList vertices = TilePattern.GetVertices(pixelCellSize, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight, this.RowCount, this.ColumnCount, row, column, this.Shape);
                        ColorPalette palette = this.ComputeColorPalette(pixels, vertices, false, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight, null);
                        if (palette != null)
                        {
                            this.CellPalettes[key] = palette;
                        }
                        else
                        {
                            if (this.CellPalettes.ContainsKey(key))
                            {
                                this.CellPalettes.Remove(key);
                            }
                        }
                    }
                }
                // Integer arithmetic before the cast: with RowCount 10, row 3 gives 20 + 10 × 5 /
                // 13 = 23, and the last row gives 30.
                worker.ReportProgress((int)Math.Floor((double)(20 + 10 * (row + 2) / (this.RowCount + 3))));
            }
        }

        /// <summary>
        /// A picture listed twice is analysed once. A null palette leaves no ImagePalettes entry.
        /// Progress runs 30 to 40.
        /// </summary>
        private void AnalyseLibraryImages(BackgroundWorker worker)
        {
            // Rebuilt on every run, so removed pictures lose their palettes and changed crops take
            // effect.
            this.ImagePalettes = new Dictionary<string, ColorPalette>();
            for (int i = 0; i < this.ImageNames.Count; i++)
            {
                if (!this.ImagePalettes.ContainsKey((string)this.ImageNames[i]))
                {
                    BitmapImage image = this.GetImage((string)this.ImageNames[i], false, -1);
                    // Converted to a render bitmap so ComputeColorPalette can read raw pixel
                    // bytes.
                    RenderTargetBitmap renderTargetBitmap = GeometryHelpers.ToRenderTargetBitmap(image);
                    byte[] pixels = GeometryHelpers.GetPixelBytes(renderTargetBitmap);
                    ImageCropRegion crop = null;
                    if (this.ImageCrops.ContainsKey((string)this.ImageNames[i]))
                    {
                        crop = this.ImageCrops[(string)this.ImageNames[i]];
                    }
                    // No vertices are passed; the tile-picture mode builds them from the crop and
                    // the shape.
                    ColorPalette palette = this.ComputeColorPalette(pixels, null, true, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight, crop);
                    if (palette != null)
                    {
                        this.ImagePalettes[(string)this.ImageNames[i]] = palette;
                    }
                }
                // Reports on every name, repeats included. The last report is 30 + 10 × (n − 1) /
                // n, just under 40.
                worker.ReportProgress((int)Math.Floor(30.0 + 10 * (1.0 * i / this.ImageNames.Count)));
            }
        }

        /// <summary>
        /// Averages pixel colours inside one tile shape. For the main picture the caller passes the
        /// tile's vertices in bitmap pixels. For a tile picture the largest centred crop of the
        /// tile's aspect is found (or the stored crop is used), and the tile outline is built
        /// inside it. It records the overall RGBA average, four quadrant averages (0 top-left, 1
        /// top-right, 2 bottom-left, 3 bottom-right) and a row-major 3 × 3 grid of averages, Ramp0
        /// to Ramp8.
        /// </summary>
        private ColorPalette ComputeColorPalette(byte[] pixels, ArrayList vertices, bool isTileImage, int pixelWidth, int pixelHeight, ImageCropRegion crop)
        {
            ColorPalette palette = new ColorPalette();
            if (isTileImage)
            {
                // Same ratio table as GetAspectRatio, so the sampled region matches what the crop
                // window shows.
                double ratio = 1.0;
                if (this.Shape == TileShape.Hexagon)
                {
                    ratio = 2 / Math.Sqrt(3);//width/height is 2:sqrt(3)
                }
                else if (this.Shape == TileShape.Circle || this.Shape == TileShape.Diamond)
                {
                    ratio = 1;
                }
                else if (this.Shape == TileShape.RotatedHexagon)
                {
                    ratio = Math.Sqrt(3) / 2;
                }
                else if (this.Shape == TileShape.CircledHexagon)
                {
                    throw new Exception("Needs Implementation");
                }
                double size = 0;
                double originX = 0;
                double originY = 0;
                double cropWidth = 0.0;
                double cropHeight = 0.0;
                double cropX = 0.0;
                double cropY = 0.0;
                // A stored crop is mapped into pixel coordinates against a reference tile 1000
                // high with the tile's aspect. The results are truncated to whole pixels.
                if (crop != null)
                {
                    Size imageSize = new Size((double)pixelWidth, (double)pixelHeight);
                    Rect rect = MosaicEditorBase.ComputeCropRect(imageSize, new Size(1000 * ratio, 1000), crop);
                    cropX = (int)rect.X;
                    cropY = (int)rect.Y;
                    cropWidth = (int)rect.Width;
                    cropHeight = (int)rect.Height;
                }
                else if ((double)pixelWidth / (double)pixelHeight > ratio)
                {
                    // Wider than the tile: full height, centred horizontally. A 1200 × 800 picture
                    // for a hexagon (ratio ≈ 1.155) gives a crop 923.8 wide at x = 600 − 461.9 =
                    // 138.1.
                    cropHeight = pixelHeight;
                    cropWidth = cropHeight * ratio;
                    cropX = (double)pixelWidth * 0.5 - cropWidth * 0.5;
                    cropY = 0.0;
                }
                else
                {
                    // Taller than the tile: full width, centred vertically. A 600 × 900 picture
                    // for a hexagon gives a crop 519.6 high at y = 450 − 259.8 = 190.2.
                    cropWidth = pixelWidth;
                    cropHeight = cropWidth / ratio;
                    cropX = 0.0;
                    cropY = (double)pixelHeight * 0.5 - cropHeight * 0.5;
                }
                if (this.Shape == TileShape.Hexagon || this.Shape == TileShape.Circle)
                {
                    // A hexagon of height h has side h / √3 and width 2h / √3, which fills the
                    // crop width. Continuing the example: side 462 and originX = 600 - 231 = 369,
                    // half a side left of the crop centre. A circle's square of side √3·size is
                    // then the square crop itself.
                    size = cropHeight / Math.Sqrt(3);//width/height is 2:sqrt(3)
                    originX = cropX + 0.5 * cropWidth - size * 0.5;
                    originY = cropY;
                }
                else if (this.Shape == TileShape.Diamond)
                {
                    // The outline starts at the crop's top centre, with size set from the crop
                    // height.
                    size = cropHeight / Math.Sqrt(2);
                    originX = cropX + 0.5 * cropWidth;
                    originY = cropY;
                }
                else if (this.Shape == TileShape.RotatedHexagon)
                {
                    // A hexagon standing on a vertex is twice its side tall, so half the crop
                    // height is the side. The origin is the crop's top centre.
                    size = cropHeight / 2;
                    originX = cropX + 0.5 * cropWidth;
                    originY = cropY;
                }
                else if (this.Shape == TileShape.CircledHexagon)
                {
                    throw new Exception("Needs implementation");
                }
                // Replaces the null vertices so the shared sampling code below works in both
                // modes.
                vertices = TilePattern.BuildVertices(size, originX, originY, this.Shape);
            }
            Rect bounds = GeometryHelpers.GetBoundingRect(vertices);
            int left = (int)Math.Floor(bounds.X);
            int top = (int)Math.Floor(bounds.Y);
            int boundsWidth = (int)Math.Ceiling(bounds.Width);
            int boundsHeight = (int)Math.Ceiling(bounds.Height);
            Geometry geometry = null;
            // A circle is sampled as the ellipse filling the vertex bounds; every other shape uses
            // the polygon itself.
            if (this.Shape == TileShape.Circle)
            {
                geometry = new EllipseGeometry(bounds);
            }
            else
            {
                geometry = GeometryHelpers.CreatePolygonGeometry(vertices, 0.0);
            }
            // Region borders in whole pixels. Pixels on a border go to the left or upper region
            // because the tests use <=. For left 0 and width 90 the centre is 45 and the thirds
            // are 30 and 60.
            int centerX = left + boundsWidth / 2;
            int centerY = top + boundsHeight / 2;
            int firstThirdX = left + boundsWidth / 3;
            int secondThirdX = left + 2 * boundsWidth / 3;
            int firstThirdY = top + boundsHeight / 3;
            int secondThirdY = top + 2 * boundsHeight / 3;
            int totalCount = 0;
            int topLeftCount = 0;
            int topRightCount = 0;
            int bottomLeftCount = 0;
            int bottomRightCount = 0;
            int ramp0Count = 0;
            int ramp1Count = 0;
            int ramp2Count = 0;
            int ramp3Count = 0;
            int ramp4Count = 0;
            int ramp5Count = 0;
            int ramp6Count = 0;
            int ramp7Count = 0;
            int ramp8Count = 0;
            // Four bytes per pixel with no row padding. The index reads blue at offset 0, green at
            // 1, red at 2 and alpha at 3.
            int stride = pixelWidth * 4;
            for (int x = left; x < left + boundsWidth; x++)
            {
                for (int y = top; y < top + boundsHeight; y++)
                {
                    // Pixels outside the bitmap or outside the shape are skipped, so border tiles
                    // average only their visible part.
                    if (x >= 0 && x < pixelWidth && y >= 0 && y < pixelHeight && geometry.FillContains(new Point((double)x, (double)y)))
                    {
                        int index = y * stride + 4 * x;
                        // Division by 256 keeps every channel below 1: 255 becomes about 0.996.
                        double red = (double)pixels[index + 2] / 256.0;
                        double green = (double)pixels[index + 1] / 256.0;
                        double blue = (double)pixels[index + 0] / 256.0;
                        double alpha = (double)pixels[index + 3] / 256.0;
                        palette.Alpha += alpha;
                        palette.Red += red;
                        palette.Green += green;
                        palette.Blue += blue;
                        totalCount++;
                        // The four conditions cover every pixel exactly once, so each pixel lands
                        // in one quadrant.
                        if (x <= centerX && y <= centerY)
                        {
                            palette.Red0 += red;
                            palette.Green0 += green;
                            palette.Blue0 += blue;
                            topLeftCount++;
                        }
                        else if (x <= centerX && y > centerY)
                        {
                            palette.Red2 += red;
                            palette.Green2 += green;
                            palette.Blue2 += blue;
                            bottomLeftCount++;
                        }
                        else if (x > centerX && y <= centerY)
                        {
                            palette.Red1 += red;
                            palette.Green1 += green;
                            palette.Blue1 += blue;
                            topRightCount++;
                        }
                        else if (x > centerX && y > centerY)
                        {
                            palette.Red3 += red;
                            palette.Green3 += green;
                            palette.Blue3 += blue;
                            bottomRightCount++;
                        }
                        // Grid index = 3 × row third + column third: left column 0, 3, 6; middle
                        // 1, 4, 7; right 2, 5, 8.
                        if (x <= firstThirdX && y <= firstThirdY)
                        {
                            palette.Ramp0Red += red;
                            palette.Ramp0Green += green;
                            palette.Ramp0Blue += blue;
                            ramp0Count++;
                        }
                        else if (x <= firstThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            palette.Ramp3Red += red;
                            palette.Ramp3Green += green;
                            palette.Ramp3Blue += blue;
                            ramp3Count++;
                        }
                        else if (x <= firstThirdX && y > secondThirdY)
                        {
                            palette.Ramp6Red += red;
                            palette.Ramp6Green += green;
                            palette.Ramp6Blue += blue;
                            ramp6Count++;
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y <= firstThirdY)
                        {
                            palette.Ramp1Red += red;
                            palette.Ramp1Green += green;
                            palette.Ramp1Blue += blue;
                            ramp1Count++;
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            palette.Ramp4Red += red;
                            palette.Ramp4Green += green;
                            palette.Ramp4Blue += blue;
                            ramp4Count++;
                        }
                        else if (x > firstThirdX && x <= secondThirdX && y > secondThirdY)
                        {
                            palette.Ramp7Red += red;
                            palette.Ramp7Green += green;
                            palette.Ramp7Blue += blue;
                            ramp7Count++;
                        }
                        else if (x > secondThirdX && y <= firstThirdY)
                        {
                            palette.Ramp2Red += red;
                            palette.Ramp2Green += green;
                            palette.Ramp2Blue += blue;
                            ramp2Count++;
                        }
                        else if (x > secondThirdX && y > firstThirdY && y <= secondThirdY)
                        {
                            palette.Ramp5Red += red;
                            palette.Ramp5Green += green;
                            palette.Ramp5Blue += blue;
                            ramp5Count++;
                        }
                        else if (x > secondThirdX && y > secondThirdY)
                        {
                            palette.Ramp8Red += red;
                            palette.Ramp8Green += green;
                            palette.Ramp8Blue += blue;
                            ramp8Count++;
                        }
                    }
                }
            }
            // With no pixels sampled, the overall averages stay 0, and the fallbacks below copy
            // those zeros.
            if (totalCount > 0)
            {
                palette.Alpha /= (double)totalCount;
                palette.Red /= (double)totalCount;
                palette.Green /= (double)totalCount;
                palette.Blue /= (double)totalCount;
            }
            if (topLeftCount > 0)
            {
                palette.Red0 /= (double)topLeftCount;
                palette.Green0 /= (double)topLeftCount;
                palette.Blue0 /= (double)topLeftCount;
            }
            else
            {
                // An empty quadrant takes the overall average, so distance comparisons treat it as
                // neutral rather than black.
                palette.Red0 = palette.Red;
                palette.Green0 = palette.Green;
                palette.Blue0 = palette.Blue;
            }
            if (topRightCount > 0)
            {
                palette.Red1 /= (double)topRightCount;
                palette.Green1 /= (double)topRightCount;
                palette.Blue1 /= (double)topRightCount;
            }
            else
            {
                palette.Red1 = palette.Red;
                palette.Green1 = palette.Green;
                palette.Blue1 = palette.Blue;
            }
            if (bottomLeftCount > 0)
            {
                palette.Red2 /= (double)bottomLeftCount;
                palette.Green2 /= (double)bottomLeftCount;
                palette.Blue2 /= (double)bottomLeftCount;
            }
            else
            {
                palette.Red2 = palette.Red;
                palette.Green2 = palette.Green;
                palette.Blue2 = palette.Blue;
            }
            if (bottomRightCount > 0)
            {
                palette.Red3 /= (double)bottomRightCount;
                palette.Green3 /= (double)bottomRightCount;
                palette.Blue3 /= (double)bottomRightCount;
            }
            else
            {
                palette.Red3 = palette.Red;
                palette.Green3 = palette.Green;
                palette.Blue3 = palette.Blue;
            }
            if (ramp0Count > 0)
            {
                palette.Ramp0Red /= (double)ramp0Count;
                palette.Ramp0Green /= (double)ramp0Count;
                palette.Ramp0Blue /= (double)ramp0Count;
            }
            else
            {
                palette.Ramp0Red = 0;
                palette.Ramp0Green = 0;
                palette.Ramp0Blue = 0;
            }
            if (ramp1Count > 0)
            {
                palette.Ramp1Red /= (double)ramp1Count;
                palette.Ramp1Green /= (double)ramp1Count;
                palette.Ramp1Blue /= (double)ramp1Count;
            }
            else
            {
                palette.Ramp1Red = palette.Red;
                palette.Ramp1Green = palette.Green;
                palette.Ramp1Blue = palette.Blue;
            }
            if (ramp2Count > 0)
            {
                palette.Ramp2Red /= (double)ramp2Count;
                palette.Ramp2Green /= (double)ramp2Count;
                palette.Ramp2Blue /= (double)ramp2Count;
            }
            else
            {
                palette.Ramp2Red = palette.Red;
                palette.Ramp2Green = palette.Green;
                palette.Ramp2Blue = palette.Blue;
            }
            if (ramp3Count > 0)
            {
                palette.Ramp3Red /= (double)ramp3Count;
                palette.Ramp3Green /= (double)ramp3Count;
                palette.Ramp3Blue /= (double)ramp3Count;
            }
            else
            {
                palette.Ramp3Red = palette.Red;
                palette.Ramp3Green = palette.Green;
                palette.Ramp3Blue = palette.Blue;
            }
            if (ramp4Count > 0)
            {
                palette.Ramp4Red /= (double)ramp4Count;
                palette.Ramp4Green /= (double)ramp4Count;
                palette.Ramp4Blue /= (double)ramp4Count;
            }
            else
            {
                palette.Ramp4Red = palette.Red;
                palette.Ramp4Green = palette.Green;
                palette.Ramp4Blue = palette.Blue;
            }
            if (ramp5Count > 0)
            {
                palette.Ramp5Red /= (double)ramp5Count;
                palette.Ramp5Green /= (double)ramp5Count;
                palette.Ramp5Blue /= (double)ramp5Count;
            }
            else
            {
                palette.Ramp5Red = palette.Red;
                palette.Ramp5Green = palette.Green;
                palette.Ramp5Blue = palette.Blue;
            }
            if (ramp6Count > 0)
            {
                palette.Ramp6Red /= (double)ramp6Count;
                palette.Ramp6Green /= (double)ramp6Count;
                palette.Ramp6Blue /= (double)ramp6Count;
            }
            else
            {
                palette.Ramp6Red = palette.Red;
                palette.Ramp6Green = palette.Green;
                palette.Ramp6Blue = palette.Blue;
            }
            if (ramp7Count > 0)
            {
                palette.Ramp7Red /= (double)ramp7Count;
                palette.Ramp7Green /= (double)ramp7Count;
                palette.Ramp7Blue /= (double)ramp7Count;
            }
            else
            {
                palette.Ramp7Red = palette.Red;
                palette.Ramp7Green = palette.Green;
                palette.Ramp7Blue = palette.Blue;
            }
            if (ramp8Count > 0)
            {
                palette.Ramp8Red /= (double)ramp8Count;
                palette.Ramp8Green /= (double)ramp8Count;
                palette.Ramp8Blue /= (double)ramp8Count;
            }
            else
            {
                palette.Ramp8Red = palette.Red;
                palette.Ramp8Green = palette.Green;
                palette.Ramp8Blue = palette.Blue;
            }
            return palette;
        }

        /// <summary>
        /// A single click on a tile selects it, and a Ctrl-click on the already selected tile
        /// clears the selection. A click that hits no tile clears the cell selection. A click on a
        /// tile with a picture also refreshes layout state and shows a hand cursor as a drag cue.
        /// Clicks with ClickCount above 1 change nothing here.
        /// </summary>
        public override void OnMouseDown(PrimaryCanvas canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            this.ActiveDragMode = DragMode.None;
            if (this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage)
            {
                // Hit testing uses the same inset shapes as drawing, so a click in a gap counts as
                // a miss.
                int key = this.HitTest(point, width, height);
                if (key < 0)
                {
                    this.ClearCellSelection();
                }
                else if (e.ClickCount == 1)
                {
                    if (this.SelectedCellIndex == key && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        this.ClearCellSelection();
                    }
                    else
                    {
                        PageSettings cell = this.MosaicCells[key];
                        // Other item selections are cleared first so only the cell stays selected.
                        this.ClearItemSelection();
                        this.SelectedCellIndex = key;
                        if (!cell.HasNoPath())
                        {
                            this.OnSizeChanged(width, height);
                            canvas.Cursor = Cursors.Hand;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only sets the flag; DrawTiles reads it to show the faded preview that follows the mouse.
        /// </summary>
        public override void BeginDrag(PrimaryCanvas canvas, Point point, double width, double height)
        {
            this.IsDragging = true;
        }

        /// <summary>
        /// Dropping the selected tile on another tile swaps the two TilePattern objects, mirroring
        /// flags included. Both tiles are then rescored against their new positions, and the
        /// selection follows the moved tile. The flag and drag mode are reset whether or not a swap
        /// happens.
        /// </summary>
        public override void OnMouseUp(PrimaryCanvas canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            this.IsDragging = false;
            if (this.SelectedCellIndex >= 0)
            {
                canvas.Cursor = Cursors.Arrow;
                if (this.ActiveDragMode != DragMode.MoveImage && this.ActiveDragMode != DragMode.ResizeImage)
                {
                    int key = this.HitTest(point, width, height);
                    if (key >= 0 && this.SelectedCellIndex != key)
                    {
                        // Only a tile with a picture can be dragged. The target may be empty, and
                        // an empty tile is then swapped back into the source position.
                        TilePattern selectedTile = (TilePattern)this.MosaicCells[this.SelectedCellIndex];
                        if (!selectedTile.HasNoPath())
                        {
                            TilePattern targetTile = (TilePattern)this.MosaicCells[key];
                            this.MosaicCells[key] = selectedTile;
                            this.MosaicCells[this.SelectedCellIndex] = targetTile;
                            // Scores depend on the position's palette, so both tiles need new
                            // distances, or their tint would reflect their old places.
                            this.RefreshCellScore(this.SelectedCellIndex);
                            this.RefreshCellScore(key);
                            this.SelectedCellIndex = key;
                        }
                    }
                }
                // Runs whenever a cell is selected, even without a swap, so the drag preview is
                // cleared.
                this.OnSizeChanged(width, height);
            }
            this.ActiveDragMode = DragMode.None;
        }

        /// <summary>
        /// Recomputes a tile's palette distances against the palette of the position it now holds.
        /// It uses the permuted picture palette when the tile is mirrored, the same way the main
        /// fill scored it. If any dictionary is missing or empty, or either palette cannot be
        /// found, the old distances are kept.
        /// </summary>
        public override void RefreshCellScore(int key)
        {
            if (this.MosaicCells != null && this.MosaicCells.Count > 0 && this.MosaicCells.ContainsKey(key) && this.ImagePalettes != null && this.ImagePalettes.Count > 0 && this.CellPalettes != null && this.CellPalettes.Count > 0)
            {
                TilePattern tile = (TilePattern)this.MosaicCells[key];
                if (tile != null && !tile.HasNoPath())
                {
                    ColorPalette cellPalette = null;
                    if (this.CellPalettes.ContainsKey(key))
                    {
                        cellPalette = this.CellPalettes[key];
                    }
                    ColorPalette imagePalette = null;
                    if (this.ImagePalettes.ContainsKey(tile.PagePath))
                    {
                        imagePalette = this.ImagePalettes[tile.PagePath];
                    }
                    // Mirroring permutes the picture's palette here, as the main fill does, so a
                    // swapped tile keeps the meaning of its flag.
                    if (tile.IsMirrored && imagePalette != null)
                    {
                        imagePalette = imagePalette.Permuted();
                    }
                    // Same argument order as the main fill, so PaletteDistances[0] keeps the same
                    // meaning for the tint in DrawTiles.
                    if (cellPalette != null && imagePalette != null)
                    {
                        tile.PaletteDistances = cellPalette.ComponentDistances(imagePalette);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the crop window for the selected tile's picture with the tile's aspect ratio and
        /// outline. Tiles without a picture are ignored.
        /// </summary>
        public override void OpenPreview()
        {
            if (this.SelectedCellIndex >= 0)
            {
                TilePattern tile = (TilePattern)this.MosaicCells[this.SelectedCellIndex];
                if (!tile.HasNoPath())
                {
                    CropWindow cropWindow = new CropWindow();
                    cropWindow.Owner = OwnerWindow;
                    ImageCropRegion crop = null;
                    if (this.ImageCrops.ContainsKey(tile.PagePath))
                    {
                        crop = this.ImageCrops[tile.PagePath];
                    }
                    // Tries the image at size 1024 first and falls back to the full image when
                    // that returns null.
                    BitmapImage image = this.GetImage(tile.PagePath, true, 1024);
                    if (image == null)
                    {
                        image = this.GetImage(tile.PagePath, false, -1);
                    }
                    // Crops are stored per picture path, so the crop shown is the one shared by
                    // every tile using this picture.
                    cropWindow.ShowFor(image, this.GetAspectRatio(), crop, true, this.GetCropMode(), null);
                }
            }
        }

        /// <summary>
        /// Stores the crop under the picture path, not the position, so every tile with this
        /// picture changes. The next AnalyseLibraryImages samples the picture through this crop.
        /// </summary>
        public override void SetSelectedTileCrop(double value, ImageCropRegion crop)
        {
            if (this.SelectedCellIndex >= 0)
            {
                TilePattern tile = (TilePattern)this.MosaicCells[this.SelectedCellIndex];
                if (!tile.HasNoPath())
                {
                    // Marking the mosaic modified lets the change be saved.
                    this.ImageCrops[tile.PagePath] = crop;
                    this.IsModified = true;
                }
            }
        }
    }
}
