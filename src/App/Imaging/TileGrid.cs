/*
 * Assigns layer images to the cells of a mosaic grid and draws them. ReadMetadata runs the
 * analysis. AnalyzeCells orders every cell by growing outward from seed cells and stores a colour
 * summary for each cell. AnalyzeLayers stores a summary for each layer image. Each cell in turn
 * then takes the best-scoring name from a shortlist filtered by IsLabelNearby, with an optional
 * pass that gives unused layers the cells of repeated names. RenderContent and DrawOverlay draw
 * the result, and the mouse handlers select a cell with HitTest and swap two cells on release.
 * RowCount, AspectRatio and the mosaic size decide the grid; SetEditMode, SetRowCount and
 * RecalculateRows keep them consistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace App.Imaging
{
    /// <summary>
    /// Here RowCount is used as the row count and ColumnCount as the column count: cell height is
    /// height / RowCount and cell width is AspectRatio times that. Several casts assume that
    /// every element is a CalibrationStateWithName, which CreateElement makes sure of.
    /// </summary>
    internal class TileGrid : ClampedRange
    {
        public const int MaxCellCount = 6000;

        /// <summary>
        /// Width of a cell divided by its height. DrawOverlay, RecalculateRows, ComputeCellSize,
        /// GetCellRect and AnalyzeCells all take a cell height from a row count and multiply it by
        /// this. Changing it therefore changes ColumnCount only once RecalculateRows runs.
        /// Serialize and LoadState persist it under one PackedStringReader key, and GetScaleLevel
        /// maps it back to a level.
        /// </summary>
        public double AspectRatio;

        public TileGrid()
        {
            Alignment = PackedStringReader.ReadString(11070);
            // RowCount, ColumnCount and AspectRatio are read before SetEditMode because that call
            // needs them. When its flag is set, it multiplies the first two into its minimum cell
            // count. It then resets RowCount and derives ColumnCount from AspectRatio and the
            // mosaic size. So the row and column values read here survive only as that minimum;
            // the final grid comes from SetEditMode.
            RowCount = PackedDataReader.ReadInt32(17196);
            ColumnCount = PackedDataReader.ReadInt32(17200);
            AspectRatio = PackedDataReader.ReadDouble(17204);
            SetEditMode(PackedDataReader.ReadInt32(17212) != 0);
        }

        /// <summary>
        /// Chooses AspectRatio from a fixed table. Index 0 takes the first PackedDataReader ratio.
        /// Any other index is compared in turn with eight stored indexes, and the first equal one
        /// supplies its ratio. An index that matches none leaves AspectRatio as it was, yet
        /// SaveState and SetEditMode still run.
        /// </summary>
        public void SetAspectPreset(int presetIndex)
        {
            if (presetIndex == 0)
            {
                AspectRatio = PackedDataReader.ReadDouble(15076);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15084))
            {
                AspectRatio = PackedDataReader.ReadDouble(15088);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15096))
            {
                AspectRatio = PackedDataReader.ReadDouble(15100);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15108))
            {
                AspectRatio = PackedDataReader.ReadDouble(15112);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15120))
            {
                AspectRatio = PackedDataReader.ReadDouble(15124);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15132))
            {
                AspectRatio = PackedDataReader.ReadDouble(15136);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15144))
            {
                AspectRatio = PackedDataReader.ReadDouble(15148);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15156))
            {
                AspectRatio = PackedDataReader.ReadDouble(15160);
            }
            else if (presetIndex == PackedDataReader.ReadInt32(15168))
            {
                AspectRatio = PackedDataReader.ReadDouble(15172);
            }

            SaveState();
            // Rebuilds the grid for the new ratio: SetEditMode resets RowCount and lets
            // RecalculateRows derive ColumnCount, so a wider cell yields fewer columns. Whether
            // the previous cell count is kept as a floor depends on the stored flag.
            SetEditMode(PackedDataReader.ReadInt32(15180) != 0);
        }

        /// <summary>
        /// Maps a point to the index of the cell whose rectangle contains it, testing cells in
        /// row-major order and returning the first hit. A cell can be hit only if it has an element
        /// in ElementsById, that element is not null, and its HasValidName is false. A returned
        /// index is therefore always a key of ElementsById, which OnMouseDown and OnItemUp rely on
        /// when they index with it. Anything else yields a stored fallback that callers compare
        /// against their own thresholds.
        /// </summary>
        public override int HitTest(Point point, double width, double height)
        {
            double cellSize = ComputeCellSize(width, height);
            // With too few elements, or while IsInitialized is set, no cell is tested and the
            // fallback is returned at once.
            if (ElementsById.Count > PackedDataReader.ReadInt32(15192) && !IsInitialized)
            {
                for (int row = PackedDataReader.ReadInt32(15196); row < RowCount; row += PackedDataReader.ReadInt32(15212))
                {
                    for (int column = PackedDataReader.ReadInt32(15200); column < ColumnCount; column += PackedDataReader.ReadInt32(15208))
                    {
                        int cell = GetCellIndex(row, column);
                        if (ElementsById.ContainsKey(cell))
                        {
                            CalibrationState state = ElementsById[cell];
                            if (state != null && !state.HasValidName())
                            {
                                // The rectangle is built exactly as RenderContent builds it, from
                                // ComputeCellSize spacing and GetCellRect, so the clickable area
                                // follows the drawn cell. Only the snap flag differs: here it is a
                                // stored constant rather than the export flag.
                                Rect cellRect = GetCellRect(row, column, cellSize, width, height, PackedDataReader.ReadInt32(15204) != 0);
                                if (cellRect.Contains(point))
                                {
                                    return cell;
                                }
                            }
                        }
                    }
                }
            }

            return PackedDataReader.ReadInt32(15216);
        }

        /// <summary>
        /// Writes the base fields first and then adds AspectRatio, so a base entry with the same
        /// key would be overwritten. The dictionary passed in is filled and the same instance is
        /// returned.
        /// </summary>
        public override Dictionary<object, object> Serialize(Dictionary<object, object> values, bool isExport)
        {
            base.Serialize(values, isExport);
            values[PackedStringReader.ReadString(29482)] = AspectRatio;
            return values;
        }

        public override void LoadState(Dictionary<object, object> values)
        {
            base.LoadState(values);
            if (values.ContainsKey(PackedStringReader.ReadString(29482)))
            {
                AspectRatio = Convert.ToDouble(values[PackedStringReader.ReadString(29482)]);
            }
        }

        /// <summary>
        /// ReadMetadata and OnItemUp also place CalibrationStateWithName instances into
        /// ElementsById directly, without going through this factory.
        /// </summary>
        public override CalibrationState CreateElement()
        {
            return new CalibrationStateWithName();
        }

        /// <summary>
        /// Bounds test used before GetCellIndex by IsLabelNearby and by the neighbour search in
        /// AnalyzeCells. Rows and columns are valid from a stored lower bound up to, but not
        /// including, RowCount and ColumnCount. It matters because the index stride S is fixed:
        /// column −1 of row 3 gives 3·S − 1, the same index as column S − 1 of row 2. A neighbour
        /// search without this test would wrap across rows.
        /// </summary>
        private bool IsCellInRange(int row, int column)
        {
            if (row < PackedDataReader.ReadInt32(15220) || row >= RowCount || column < PackedDataReader.ReadInt32(15224) || column >= ColumnCount)
            {
                return PackedDataReader.ReadInt32(15228) != 0;
            }

            return PackedDataReader.ReadInt32(15232) != 0;
        }

        /// <summary>
        /// The stride is a fixed value, not ColumnCount. GetRow and GetColumn only undo this if all
        /// three read the same stride and column stays below it.
        /// </summary>
        private static int GetCellIndex(int row, int column)
        {
            return row * PackedDataReader.ReadInt32(15236) + column;
        }

        /// <summary>
        /// Inverse of GetCellIndex by integer division. C# division truncates toward zero, so a
        /// small negative index gives row 0 rather than a negative row. Only indices built from
        /// in-range rows and columns round-trip.
        /// </summary>
        private static int GetRow(int cellIndex)
        {
            return cellIndex / PackedDataReader.ReadInt32(15240);
        }

        /// <summary>
        /// Remainder half of the inverse: with stride S, index 2·S + 5 gives column 5 while GetRow
        /// gives row 2. C# remainder keeps the sign of the dividend, so a negative index gives a
        /// negative column.
        /// </summary>
        private static int GetColumn(int cellIndex)
        {
            return cellIndex % PackedDataReader.ReadInt32(15244);
        }

        /// <summary>
        /// Grid lines are drawn only for interactive display; an export gets no overlay. The line
        /// colour is the inverse of BackgroundColor so the lines contrast with the background. Both
        /// loops use &lt;=, so the boundary after the last row and after the last column is drawn
        /// too.
        /// </summary>
        public override void DrawOverlay(ContainerVisual container, double width, double height, bool isExport)
        {
            if (!isExport)
            {
                DrawingVisual visual = new DrawingVisual();
                using (DrawingContext dc = visual.RenderOpen())
                {
                    double cellHeight = height / RowCount;
                    double cellWidth = AspectRatio * cellHeight;
                    Color lineColor = DrawingHelper.InvertColor(BackgroundColor);
                    Pen pen = new Pen(new SolidColorBrush(lineColor), PackedDataReader.ReadDouble(15248));

                    for (int row = PackedDataReader.ReadInt32(15256); row <= RowCount; row += PackedDataReader.ReadInt32(15276))
                    {
                        // Horizontal lines sit at multiples of the cell height. With height 600
                        // and RowCount 20, row r's line is at y = 30·r, reaching 600 at r = 20.
                        // Stored offsets extend each line's ends beyond 0 and width.
                        dc.DrawLine(pen, new Point(PackedDataReader.ReadDouble(15260), cellHeight * row), new Point(width + PackedDataReader.ReadDouble(15268), cellHeight * row));
                    }

                    for (int column = PackedDataReader.ReadInt32(15280); column <= ColumnCount; column += PackedDataReader.ReadInt32(15300))
                    {
                        // Vertical lines sit at multiples of AspectRatio times the cell height,
                        // not of width / ColumnCount. The last line lands at
                        // ColumnCount·cellWidth, which equals width only when that product happens
                        // to match it.
                        dc.DrawLine(pen, new Point(cellWidth * column, PackedDataReader.ReadDouble(15284)), new Point(cellWidth * column, height + PackedDataReader.ReadDouble(15292)));
                    }
                }

                container.Children.Add(visual);
            }
        }

        /// <summary>
        /// Draws every tile into one DrawingVisual in three stages. First, cells with a qualifying
        /// element are grouped by name. Next, each tile is drawn with its page image, selection
        /// border and colour shade. Finally, for interactive display, a dragged copy of the
        /// selected tile is drawn on top. During export it reports progress through worker inside
        /// the window that starts at progressStart and spans progressRange.
        /// </summary>
        public override void RenderContent(ContainerVisual container, double width, double height, double viewTop, double viewHeight, bool isExport, BackgroundWorker worker, double progressStart, double progressRange)
        {
            // An empty grid returns before any visual is added. This also keeps ComputeCellSize
            // and GetCellRect from dividing by a zero RowCount.
            if (RowCount == 0 || ColumnCount == 0)
            {
                return;
            }

            Rect selectedRect = default(Rect);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                double cornerRadius = PackedDataReader.ReadDouble(15304);
                double cellSize = ComputeCellSize(width, height);
                double margin = PackedDataReader.ReadDouble(15312);
                double pageScale = PackedDataReader.ReadDouble(15320);
                if (ElementsById.Count > PackedDataReader.ReadInt32(15328) && !IsInitialized)
                {
                    // Cells are collected per element name, so the loop below visits all cells of
                    // one name together, in the order the dictionary yields its groups, not in row
                    // order. Only cells whose element exists, is not null and has HasValidName
                    // false are collected.
                    Dictionary<string, List<int>> cellsByName = new Dictionary<string, List<int>>();
                    for (int row = PackedDataReader.ReadInt32(15332); row < RowCount; row += PackedDataReader.ReadInt32(15344))
                    {
                        for (int column = PackedDataReader.ReadInt32(15336); column < ColumnCount; column += PackedDataReader.ReadInt32(15340))
                        {
                            int cell = GetCellIndex(row, column);
                            if (ElementsById.ContainsKey(cell))
                            {
                                CalibrationState state = ElementsById[cell];
                                if (state != null && !state.HasValidName())
                                {
                                    if (!cellsByName.ContainsKey(state.Name))
                                    {
                                        cellsByName[state.Name] = new List<int>();
                                    }

                                    cellsByName[state.Name].Add(cell);
                                }
                            }
                        }
                    }

                    // drawn counts every visited cell, including ones culled below, so export
                    // progress reflects cells processed rather than cells painted.
                    int drawn = PackedDataReader.ReadInt32(15348);
                    foreach (KeyValuePair<string, List<int>> pair in cellsByName)
                    {
                        foreach (int cell in pair.Value)
                        {
                            drawn += PackedDataReader.ReadInt32(15352);
                            // Progress is reported only during export with a worker, and only
                            // every N cells. N is a stored base plus ElementsById.Count divided by
                            // a stored divisor, so larger grids report less often.
                            if (worker != null && isExport && drawn % (PackedDataReader.ReadInt32(15356) + ElementsById.Count / PackedDataReader.ReadInt32(15360)) == 0)
                            {
                                // The fraction drawn / ElementsById.Count, scaled by a stored
                                // factor, is mapped into the caller's window. For example, with
                                // progressStart 20, progressRange 40 and half the cells drawn, the
                                // value is 20 + 40 × (factor × 0.5).
                                worker.ReportProgress((int)(progressStart + progressRange * (PackedDataReader.ReadDouble(15364) * drawn / ElementsById.Count)));
                            }

                            int row = GetRow(cell);
                            int column = GetColumn(cell);
                            // The ElementsById indexer below throws KeyNotFoundException for an
                            // absent key, so presence is checked again right before it.
                            if (!ElementsById.ContainsKey(cell))
                            {
                                continue;
                            }

                            CalibrationStateWithName state = (CalibrationStateWithName)ElementsById[cell];
                            Rect cellRect = GetCellRect(row, column, cellSize, width, height, isExport);
                            // Culls tiles lying wholly outside the visible band, which is widened
                            // by stored margins. A tile is skipped when its bottom is above
                            // viewTop minus one margin, or its top is below viewTop + viewHeight
                            // plus the other. For example, with viewTop 1000 and viewHeight 500, a
                            // tile at Y 400 with height 300 ends at 700 and is skipped unless the
                            // upper margin exceeds 300.
                            if (!(cellRect.Y + cellRect.Height < viewTop - PackedDataReader.ReadDouble(15372))
                                && !(cellRect.Y > viewTop + viewHeight + PackedDataReader.ReadDouble(15380))
                                && !state.HasValidName())
                            {
                                // drawFlag decides whether a tile is painted in interactive mode.
                                // Every cell other than the selected one (OffsetX) takes one
                                // stored flag, while for the selected cell the value depends on
                                // CursorKind. During a drag the selected tile is drawn again at
                                // the pointer after this loop.
                                int drawFlag;
                                if (OffsetX != cell)
                                {
                                    drawFlag = PackedDataReader.ReadInt32(15404);
                                }
                                else if ((int)CursorKind == PackedDataReader.ReadInt32(15388))
                                {
                                    drawFlag = PackedDataReader.ReadInt32(15400);
                                }
                                else
                                {
                                    // Turns the CursorKind test into 0 or 1, then compares that
                                    // with a stored value, so the result is again 0 or 1.
                                    drawFlag = (((int)CursorKind == PackedDataReader.ReadInt32(15392)) ? 1 : 0) == PackedDataReader.ReadInt32(15396) ? 1 : 0;
                                }

                                // Export paints every tile that passed the culling test, whatever
                                // drawFlag says.
                                if ((drawFlag | (isExport ? 1 : 0)) != 0)
                                {
                                    Rect tileRect = DrawingHelper.AdjustRect(cellRect, margin, margin);
                                    TransformGroup transform = new TransformGroup();
                                    // ReadMetadata sets IsLocked when the mirrored pass of a layer
                                    // scored best, and the flag travels with the element through
                                    // swaps. Such tiles get a stored matrix anchored at the tile's
                                    // top-right corner instead of a plain translation to its
                                    // top-left. DrawPage always draws at the origin, so the
                                    // transform alone places and orients the page.
                                    if (state.IsLocked)
                                    {
                                        transform.Children.Add(new MatrixTransform(PackedDataReader.ReadDouble(15408), PackedDataReader.ReadDouble(15416), PackedDataReader.ReadDouble(15424), PackedDataReader.ReadDouble(15432), tileRect.X + tileRect.Width, tileRect.Y));
                                    }
                                    else
                                    {
                                        transform.Children.Add(new TranslateTransform(tileRect.X, tileRect.Y));
                                    }

                                    // The pushed transform applies only to DrawPage. Pop restores
                                    // untransformed coordinates, which is why the border and shade
                                    // below use tileRect directly.
                                    dc.PushTransform(transform);
                                    Viewport viewport = null;
                                    if (NamedItems.ContainsKey(state.Name))
                                    {
                                        viewport = NamedItems[state.Name];
                                    }

                                    // The page rectangle starts at the transformed origin and has
                                    // the inset tile's size. Its corner radius is the border's
                                    // cornerRadius reduced by margin.
                                    DrawPage(dc, state.Name, isExport, PackedDataReader.ReadInt32(15440) != 0, new Rect(PackedDataReader.ReadDouble(15444), PackedDataReader.ReadDouble(15452), tileRect.Width, tileRect.Height), viewport, pageScale, cornerRadius - margin);
                                    dc.Pop();

                                    // The selected cell's rectangle is remembered for the drag
                                    // preview after the loop. The border is stroked twice around
                                    // tileRect, with pens built from the QueueHolder and Mosaic
                                    // brushes at stored widths.
                                    if (!isExport && OffsetX == cell)
                                    {
                                        selectedRect = cellRect;
                                        dc.DrawRoundedRectangle(null, new Pen(QueueHolder.Invoke(), PackedDataReader.ReadDouble(15460)), tileRect, cornerRadius, cornerRadius);
                                        dc.DrawRoundedRectangle(null, new Pen(Mosaic.Invoke(), PackedDataReader.ReadDouble(15468)), tileRect, cornerRadius, cornerRadius);
                                    }

                                    // Coefficients hold the per-part differences between this
                                    // cell's image summary and its layer's; ReadMetadata sets them
                                    // and SelectElement recomputes them. When present, a rectangle
                                    // in the cell's own average colour is laid over the tile, with
                                    // opacity taken from Delay and one coefficient. PropertiesById
                                    // must hold an entry for the cell here, or its indexer throws.
                                    if (state.Coefficients != null)
                                    {
                                        FileEntry entry = PropertiesById[cell];
                                        // Opacity grows with Delay and with the chosen
                                        // coefficient, and is replaced by a stored value once it
                                        // passes a stored cap. Delay 0 makes the product 0; if
                                        // that passes the cap check, the alpha byte is 0 and the
                                        // overlay is invisible.
                                        double shade = PackedDataReader.ReadDouble(15476) * Delay * (state.Coefficients[PackedDataReader.ReadInt32(15484)] / PackedDataReader.ReadDouble(15488));
                                        if (shade > PackedDataReader.ReadDouble(15496))
                                        {
                                            shade = PackedDataReader.ReadDouble(15504);
                                        }

                                        // Each channel is a stored factor times a value cast to
                                        // byte. The cast truncates, and in an unchecked context a
                                        // product above 255 wraps instead of clamping, so the
                                        // factors and averages must keep each product within
                                        // 0–255.
                                        Color shadeColor = Color.FromArgb(
                                            (byte)(PackedDataReader.ReadDouble(15512) * shade),
                                            (byte)(PackedDataReader.ReadDouble(15520) * entry.Red),
                                            (byte)(PackedDataReader.ReadDouble(15528) * entry.Green),
                                            (byte)(PackedDataReader.ReadDouble(15536) * entry.Blue));
                                        dc.DrawRectangle(new SolidColorBrush(shadeColor), null, tileRect);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // After an export the DrawingHelper image cache is cleared; interactive renders leave
            // it in place.
            if (isExport)
            {
                DrawingHelper.ClearImageCache();
            }

            container.Children.Add(visual);
            // The drag preview needs interactive display and a selected cell (OffsetX at or above
            // a stored threshold). ShowRulers must be set, which OnItemDown and OnItemUp do, and
            // CursorKind must not be one of two stored kinds. The direct cast of
            // ElementsById[OffsetX] needs the selected index to still have an element.
            if (OffsetX >= PackedDataReader.ReadInt32(15544) && !isExport)
            {
                CalibrationStateWithName selected = (CalibrationStateWithName)ElementsById[OffsetX];
                if (ShowRulers && (int)CursorKind != PackedDataReader.ReadInt32(15548) && (int)CursorKind != PackedDataReader.ReadInt32(15552))
                {
                    if (!selected.HasValidName())
                    {
                        // The preview is the selected tile's rectangle moved by the pointer travel
                        // from OriginPoint to LastPoint. For example, a tile at (100, 50) with the
                        // pointer moved from (120, 60) to (180, 90) is previewed at (160, 80). If
                        // the selected tile was culled or not painted in the loop, selectedRect is
                        // still default(Rect), so the preview has zero size at the drag offset.
                        Rect dragRect = new Rect(
                            selectedRect.X + (LastPoint.X - OriginPoint.X),
                            selectedRect.Y + (LastPoint.Y - OriginPoint.Y),
                            selectedRect.Width,
                            selectedRect.Height);
                        Viewport viewport = null;
                        if (NamedItems.ContainsKey(selected.Name))
                        {
                            viewport = NamedItems[selected.Name];
                        }

                        // This DrawPage overload draws into the container after visual was added,
                        // so the preview lies above all tiles. It receives a stored scale instead
                        // of pageScale and no corner radius.
                        DrawPage(container, selected.Name, isExport, PackedDataReader.ReadInt32(15556) != 0, dragRect, viewport, PackedDataReader.ReadDouble(15560));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a plain-text listing. While IsInitialized is set it is a fixed stored message.
        /// Otherwise it is four stored header strings followed by one line per cell that has an
        /// element, in row-major order. Each line joins stored separators with the row and column
        /// (each shifted by a stored offset), the element name, and SingletonHolder079 applied to
        /// that name.
        /// </summary>
        public override string GetStatusText()
        {
            if (IsInitialized)
            {
                return PackedStringReader.ReadString(29491);
            }

            StringBuilder text = new StringBuilder(PackedDataReader.ReadInt32(15568));
            text.Append(PackedStringReader.ReadString(29635));
            text.Append(PackedStringReader.ReadString(29712));
            text.Append(PackedStringReader.ReadString(29842));
            text.Append(PackedStringReader.ReadString(29986));
            for (int row = PackedDataReader.ReadInt32(15572); row < RowCount; row += PackedDataReader.ReadInt32(15632))
            {
                for (int column = PackedDataReader.ReadInt32(15576); column < ColumnCount; column += PackedDataReader.ReadInt32(15628))
                {
                    int cell = GetCellIndex(row, column);
                    if (ElementsById.ContainsKey(cell))
                    {
                        CalibrationStateWithName state = (CalibrationStateWithName)ElementsById[cell];
                        text.Append(string.Concat(
                            PackedStringReader.ReadString(30164),
                            row + PackedDataReader.ReadInt32(15592),
                            PackedStringReader.ReadString(30167),
                            column + PackedDataReader.ReadInt32(15604),
                            PackedStringReader.ReadString(11512),
                            state.Name,
                            PackedStringReader.ReadString(11512),
                            SingletonHolder079.Invoke(state.Name),
                            PackedStringReader.ReadString(8752)));
                    }
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Recomputes the grid from scratch. RowCount restarts at a stored base, RecalculateRows
        /// derives ColumnCount, and rows are added in stored steps until RowCount × ColumnCount
        /// reaches the minimum. With keepCellCount the minimum is the current cell count, so a new
        /// AspectRatio still leaves at least as many cells. For example, with a 4000 × 3000 mosaic
        /// and AspectRatio 1.0, r rows give about 1.33·r columns, so keeping 520 cells ends near 20
        /// rows.
        /// </summary>
        public override void SetEditMode(bool keepCellCount)
        {
            int minimumCells = PackedDataReader.ReadInt32(15636);
            if (keepCellCount)
            {
                minimumCells = RowCount * ColumnCount;
            }

            RowCount = PackedDataReader.ReadInt32(15640);
            RecalculateRows();
            while (RowCount * ColumnCount < minimumCells)
            {
                RowCount += PackedDataReader.ReadInt32(15644);
                RecalculateRows();
            }
        }

        /// <summary>
        /// Despite the name, this sets the column count from the row count. With MosaicHeight 3000,
        /// MosaicWidth 4000, 20 rows and AspectRatio 1.0, the cell is 150 wide and 4000 / 150 =
        /// 26.67 goes to InstanceHolder1.
        /// </summary>
        public void RecalculateRows()
        {
            double cellHeight = (double)MosaicHeight / RowCount;
            double cellWidth = AspectRatio * cellHeight;
            ColumnCount = (int)InstanceHolder1.Invoke(MosaicWidth / cellWidth);
        }

        /// <summary>
        /// Compares ColumnCount with SelfHolder059 applied to the exact column count MosaicWidth /
        /// cellWidth, returning one stored flag when they agree and another otherwise.
        /// RecalculateRows rounds the same quotient with InstanceHolder1 instead. The answer
        /// therefore depends on how the two helpers treat a fractional count such as 26.67.
        /// </summary>
        public bool HasWholeRows()
        {
            double cellHeight = (double)MosaicHeight / RowCount;
            double cellWidth = AspectRatio * cellHeight;
            if (ColumnCount == SelfHolder059.Invoke(MosaicWidth / cellWidth))
            {
                return PackedDataReader.ReadInt32(15648) != 0;
            }

            return PackedDataReader.ReadInt32(15652) != 0;
        }

        /// <summary>
        /// Accepts a caller's row count, then adds rows in stored steps until ColumnCount exceeds a
        /// stored bound. Counts at or below a stored minimum are ignored, and nothing is saved in
        /// that case. LoadViewSettings runs before RowCount changes. More rows make each cell
        /// shorter and, through AspectRatio, narrower, so ColumnCount grows with each step.
        /// SaveState runs only when the count was accepted.
        /// </summary>
        public void SetRowCount(int count)
        {
            if (count <= PackedDataReader.ReadInt32(15656))
            {
                return;
            }

            LoadViewSettings();
            RowCount = count;
            RecalculateRows();
            while (ColumnCount <= PackedDataReader.ReadInt32(15664))
            {
                RowCount += PackedDataReader.ReadInt32(15660);
                RecalculateRows();
            }

            SaveState();
        }

        /// <summary>
        /// Takes the smaller side of a cell times CellSpacing. With a height of 600, 20 rows and
        /// AspectRatio 1.5, the cell is 45 by 30, so the result is 30 times CellSpacing, scaled.
        /// </summary>
        public double ComputeCellSize(double width, double height)
        {
            double cellHeight = height / RowCount;
            double cellWidth = AspectRatio * cellHeight;
            double size = cellWidth < cellHeight ? cellWidth * CellSpacing : cellHeight * CellSpacing;
            return size * PackedDataReader.ReadDouble(15668);
        }

        /// <summary>
        /// Returns one cell's rectangle, offset by spacing horizontally and spacing / AspectRatio
        /// vertically, with its size reduced by stored multiples of those insets. Without snapping
        /// the size is also multiplied by a stored scale. With snapping the rectangle is rebuilt,
        /// applying SelfHolder059 to its position and InstanceHolder1 to its size. RenderContent
        /// passes its export flag as snapToPixels.
        /// </summary>
        public Rect GetCellRect(int row, int column, double spacing, double width, double height, bool snapToPixels)
        {
            double cellHeight = height / RowCount;
            double cellWidth = AspectRatio * cellHeight;
            double scale = PackedDataReader.ReadDouble(15676);
            if (snapToPixels)
            {
                scale = PackedDataReader.ReadDouble(15684);
            }

            // Dividing by AspectRatio makes the vertical inset the same fraction of the cell
            // height as spacing is of its width. With a 45 × 30 cell (AspectRatio 1.5) and spacing
            // 6, the vertical inset is 4, and 6/45 = 4/30.
            double verticalSpacing = spacing / AspectRatio;
            Rect rect = new Rect(
                column * cellWidth + spacing,
                row * cellHeight + verticalSpacing,
                (cellWidth - PackedDataReader.ReadDouble(15692) * spacing) * scale,
                (cellHeight - PackedDataReader.ReadDouble(15700) * verticalSpacing) * scale);
            if (snapToPixels)
            {
                rect = new Rect(
                    SelfHolder059.Invoke(column * cellWidth + spacing),
                    SelfHolder059.Invoke(row * cellHeight + verticalSpacing),
                    InstanceHolder1.Invoke(cellWidth - PackedDataReader.ReadDouble(15708) * spacing),
                    InstanceHolder1.Invoke(cellHeight - PackedDataReader.ReadDouble(15716) * verticalSpacing));
            }

            return rect;
        }

        /// <summary>
        /// Scans a square window radius cells wide, starting radius divided by a stored value
        /// before the given row and column. It returns a stored flag as soon as another in-grid
        /// cell in namesByCell carries the same name, and otherwise returns the default stored
        /// flag. In ReadMetadata, namesByCell holds only the names assigned so far, so the answer
        /// depends on the order in which cells are filled. string.Equals here is ordinal and
        /// case-sensitive.
        /// </summary>
        public bool IsLabelNearby(string name, int row, int column, Dictionary<int, string> namesByCell, int radius)
        {
            int firstRow = row - radius / PackedDataReader.ReadInt32(15724);
            int firstColumn = column - radius / PackedDataReader.ReadInt32(15728);
            bool result = PackedDataReader.ReadInt32(15732) != 0;
            for (int currentRow = firstRow; currentRow < firstRow + radius; currentRow += PackedDataReader.ReadInt32(15748))
            {
                for (int currentColumn = firstColumn; currentColumn < firstColumn + radius; currentColumn += PackedDataReader.ReadInt32(15744))
                {
                    // IsCellInRange is tested before GetCellIndex so off-grid window cells are
                    // never looked up, and the centre cell itself is excluded.
                    if (IsCellInRange(currentRow, currentColumn)
                        && (currentRow != row || currentColumn != column)
                        && namesByCell.ContainsKey(GetCellIndex(currentRow, currentColumn)))
                    {
                        string otherName = namesByCell[GetCellIndex(currentRow, currentColumn)];
                        if (name.Equals(otherName))
                        {
                            return PackedDataReader.ReadInt32(15740) != 0;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns up to a stored number of names, keeping only those for which IsLabelNearby
        /// returns true. FindPageOffset supplies a start index from the target brightness. The walk
        /// then moves outward on both sides, each step taking whichever neighbour's GetBrightness
        /// is closer to the target. This yields nearest-first order only when names is sorted by
        /// brightness.
        /// </summary>
        private List<string> GetNamesByMatch(
            List<string> names,
            double brightness,
            Dictionary<int, string> namesByCell,
            int row,
            int column,
            int radius)
        {
            int startIndex = FindPageOffset(brightness, names, PackedDataReader.ReadInt32(15752), names.Count);
            int limit = PackedDataReader.ReadInt32(15756);
            List<string> result = new List<string>();
            // The start name is tested alone before the two-sided walk. names must be non-empty
            // and startIndex must lie inside it, or this indexer throws.
            string first = names[startIndex];
            if (IsLabelNearby(first, row, column, namesByCell, radius))
            {
                result.Add(first);
            }

            int indexLow = startIndex - PackedDataReader.ReadInt32(15760);
            int indexHigh = startIndex + PackedDataReader.ReadInt32(15764);
            while (result.Count < limit)
            {
                // Stops once both sides are used up, so the result can be shorter than limit, or
                // even empty.
                if (indexLow < PackedDataReader.ReadInt32(15768) && indexHigh >= names.Count)
                {
                    break;
                }

                // Once the low side is exhausted only the high side advances; the next branch
                // handles the reverse. Both ends are checked before any indexing.
                if (indexLow < PackedDataReader.ReadInt32(15772))
                {
                    string name = names[indexHigh];
                    if (IsLabelNearby(name, row, column, namesByCell, radius))
                    {
                        result.Add(name);
                    }

                    indexHigh += PackedDataReader.ReadInt32(15776);
                }
                else if (indexHigh >= names.Count)
                {
                    string name = names[indexLow];
                    if (IsLabelNearby(name, row, column, namesByCell, radius))
                    {
                        result.Add(name);
                    }

                    indexLow -= PackedDataReader.ReadInt32(15780);
                }
                else
                {
                    // ExtraProperties must hold every name reached here. AnalyzeLayers fills it,
                    // which is why ReadMetadata calls it before matching. A tie in brightness
                    // distance goes to the high side.
                    FileEntry entryLow = ExtraProperties[names[indexLow]];
                    FileEntry entryHigh = ExtraProperties[names[indexHigh]];
                    if (Math.Abs(entryLow.GetBrightness() - brightness) < Math.Abs(entryHigh.GetBrightness() - brightness))
                    {
                        string name = names[indexLow];
                        if (IsLabelNearby(name, row, column, namesByCell, radius))
                        {
                            result.Add(name);
                        }

                        indexLow -= PackedDataReader.ReadInt32(15784);
                    }
                    else
                    {
                        string name = names[indexHigh];
                        if (IsLabelNearby(name, row, column, namesByCell, radius))
                        {
                            result.Add(name);
                        }

                        indexHigh += PackedDataReader.ReadInt32(15788);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Assigns a layer name to every grid cell from image statistics. It returns a two-entry
        /// message dictionary in three cases: there is no CurrentImage, Layers has fewer names than
        /// the neighbourhood needs, or IsCached is set and there are fewer cells than layers. After
        /// a full run it returns null. Past those early exits worker must be non-null, because
        /// progress is reported through it.
        /// </summary>
        public override Dictionary<string, string> ReadMetadata(BackgroundWorker worker)
        {
            if (CurrentImage == null)
            {
                Dictionary<string, string> noImage = new Dictionary<string, string>();
                noImage[PackedStringReader.ReadString(19056)] = PackedStringReader.ReadString(24908);
                noImage[PackedStringReader.ReadString(18989)] = PackedStringReader.ReadString(24939);
                return noImage;
            }

            int candidateCount = PackedDataReader.ReadInt32(15792);
            // radius is a stored multiple of GridSpacing plus a stored offset, and requiredCount
            // is radius squared, capped at the cell count. For example, radius 5 asks for 25 layer
            // names, but a 4 × 5 grid caps that at 20.
            int radius = PackedDataReader.ReadInt32(15796) * GridSpacing + PackedDataReader.ReadInt32(15800);
            int requiredCount = radius * radius;
            int cellCount = RowCount * ColumnCount;
            DrawingHelper.LogMessage(PackedStringReader.ReadString(24992) + cellCount);
            if (requiredCount > cellCount)
            {
                requiredCount = cellCount;
            }

            if (Layers.Count < requiredCount)
            {
                Dictionary<string, string> tooFew = new Dictionary<string, string>();
                tooFew[PackedStringReader.ReadString(19056)] = PackedStringReader.ReadString(25065);
                tooFew[PackedStringReader.ReadString(18989)] = string.Concat(
                    PackedStringReader.ReadString(25158),
                    requiredCount,
                    PackedStringReader.ReadString(25185),
                    GridSpacing,
                    PackedStringReader.ReadString(25270),
                    Layers.Count,
                    PackedStringReader.ReadString(25307));
                return tooFew;
            }

            // In IsCached mode every layer name needs a cell it could occupy, so a grid with fewer
            // cells than layers is rejected.
            if (IsCached && cellCount < Layers.Count)
            {
                Dictionary<string, string> tooMany = new Dictionary<string, string>();
                tooMany[PackedStringReader.ReadString(19056)] = PackedStringReader.ReadString(30172);
                tooMany[PackedStringReader.ReadString(18989)] = string.Concat(
                    PackedStringReader.ReadString(30251),
                    RowCount,
                    PackedStringReader.ReadString(30282),
                    ColumnCount,
                    PackedStringReader.ReadString(30303),
                    cellCount,
                    PackedStringReader.ReadString(30330),
                    Layers.Count,
                    PackedStringReader.ReadString(30413));
                return tooMany;
            }

            // Order matters here. LoadViewSettings runs first, and ElementsById is emptied so the
            // progress fraction below counts up from zero. AnalyzeCells fills RemovedIds and
            // PropertiesById, and AnalyzeLayers fills ExtraProperties; the matching below reads
            // all three.
            LoadViewSettings();
            ElementsById.Clear();
            worker.ReportProgress(PackedDataReader.ReadInt32(15876));
            AnalyzeCells(worker);
            DrawingHelper.EnsureLoaded();
            DrawingHelper.LogMessage(PackedStringReader.ReadString(25729));
            AnalyzeLayers(worker);
            DrawingHelper.EnsureLoaded();
            DrawingHelper.LogMessage(PackedStringReader.ReadString(25784));

            // namesByCell records each assignment as it happens. Cells are processed in RemovedIds
            // order, the growth order from AnalyzeCells, so IsLabelNearby sees only neighbours
            // placed earlier.
            Dictionary<int, string> namesByCell = new Dictionary<int, string>(RowCount * ColumnCount);
            List<string> shapeNames = GetShapeNames();
            foreach (int cell in RemovedIds)
            {
                int row = GetRow(cell);
                int column = GetColumn(cell);
                FileEntry cellEntry = PropertiesById[cell];
                // The brightness shortlist comes first; the DistanceTo search below looks only
                // inside it.
                List<string> sortedNames = GetNamesByMatch(shapeNames, cellEntry.GetBrightness(), namesByCell, row, column, radius);
                List<string> candidates = new List<string>();
                HashSet<int> usedIndexes = new HashSet<int>();
                // Picks up to candidateCount shortlist entries in increasing DistanceTo from the
                // cell's entry. Each round takes the nearest index not yet in usedIndexes, so no
                // entry is picked twice. If no remaining entry passes IsLabelNearby, the search
                // logs and stops with fewer candidates.
                while (candidates.Count < candidateCount)
                {
                    double bestDistance = PackedDataReader.ReadDouble(15880);
                    int bestIndex = PackedDataReader.ReadInt32(15888);
                    for (int index = PackedDataReader.ReadInt32(15892); index < sortedNames.Count; index += PackedDataReader.ReadInt32(15896))
                    {
                        if (!usedIndexes.Contains(index) && IsLabelNearby(sortedNames[index], row, column, namesByCell, radius))
                        {
                            FileEntry entry = ExtraProperties[sortedNames[index]];
                            double distance = entry.DistanceTo(cellEntry);
                            if (distance < bestDistance)
                            {
                                bestDistance = distance;
                                bestIndex = index;
                            }
                        }
                    }

                    // bestIndex still holding its stored sentinel means no qualifying entry was
                    // found in this round.
                    if (bestIndex == PackedDataReader.ReadInt32(15900))
                    {
                        DrawingHelper.LogMessage(PackedStringReader.ReadString(25835));
                        break;
                    }

                    usedIndexes.Add(bestIndex);
                    candidates.Add(sortedNames[bestIndex]);
                }

                // The candidate at a stored index is the starting best. An empty candidate list
                // makes this indexer throw ArgumentOutOfRangeException.
                double[] bestDifferences = cellEntry.Compare(ExtraProperties[candidates[PackedDataReader.ReadInt32(15904)]]);
                string bestName = candidates[PackedDataReader.ReadInt32(15908)];
                bool isMirrored = PackedDataReader.ReadInt32(15912) != 0;
                int bestFirstScore = PackedDataReader.ReadInt32(15924);
                int bestSecondScore = PackedDataReader.ReadInt32(15928);
                // Each candidate is scored over a stored number of passes that depends on
                // IsSnapEnabled; one stored pass number uses the Mirror() of the layer's entry.
                // Its per-part differences are compared with the current best over two stored
                // ranges of parts. firstScore counts the parts it improves in the first range, and
                // secondScore those in the second. For example, if a range covers three parts with
                // best differences 0.2, 0.3 and 0.1, and the candidate gives 0.1, 0.4 and 0.05,
                // that range scores 2.
                foreach (string candidate in candidates)
                {
                    int passCount = IsSnapEnabled ? PackedDataReader.ReadInt32(15936) : PackedDataReader.ReadInt32(15932);
                    for (int pass = PackedDataReader.ReadInt32(15940); pass < passCount; pass += PackedDataReader.ReadInt32(15992))
                    {
                        FileEntry entry = ExtraProperties[candidate];
                        if (pass == PackedDataReader.ReadInt32(15944))
                        {
                            entry = entry.Mirror();
                        }

                        double[] differences = cellEntry.Compare(entry);
                        int firstScore = PackedDataReader.ReadInt32(15948);
                        for (int part = PackedDataReader.ReadInt32(15952); part < PackedDataReader.ReadInt32(15964); part += PackedDataReader.ReadInt32(15960))
                        {
                            if (differences[part] < bestDifferences[part])
                            {
                                firstScore += PackedDataReader.ReadInt32(15956);
                            }
                        }

                        int secondScore = PackedDataReader.ReadInt32(15968);
                        for (int part = PackedDataReader.ReadInt32(15972); part < PackedDataReader.ReadInt32(15984); part += PackedDataReader.ReadInt32(15980))
                        {
                            if (differences[part] < bestDifferences[part])
                            {
                                secondScore += PackedDataReader.ReadInt32(15976);
                            }
                        }

                        // A candidate wins if either score beats the best seen so far for that
                        // score. Its differences then become the baseline that later candidates
                        // are measured against, and each best score only ever rises.
                        if (firstScore > bestFirstScore || secondScore > bestSecondScore)
                        {
                            bestDifferences = differences;
                            bestName = candidate;
                            isMirrored = pass == PackedDataReader.ReadInt32(15988);
                            if (firstScore > bestFirstScore)
                            {
                                bestFirstScore = firstScore;
                            }

                            if (secondScore > bestSecondScore)
                            {
                                bestSecondScore = secondScore;
                            }
                        }
                    }
                }

                // Coefficients keep the winning differences for RenderContent's shade and
                // SelectElement's recomputation. IsLocked records whether the mirrored pass won.
                CalibrationStateWithName state = new CalibrationStateWithName(bestName);
                state.Coefficients = bestDifferences;
                state.IsLocked = isMirrored;
                ElementsById[cell] = state;
                namesByCell[cell] = bestName;
                // Progress follows ElementsById.Count over the cell count, which grows as cells
                // are assigned because ElementsById was cleared first.
                worker.ReportProgress((int)SelfHolder059.Invoke(PackedDataReader.ReadDouble(15996) + PackedDataReader.ReadDouble(16004) * (PackedDataReader.ReadDouble(16012) * ElementsById.Count / (RowCount * ColumnCount))));
            }

            // In IsCached mode the goal is that every layer name is used. Names in Layers that no
            // cell received are collected. If any exist and enough cells hold repeated names, each
            // missing name takes over one of those cells.
            if (IsCached)
            {
                HashSet<string> placedNames = new HashSet<string>();
                foreach (int cell in RemovedIds)
                {
                    placedNames.Add(namesByCell[cell]);
                }

                HashSet<string> missingNames = new HashSet<string>();
                foreach (string name in Layers)
                {
                    if (!placedNames.Contains(name))
                    {
                        missingNames.Add(name);
                    }
                }

                DrawingHelper.LogMessage(string.Concat(
                    PackedStringReader.ReadString(25920),
                    Layers.Count,
                    PackedStringReader.ReadString(26011),
                    placedNames.Count,
                    PackedStringReader.ReadString(26042),
                    missingNames.Count));

                if (missingNames.Count > PackedDataReader.ReadInt32(16048))
                {
                    Dictionary<string, int> useCounts = new Dictionary<string, int>();
                    List<int> duplicateCells = new List<int>();
                    foreach (int cell in RemovedIds)
                    {
                        string name = namesByCell[cell];
                        if (useCounts.ContainsKey(name))
                        {
                            // The first cell holding a name is left out of duplicateCells, so
                            // every placed name keeps at least that cell. Only second and later
                            // occurrences, in RemovedIds order, can be reassigned.
                            useCounts[name] = PackedDataReader.ReadInt32(16052) + useCounts[name];
                            duplicateCells.Add(cell);
                        }
                        else
                        {
                            useCounts[name] = PackedDataReader.ReadInt32(16056);
                        }
                    }

                    // Replacement runs only when the repeated cells are at least as many as the
                    // missing names.
                    if (duplicateCells.Count >= missingNames.Count)
                    {
                        int replacedCount = PackedDataReader.ReadInt32(16060);
                        HashSet<int> replacedCells = new HashSet<int>();
                        // For each missing name, the duplicate cells nearest by DistanceTo become
                        // candidates, skipping cells already taken in replacedCells. They are
                        // scored with the same two-range, optional-mirror method as the first
                        // pass, but here the mirrored pass mirrors the cell's entry.
                        foreach (string missingName in missingNames)
                        {
                            FileEntry missingEntry = ExtraProperties[missingName];
                            List<int> candidateCells = new List<int>();
                            HashSet<int> usedIndexes = new HashSet<int>();
                            while (candidateCells.Count < candidateCount)
                            {
                                double bestDistance = PackedDataReader.ReadDouble(16064);
                                int bestIndex = PackedDataReader.ReadInt32(16072);
                                for (int index = PackedDataReader.ReadInt32(16076); index < duplicateCells.Count; index += PackedDataReader.ReadInt32(16080))
                                {
                                    int duplicateCell = duplicateCells[index];
                                    if (!usedIndexes.Contains(index) && !replacedCells.Contains(duplicateCell))
                                    {
                                        FileEntry cellEntry = PropertiesById[duplicateCell];
                                        double distance = missingEntry.DistanceTo(cellEntry);
                                        if (distance < bestDistance)
                                        {
                                            bestDistance = distance;
                                            bestIndex = index;
                                        }
                                    }
                                }

                                if (bestIndex == PackedDataReader.ReadInt32(16084))
                                {
                                    DrawingHelper.LogMessage(PackedStringReader.ReadString(25835));
                                    break;
                                }

                                usedIndexes.Add(bestIndex);
                                candidateCells.Add(duplicateCells[bestIndex]);
                            }

                            double[] bestDifferences = missingEntry.Compare(PropertiesById[candidateCells[PackedDataReader.ReadInt32(16088)]]);
                            int bestCell = candidateCells[PackedDataReader.ReadInt32(16092)];
                            bool isMirrored = PackedDataReader.ReadInt32(16096) != 0;
                            int bestFirstScore = PackedDataReader.ReadInt32(16108);
                            int bestSecondScore = PackedDataReader.ReadInt32(16112);
                            // position counts candidates in order, and bestPosition keeps the
                            // winner's count for the log message below.
                            int position = PackedDataReader.ReadInt32(16116);
                            int bestPosition = PackedDataReader.ReadInt32(16120);
                            foreach (int candidateCell in candidateCells)
                            {
                                int passCount = IsSnapEnabled ? PackedDataReader.ReadInt32(16128) : PackedDataReader.ReadInt32(16124);
                                for (int pass = PackedDataReader.ReadInt32(16132); pass < passCount; pass += PackedDataReader.ReadInt32(16184))
                                {
                                    FileEntry cellEntry = PropertiesById[candidateCell];
                                    if (pass == PackedDataReader.ReadInt32(16136))
                                    {
                                        cellEntry = cellEntry.Mirror();
                                    }

                                    double[] differences = cellEntry.Compare(missingEntry);
                                    int firstScore = PackedDataReader.ReadInt32(16140);
                                    for (int part = PackedDataReader.ReadInt32(16144); part < PackedDataReader.ReadInt32(16156); part += PackedDataReader.ReadInt32(16152))
                                    {
                                        if (differences[part] < bestDifferences[part])
                                        {
                                            firstScore += PackedDataReader.ReadInt32(16148);
                                        }
                                    }

                                    int secondScore = PackedDataReader.ReadInt32(16160);
                                    for (int part = PackedDataReader.ReadInt32(16164); part < PackedDataReader.ReadInt32(16176); part += PackedDataReader.ReadInt32(16172))
                                    {
                                        if (differences[part] < bestDifferences[part])
                                        {
                                            secondScore += PackedDataReader.ReadInt32(16168);
                                        }
                                    }

                                    if (firstScore > bestFirstScore || secondScore > bestSecondScore)
                                    {
                                        bestDifferences = differences;
                                        bestCell = candidateCell;
                                        isMirrored = pass == PackedDataReader.ReadInt32(16180);
                                        bestPosition = position;
                                        if (firstScore > bestFirstScore)
                                        {
                                            bestFirstScore = firstScore;
                                        }

                                        if (secondScore > bestSecondScore)
                                        {
                                            bestSecondScore = secondScore;
                                        }
                                    }
                                }

                                position += PackedDataReader.ReadInt32(16188);
                            }

                            CalibrationStateWithName state = new CalibrationStateWithName(missingName);
                            state.Coefficients = bestDifferences;
                            state.IsLocked = isMirrored;
                            string mirrorText = state.IsLocked ? PackedStringReader.ReadString(26096) : PackedStringReader.ReadString(26077);
                            DrawingHelper.LogMessage(string.Concat(
                                PackedStringReader.ReadString(26109),
                                bestPosition,
                                mirrorText,
                                PackedStringReader.ReadString(26128),
                                GetRow(bestCell),
                                PackedStringReader.ReadString(26139),
                                GetColumn(bestCell)));
                            // The winning cell now holds the missing name, and namesByCell is
                            // updated so the final tally counts it. The name it held remains at
                            // that name's first cell.
                            ElementsById[bestCell] = state;
                            namesByCell[bestCell] = missingName;
                            replacedCells.Add(bestCell);
                            replacedCount += PackedDataReader.ReadInt32(16224);
                            // Progress follows how many missing names have been placed out of all
                            // missing names.
                            worker.ReportProgress((int)SelfHolder059.Invoke(PackedDataReader.ReadDouble(16228) + PackedDataReader.ReadDouble(16236) * (replacedCount * PackedDataReader.ReadDouble(16244) / missingNames.Count)));
                        }
                    }
                }
            }

            // The final tally counts distinct names in use and layer names left unused, and logs
            // both. The method then returns null, unlike the early exits, which return message
            // dictionaries.
            HashSet<string> usedNames = new HashSet<string>();
            foreach (int cell in RemovedIds)
            {
                usedNames.Add(namesByCell[cell]);
            }

            HashSet<string> unusedNames = new HashSet<string>();
            foreach (string name in Layers)
            {
                if (!usedNames.Contains(name))
                {
                    unusedNames.Add(name);
                }
            }

            DrawingHelper.LogMessage(string.Concat(
                PackedStringReader.ReadString(26156),
                Layers.Count,
                PackedStringReader.ReadString(26011),
                usedNames.Count,
                PackedStringReader.ReadString(26042),
                unusedNames.Count));
            return null;
        }

        /// <summary>
        /// Builds RemovedIds, the visiting order of all cells, and computes a FileEntry for each
        /// cell from a rendered thumbnail. When IsLocked, seed cells are those whose thumbnail area
        /// contains a pixel meeting a stored test, checked at successive threshold levels. If too
        /// few seeds result, a centre cell is added. The seeds then grow outward round by round
        /// until every cell is listed. ReadMetadata assigns names in this order.
        /// </summary>
        private void AnalyzeCells(BackgroundWorker worker)
        {
            RemovedIds = new List<int>(RowCount * ColumnCount);
            // Indices come from GetCellIndex, whose stride is wider than a row of cells.
            SelectionFlags = new BitArray(GetCellIndex(RowCount, 0));
            RenderTargetBitmap thumbnail = RenderThumbnail(PackedDataReader.ReadInt32(16280));
            if (IsLocked)
            {
                for (int levelCount = PackedDataReader.ReadInt32(16284), level = PackedDataReader.ReadInt32(16288); level < levelCount; level += PackedDataReader.ReadInt32(16404))
                {
                    double upper = PackedDataReader.ReadInt32(16292) - level * PackedDataReader.ReadInt32(16296);
                    double lower = upper - PackedDataReader.ReadDouble(16300);
                    // Each level builds a Tile from the thumbnail. The upper threshold falls by a
                    // stored step per level, and the lower one sits a stored distance below it, so
                    // earlier levels seed cells before later ones.
                    Tile tile = new Tile(thumbnail, (float)upper, (float)lower, PackedDataReader.ReadInt32(16308), PackedDataReader.ReadSingle(16312));
                    for (int row = PackedDataReader.ReadInt32(16316); row < RowCount; row += PackedDataReader.ReadInt32(16376))
                    {
                        for (int column = PackedDataReader.ReadInt32(16320); column < ColumnCount; column += PackedDataReader.ReadInt32(16372))
                        {
                            int cell = GetCellIndex(row, column);
                            // Cells seeded at an earlier level are skipped here.
                            if (SelectionFlags[cell])
                            {
                                continue;
                            }

                            // Cell size in tile pixels follows the rule used elsewhere: height
                            // from RowCount, width from AspectRatio, with the tile height scaled
                            // by a stored factor.
                            double cellHeight = tile.Height * PackedDataReader.ReadDouble(16324) / RowCount;
                            double cellWidth = AspectRatio * cellHeight;
                            int left = (int)SelfHolder059.Invoke(column * cellWidth);
                            int top = (int)SelfHolder059.Invoke(row * cellHeight);
                            int right = (int)SelfHolder059.Invoke((column + PackedDataReader.ReadInt32(16332)) * cellWidth);
                            int bottom = (int)SelfHolder059.Invoke((row + PackedDataReader.ReadInt32(16336)) * cellHeight);
                            bool found = PackedDataReader.ReadInt32(16340) != 0;
                            for (int x = left; x < right; x += PackedDataReader.ReadInt32(16364))
                            {
                                for (int y = top; y < bottom; y += PackedDataReader.ReadInt32(16360))
                                {
                                    // Pixels outside the tile are ignored. The first pixel for
                                    // which InstanceHolder23 returns the stored value marks the
                                    // cell, and both pixel loops stop early.
                                    if (x >= PackedDataReader.ReadInt32(16344) && x < tile.Width
                                        && y >= PackedDataReader.ReadInt32(16348) && y < tile.Height
                                        && InstanceHolder23.Invoke(tile.Pixels, x, y) == PackedDataReader.ReadInt32(16352))
                                    {
                                        found = PackedDataReader.ReadInt32(16356) != 0;
                                        break;
                                    }
                                }

                                if (found)
                                {
                                    break;
                                }
                            }

                            if (found)
                            {
                                SelectionFlags[cell] = PackedDataReader.ReadInt32(16368) != 0;
                                RemovedIds.Add(cell);
                            }
                        }
                    }

                    worker.ReportProgress((int)SelfHolder059.Invoke(PackedDataReader.ReadDouble(16380) + PackedDataReader.ReadDouble(16388) * (level * PackedDataReader.ReadDouble(16396) / levelCount)));
                }
            }

            DrawingHelper.LogMessage(PackedStringReader.ReadString(26211) + RemovedIds.Count);
            // When no more than a stored number of seeds exist, the cell at RowCount and
            // ColumnCount each divided by a stored value is added, giving the growth loop a start.
            if (RemovedIds.Count <= PackedDataReader.ReadInt32(16408))
            {
                int centerCell = GetCellIndex(RowCount / PackedDataReader.ReadInt32(16412), ColumnCount / PackedDataReader.ReadInt32(16416));
                SelectionFlags[centerCell] = PackedDataReader.ReadInt32(16420) != 0;
                RemovedIds.Add(centerCell);
            }

            // The loop ends only once RemovedIds holds exactly RowCount * ColumnCount cells.
            // Marking each added cell in SelectionFlags is what stops it from being collected
            // again.
            while (RemovedIds.Count < RowCount * ColumnCount)
            {
                // One growth round: every listed cell adds the unvisited in-grid cells at eight
                // stored offsets around it. The HashSet collapses a cell reached from several
                // listed cells into one entry, so each round appends distinct cells.
                HashSet<int> neighbours = new HashSet<int>();
                foreach (int cell in RemovedIds)
                {
                    int row = GetRow(cell);
                    int column = GetColumn(cell);

                    int neighbourRow = row - PackedDataReader.ReadInt32(16424);
                    int neighbourColumn = column - PackedDataReader.ReadInt32(16428);
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row - PackedDataReader.ReadInt32(16432);
                    neighbourColumn = column;
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row - PackedDataReader.ReadInt32(16436);
                    neighbourColumn = column + PackedDataReader.ReadInt32(16440);
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row;
                    neighbourColumn = column - PackedDataReader.ReadInt32(16444);
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row;
                    neighbourColumn = column + PackedDataReader.ReadInt32(16448);
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row + PackedDataReader.ReadInt32(16452);
                    neighbourColumn = column - PackedDataReader.ReadInt32(16456);
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row + PackedDataReader.ReadInt32(16460);
                    neighbourColumn = column;
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }

                    neighbourRow = row + PackedDataReader.ReadInt32(16464);
                    neighbourColumn = column + PackedDataReader.ReadInt32(16468);
                    if (IsCellInRange(neighbourRow, neighbourColumn) && !SelectionFlags[GetCellIndex(neighbourRow, neighbourColumn)])
                    {
                        neighbours.Add(GetCellIndex(neighbourRow, neighbourColumn));
                    }
                }

                foreach (int neighbour in neighbours)
                {
                    SelectionFlags[neighbour] = PackedDataReader.ReadInt32(16472) != 0;
                    RemovedIds.Add(neighbour);
                }
            }

            // Once the order is fixed, each cell's FileEntry is computed from its area in the
            // thumbnail's pixel bytes, with position and size truncated to whole pixels. A null
            // entry removes any earlier value stored at that index.
            byte[] pixels = DrawingHelper.GetPixelBytes(thumbnail);
            double rowHeight = (double)thumbnail.PixelHeight / RowCount;
            double columnWidth = AspectRatio * rowHeight;
            for (int row = PackedDataReader.ReadInt32(16476); row < RowCount; row += PackedDataReader.ReadInt32(16516))
            {
                for (int column = PackedDataReader.ReadInt32(16480); column < ColumnCount; column += PackedDataReader.ReadInt32(16512))
                {
                    FileEntry entry = ComputeEntry(pixels, (int)(column * columnWidth), (int)(row * rowHeight), (int)columnWidth, (int)rowHeight, AspectRatio, PackedDataReader.ReadInt32(16484) != 0, thumbnail.PixelWidth, thumbnail.PixelHeight, null);
                    int cell = GetCellIndex(row, column);
                    if (entry != null)
                    {
                        PropertiesById[cell] = entry;
                    }
                    else if (PropertiesById.ContainsKey(cell))
                    {
                        PropertiesById.Remove(cell);
                    }

                    worker.ReportProgress((int)SelfHolder059.Invoke(PackedDataReader.ReadDouble(16488) + PackedDataReader.ReadDouble(16496) * (PackedDataReader.ReadDouble(16504) * PropertiesById.Count / (RowCount * ColumnCount))));
                }
            }
        }

        /// <summary>
        /// Fills a fresh ExtraProperties with one FileEntry per distinct name in Layers. Each image
        /// is loaded and copied to a render target for its pixel bytes, and the name's saved
        /// viewport from NamedItems is passed along. A repeated name is skipped, but progress still
        /// advances by its position in Layers.
        /// </summary>
        private void AnalyzeLayers(BackgroundWorker worker)
        {
            ExtraProperties = new Dictionary<string, FileEntry>();
            for (int index = PackedDataReader.ReadInt32(16520); index < Layers.Count; index += PackedDataReader.ReadInt32(16576))
            {
                string name = (string)Layers[index];
                if (!ExtraProperties.ContainsKey(name))
                {
                    BitmapImage image = LoadBitmap(name, PackedDataReader.ReadInt32(16524) != 0, PackedDataReader.ReadInt32(16528));
                    RenderTargetBitmap bitmap = DrawingHelper.RenderCopy(image);
                    byte[] pixels = DrawingHelper.GetPixelBytes(bitmap);
                    Viewport viewport = null;
                    if (NamedItems.ContainsKey(name))
                    {
                        viewport = NamedItems[name];
                    }

                    // The whole bitmap is passed with a stored fit flag, so the measured region
                    // comes from AspectRatio or from the viewport set through ApplyItemZoom.
                    FileEntry entry = ComputeEntry(pixels, PackedDataReader.ReadInt32(16532), PackedDataReader.ReadInt32(16536), PackedDataReader.ReadInt32(16540), PackedDataReader.ReadInt32(16544), AspectRatio, PackedDataReader.ReadInt32(16548) != 0, bitmap.PixelWidth, bitmap.PixelHeight, viewport);
                    if (entry != null)
                    {
                        ExtraProperties[name] = entry;
                    }
                }

                worker.ReportProgress((int)SelfHolder059.Invoke(PackedDataReader.ReadDouble(16552) + PackedDataReader.ReadDouble(16560) * (PackedDataReader.ReadDouble(16568) * index / Layers.Count)));
            }
        }

        /// <summary>
        /// Summarises a pixel region as mean red, green, blue and alpha. It also keeps mean colours
        /// in four regions split at one pair of lines and in nine regions split at two pairs;
        /// ReadMetadata and SelectElement compare these parts. With fitToRatio the given region is
        /// replaced, by the viewport area when one exists. Otherwise it becomes an area of the
        /// given ratio spanning the image's full height or full width.
        /// </summary>
        private FileEntry ComputeEntry(byte[] pixels, int left, int top, int width, int height, double ratio, bool fitToRatio, int imageWidth, int imageHeight, Viewport viewport)
        {
            FileEntry entry = new FileEntry();
            if (fitToRatio)
            {
                if (viewport != null)
                {
                    Size imageSize = new Size(imageWidth, imageHeight);
                    Rect area = CanvasBase.ComputeViewport(imageSize, new Size(PackedDataReader.ReadDouble(16580) * ratio, PackedDataReader.ReadDouble(16588)), viewport);
                    left = (int)area.X;
                    top = (int)area.Y;
                    width = (int)area.Width;
                    height = (int)area.Height;
                }
                else if ((double)imageWidth / imageHeight >= ratio)
                {
                    // Images wider than the ratio keep full height and crop width. For example, a
                    // 400 × 300 image with ratio 1.0 gives height 300 and width 300, and left is
                    // the 100 spare columns divided by a stored divisor.
                    top = PackedDataReader.ReadInt32(16596);
                    height = imageHeight;
                    width = (int)(ratio * height);
                    left = (imageWidth - width) / PackedDataReader.ReadInt32(16600);
                }
                else
                {
                    // Images narrower than the ratio keep full width and crop height, with height
                    // = width / ratio truncated to an int.
                    left = PackedDataReader.ReadInt32(16604);
                    width = imageWidth;
                    height = (int)(width / ratio);
                    top = (imageHeight - height) / PackedDataReader.ReadInt32(16608);
                }
            }

            int halfX = left + width / PackedDataReader.ReadInt32(16612);
            int halfY = top + height / PackedDataReader.ReadInt32(16616);
            int thirdX = left + width / PackedDataReader.ReadInt32(16620);
            int twoThirdsX = left + PackedDataReader.ReadInt32(16624) * width / PackedDataReader.ReadInt32(16628);
            int thirdY = top + height / PackedDataReader.ReadInt32(16632);
            int twoThirdsY = top + PackedDataReader.ReadInt32(16636) * height / PackedDataReader.ReadInt32(16640);

            int totalCount = PackedDataReader.ReadInt32(16644);
            int topLeftCount = PackedDataReader.ReadInt32(16648);
            int topRightCount = PackedDataReader.ReadInt32(16652);
            int bottomLeftCount = PackedDataReader.ReadInt32(16656);
            int bottomRightCount = PackedDataReader.ReadInt32(16660);
            int gridTopLeftCount = PackedDataReader.ReadInt32(16664);
            int gridTopCenterCount = PackedDataReader.ReadInt32(16668);
            int gridTopRightCount = PackedDataReader.ReadInt32(16672);
            int gridMiddleLeftCount = PackedDataReader.ReadInt32(16676);
            int gridCenterCount = PackedDataReader.ReadInt32(16680);
            int gridMiddleRightCount = PackedDataReader.ReadInt32(16684);
            int gridBottomLeftCount = PackedDataReader.ReadInt32(16688);
            int gridBottomCenterCount = PackedDataReader.ReadInt32(16692);
            int gridBottomRightCount = PackedDataReader.ReadInt32(16696);
            // The row stride is imageWidth times a stored multiplier, with no padding. Blue is
            // read from the pixel's first byte and the other channels from stored offsets, each
            // divided by a stored scale.
            int stride = imageWidth * PackedDataReader.ReadInt32(16700);

            for (int x = left; x < left + width; x += PackedDataReader.ReadInt32(16820))
            {
                for (int y = top; y < top + height; y += PackedDataReader.ReadInt32(16816))
                {
                    // Viewport areas and cell rectangles can reach past the image, so those pixels
                    // are skipped and not counted.
                    if (x < PackedDataReader.ReadInt32(16704) || x >= imageWidth || y < PackedDataReader.ReadInt32(16708) || y >= imageHeight)
                    {
                        continue;
                    }

                    int offset = y * stride + PackedDataReader.ReadInt32(16712) * x;
                    double red = pixels[offset + PackedDataReader.ReadInt32(16716)] / PackedDataReader.ReadDouble(16720);
                    double green = pixels[offset + PackedDataReader.ReadInt32(16728)] / PackedDataReader.ReadDouble(16732);
                    double blue = pixels[offset] / PackedDataReader.ReadDouble(16740);
                    double alpha = pixels[offset + PackedDataReader.ReadInt32(16748)] / PackedDataReader.ReadDouble(16752);
                    entry.Alpha += alpha;
                    entry.Red += red;
                    entry.Green += green;
                    entry.Blue += blue;
                    totalCount += PackedDataReader.ReadInt32(16760);

                    // Pixels on a split line go to the left or top region because the tests use
                    // <=. The four branches cover every case, so each pixel lands in one quadrant.
                    if (x <= halfX && y <= halfY)
                    {
                        entry.TopLeftRed += red;
                        entry.TopLeftGreen += green;
                        entry.TopLeftBlue += blue;
                        topLeftCount += PackedDataReader.ReadInt32(16764);
                    }
                    else if (x <= halfX && y > halfY)
                    {
                        entry.BottomLeftRed += red;
                        entry.BottomLeftGreen += green;
                        entry.BottomLeftBlue += blue;
                        bottomLeftCount += PackedDataReader.ReadInt32(16768);
                    }
                    else if (x > halfX && y <= halfY)
                    {
                        entry.TopRightRed += red;
                        entry.TopRightGreen += green;
                        entry.TopRightBlue += blue;
                        topRightCount += PackedDataReader.ReadInt32(16772);
                    }
                    else if (x > halfX && y > halfY)
                    {
                        entry.BottomRightRed += red;
                        entry.BottomRightGreen += green;
                        entry.BottomRightBlue += blue;
                        bottomRightCount += PackedDataReader.ReadInt32(16776);
                    }

                    // The nine-region grid is tested separately from the quadrants, so each pixel
                    // adds to one quadrant and one grid region.
                    if (x <= thirdX && y <= thirdY)
                    {
                        entry.GridTopLeftRed += red;
                        entry.GridTopLeftGreen += green;
                        entry.GridTopLeftBlue += blue;
                        gridTopLeftCount += PackedDataReader.ReadInt32(16780);
                    }
                    else if (x <= thirdX && y > thirdY && y <= twoThirdsY)
                    {
                        entry.GridMiddleLeftRed += red;
                        entry.GridMiddleLeftGreen += green;
                        entry.GridMiddleLeftBlue += blue;
                        gridMiddleLeftCount += PackedDataReader.ReadInt32(16784);
                    }
                    else if (x <= thirdX && y > twoThirdsY)
                    {
                        entry.GridBottomLeftRed += red;
                        entry.GridBottomLeftGreen += green;
                        entry.GridBottomLeftBlue += blue;
                        gridBottomLeftCount += PackedDataReader.ReadInt32(16788);
                    }
                    else if (x > thirdX && x <= twoThirdsX && y <= thirdY)
                    {
                        entry.GridTopCenterRed += red;
                        entry.GridTopCenterGreen += green;
                        entry.GridTopCenterBlue += blue;
                        gridTopCenterCount += PackedDataReader.ReadInt32(16792);
                    }
                    else if (x > thirdX && x <= twoThirdsX && y > thirdY && y <= twoThirdsY)
                    {
                        entry.GridCenterRed += red;
                        entry.GridCenterGreen += green;
                        entry.GridCenterBlue += blue;
                        gridCenterCount += PackedDataReader.ReadInt32(16796);
                    }
                    else if (x > thirdX && x <= twoThirdsX && y > twoThirdsY)
                    {
                        entry.GridBottomCenterRed += red;
                        entry.GridBottomCenterGreen += green;
                        entry.GridBottomCenterBlue += blue;
                        gridBottomCenterCount += PackedDataReader.ReadInt32(16800);
                    }
                    else if (x > twoThirdsX && y <= thirdY)
                    {
                        entry.GridTopRightRed += red;
                        entry.GridTopRightGreen += green;
                        entry.GridTopRightBlue += blue;
                        gridTopRightCount += PackedDataReader.ReadInt32(16804);
                    }
                    else if (x > twoThirdsX && y > thirdY && y <= twoThirdsY)
                    {
                        entry.GridMiddleRightRed += red;
                        entry.GridMiddleRightGreen += green;
                        entry.GridMiddleRightBlue += blue;
                        gridMiddleRightCount += PackedDataReader.ReadInt32(16808);
                    }
                    else if (x > twoThirdsX && y > twoThirdsY)
                    {
                        entry.GridBottomRightRed += red;
                        entry.GridBottomRightGreen += green;
                        entry.GridBottomRightBlue += blue;
                        gridBottomRightCount += PackedDataReader.ReadInt32(16812);
                    }
                }
            }

            // Means are taken only over counted pixels. When no pixel is counted the overall sums
            // stay zero, and empty regions that fall back to the overall mean get those zeros.
            if (totalCount > PackedDataReader.ReadInt32(16824))
            {
                entry.Alpha /= totalCount;
                entry.Red /= totalCount;
                entry.Green /= totalCount;
                entry.Blue /= totalCount;
            }

            if (topLeftCount > PackedDataReader.ReadInt32(16828))
            {
                entry.TopLeftRed /= topLeftCount;
                entry.TopLeftGreen /= topLeftCount;
                entry.TopLeftBlue /= topLeftCount;
            }
            else
            {
                entry.TopLeftRed = entry.Red;
                entry.TopLeftGreen = entry.Green;
                entry.TopLeftBlue = entry.Blue;
            }

            if (topRightCount > PackedDataReader.ReadInt32(16832))
            {
                entry.TopRightRed /= topRightCount;
                entry.TopRightGreen /= topRightCount;
                entry.TopRightBlue /= topRightCount;
            }
            else
            {
                entry.TopRightRed = entry.Red;
                entry.TopRightGreen = entry.Green;
                entry.TopRightBlue = entry.Blue;
            }

            if (bottomLeftCount > PackedDataReader.ReadInt32(16836))
            {
                entry.BottomLeftRed /= bottomLeftCount;
                entry.BottomLeftGreen /= bottomLeftCount;
                entry.BottomLeftBlue /= bottomLeftCount;
            }
            else
            {
                entry.BottomLeftRed = entry.Red;
                entry.BottomLeftGreen = entry.Green;
                entry.BottomLeftBlue = entry.Blue;
            }

            if (bottomRightCount > PackedDataReader.ReadInt32(16840))
            {
                entry.BottomRightRed /= bottomRightCount;
                entry.BottomRightGreen /= bottomRightCount;
                entry.BottomRightBlue /= bottomRightCount;
            }
            else
            {
                entry.BottomRightRed = entry.Red;
                entry.BottomRightGreen = entry.Green;
                entry.BottomRightBlue = entry.Blue;
            }

            if (gridTopLeftCount > PackedDataReader.ReadInt32(16844))
            {
                entry.GridTopLeftRed /= gridTopLeftCount;
                entry.GridTopLeftGreen /= gridTopLeftCount;
                entry.GridTopLeftBlue /= gridTopLeftCount;
            }
            else
            {
                // An empty top-left grid region takes stored constant values, whereas every other
                // empty region copies the overall mean.
                entry.GridTopLeftRed = PackedDataReader.ReadDouble(16848);
                entry.GridTopLeftGreen = PackedDataReader.ReadDouble(16856);
                entry.GridTopLeftBlue = PackedDataReader.ReadDouble(16864);
            }

            if (gridTopCenterCount > PackedDataReader.ReadInt32(16872))
            {
                entry.GridTopCenterRed /= gridTopCenterCount;
                entry.GridTopCenterGreen /= gridTopCenterCount;
                entry.GridTopCenterBlue /= gridTopCenterCount;
            }
            else
            {
                entry.GridTopCenterRed = entry.Red;
                entry.GridTopCenterGreen = entry.Green;
                entry.GridTopCenterBlue = entry.Blue;
            }

            if (gridTopRightCount > PackedDataReader.ReadInt32(16876))
            {
                entry.GridTopRightRed /= gridTopRightCount;
                entry.GridTopRightGreen /= gridTopRightCount;
                entry.GridTopRightBlue /= gridTopRightCount;
            }
            else
            {
                entry.GridTopRightRed = entry.Red;
                entry.GridTopRightGreen = entry.Green;
                entry.GridTopRightBlue = entry.Blue;
            }

            if (gridMiddleLeftCount > PackedDataReader.ReadInt32(16880))
            {
                entry.GridMiddleLeftRed /= gridMiddleLeftCount;
                entry.GridMiddleLeftGreen /= gridMiddleLeftCount;
                entry.GridMiddleLeftBlue /= gridMiddleLeftCount;
            }
            else
            {
                entry.GridMiddleLeftRed = entry.Red;
                entry.GridMiddleLeftGreen = entry.Green;
                entry.GridMiddleLeftBlue = entry.Blue;
            }

            if (gridCenterCount > PackedDataReader.ReadInt32(16884))
            {
                entry.GridCenterRed /= gridCenterCount;
                entry.GridCenterGreen /= gridCenterCount;
                entry.GridCenterBlue /= gridCenterCount;
            }
            else
            {
                entry.GridCenterRed = entry.Red;
                entry.GridCenterGreen = entry.Green;
                entry.GridCenterBlue = entry.Blue;
            }

            if (gridMiddleRightCount > PackedDataReader.ReadInt32(16888))
            {
                entry.GridMiddleRightRed /= gridMiddleRightCount;
                entry.GridMiddleRightGreen /= gridMiddleRightCount;
                entry.GridMiddleRightBlue /= gridMiddleRightCount;
            }
            else
            {
                entry.GridMiddleRightRed = entry.Red;
                entry.GridMiddleRightGreen = entry.Green;
                entry.GridMiddleRightBlue = entry.Blue;
            }

            if (gridBottomLeftCount > PackedDataReader.ReadInt32(16892))
            {
                entry.GridBottomLeftRed /= gridBottomLeftCount;
                entry.GridBottomLeftGreen /= gridBottomLeftCount;
                entry.GridBottomLeftBlue /= gridBottomLeftCount;
            }
            else
            {
                entry.GridBottomLeftRed = entry.Red;
                entry.GridBottomLeftGreen = entry.Green;
                entry.GridBottomLeftBlue = entry.Blue;
            }

            if (gridBottomCenterCount > PackedDataReader.ReadInt32(16896))
            {
                entry.GridBottomCenterRed /= gridBottomCenterCount;
                entry.GridBottomCenterGreen /= gridBottomCenterCount;
                entry.GridBottomCenterBlue /= gridBottomCenterCount;
            }
            else
            {
                entry.GridBottomCenterRed = entry.Red;
                entry.GridBottomCenterGreen = entry.Green;
                entry.GridBottomCenterBlue = entry.Blue;
            }

            if (gridBottomRightCount > PackedDataReader.ReadInt32(16900))
            {
                entry.GridBottomRightRed /= gridBottomRightCount;
                entry.GridBottomRightGreen /= gridBottomRightCount;
                entry.GridBottomRightBlue /= gridBottomRightCount;
            }
            else
            {
                entry.GridBottomRightRed = entry.Red;
                entry.GridBottomRightGreen = entry.Green;
                entry.GridBottomRightBlue = entry.Blue;
            }

            return entry;
        }

        /// <summary>
        /// Maps AspectRatio back to a level by testing nine stored ratios in order, each within its
        /// own stored tolerance. It returns the level of the first match, or a stored default if
        /// none matches.
        /// </summary>
        public int GetScaleLevel()
        {
            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(16904)) < PackedDataReader.ReadDouble(16912))
            {
                return PackedDataReader.ReadInt32(16920);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(16924)) < PackedDataReader.ReadDouble(16932))
            {
                return PackedDataReader.ReadInt32(16940);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(16944)) < PackedDataReader.ReadDouble(16952))
            {
                return PackedDataReader.ReadInt32(16960);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(16964)) < PackedDataReader.ReadDouble(16972))
            {
                return PackedDataReader.ReadInt32(16980);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(16984)) < PackedDataReader.ReadDouble(16992))
            {
                return PackedDataReader.ReadInt32(17000);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(17004)) < PackedDataReader.ReadDouble(17012))
            {
                return PackedDataReader.ReadInt32(17020);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(17024)) < PackedDataReader.ReadDouble(17032))
            {
                return PackedDataReader.ReadInt32(17040);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(17044)) < PackedDataReader.ReadDouble(17052))
            {
                return PackedDataReader.ReadInt32(17060);
            }

            if (Math.Abs(AspectRatio - PackedDataReader.ReadDouble(17064)) < PackedDataReader.ReadDouble(17072))
            {
                return PackedDataReader.ReadInt32(17080);
            }

            return PackedDataReader.ReadInt32(17084);
        }

        /// <summary>
        /// Counts grid positions, not stored elements, so cells without an element are included.
        /// </summary>
        public override int GetElementCount()
        {
            return RowCount * ColumnCount;
        }

        /// <summary>
        /// Starts a press. CursorKind is reset to a stored kind, and the press ends at once if that
        /// kind is one of two stored kinds. A press on no cell calls LoadOffsetX. On the stored
        /// click count, pressing the already selected cell with either of two stored keys held also
        /// calls LoadOffsetX. Otherwise LoadOffsetY runs and the cell becomes OffsetX. For an
        /// element whose HasValidName is false, OnSizeChanged runs and ImageCodecHolder is invoked
        /// with the canvas.
        /// </summary>
        public override void OnMouseDown(DrawingCanvas canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            CursorKind = (SequenceStep)PackedDataReader.ReadInt32(17088);
            if ((int)CursorKind == PackedDataReader.ReadInt32(17092) || (int)CursorKind == PackedDataReader.ReadInt32(17096))
            {
                return;
            }

            int cell = HitTest(point, width, height);
            if (cell < PackedDataReader.ReadInt32(17100))
            {
                LoadOffsetX();
                return;
            }

            if (e.ClickCount == PackedDataReader.ReadInt32(17104))
            {
                if (OffsetX == cell
                    && (Keyboard.IsKeyDown((Key)PackedDataReader.ReadInt32(17108)) || Keyboard.IsKeyDown((Key)PackedDataReader.ReadInt32(17112))))
                {
                    LoadOffsetX();
                    return;
                }

                // A hit from HitTest is always a key of ElementsById, so this lookup finds an
                // element.
                CalibrationState state = ElementsById[cell];
                LoadOffsetY();
                OffsetX = cell;
                if (!state.HasValidName())
                {
                    OnSizeChanged(width, height);
                    ImageCodecHolder.Invoke(canvas, Zinnia.Invoke());
                }
            }
        }

        /// <summary>
        /// ShowRulers is one of the conditions RenderContent checks before drawing the drag
        /// preview.
        /// </summary>
        public override void OnItemDown(DrawingCanvas canvas, Point point, double width, double height)
        {
            ShowRulers = PackedDataReader.ReadInt32(17120) != 0;
        }

        /// <summary>
        /// Ends a drag. The swap runs only when a cell is selected and CursorKind is not one of two
        /// stored kinds. Releasing over a different hit cell then swaps the two elements, so each
        /// name, with its IsLocked flag and Coefficients object, moves to the other cell.
        /// OnSizeChanged runs whenever a cell was selected, and CursorKind is reset in every case.
        /// </summary>
        public override void OnItemUp(DrawingCanvas canvas, Point point, double width, double height, MouseButtonEventArgs e)
        {
            ShowRulers = PackedDataReader.ReadInt32(17124) != 0;
            if (OffsetX >= PackedDataReader.ReadInt32(17128))
            {
                ImageCodecHolder.Invoke(canvas, NotifierHolder.Invoke());
                if ((int)CursorKind != PackedDataReader.ReadInt32(17132) && (int)CursorKind != PackedDataReader.ReadInt32(17136))
                {
                    int cell = HitTest(point, width, height);
                    if (cell >= PackedDataReader.ReadInt32(17140) && OffsetX != cell)
                    {
                        CalibrationStateWithName selected = (CalibrationStateWithName)ElementsById[OffsetX];
                        if (!selected.HasValidName())
                        {
                            CalibrationStateWithName target = (CalibrationStateWithName)ElementsById[cell];
                            ElementsById[OffsetX] = target;
                            ElementsById[cell] = selected;
                            // Coefficients compare a cell's image summary with its name's summary,
                            // so after the swap both positions are recomputed through
                            // SelectElement. Only then does the selection move to the target cell.
                            SelectElement(OffsetX);
                            SelectElement(cell);
                            OffsetX = cell;
                        }
                    }
                }

                OnSizeChanged(width, height);
            }

            CursorKind = (SequenceStep)PackedDataReader.ReadInt32(17144);
        }

        /// <summary>
        /// Despite the name, recomputes the Coefficients of the element at index. It compares the
        /// cell's FileEntry from PropertiesById with its name's entry from ExtraProperties,
        /// mirrored when IsLocked, as ReadMetadata does. It returns unchanged when any table is
        /// null or at or below a stored size, when the index has no element, or when the element is
        /// null or its HasValidName is true. Coefficients also stay as they were when either entry
        /// is absent.
        /// </summary>
        public override void SelectElement(int index)
        {
            if (ElementsById == null || ElementsById.Count <= PackedDataReader.ReadInt32(17148))
            {
                return;
            }

            if (!ElementsById.ContainsKey(index)
                || ExtraProperties == null
                || ExtraProperties.Count <= PackedDataReader.ReadInt32(17152)
                || PropertiesById == null
                || PropertiesById.Count <= PackedDataReader.ReadInt32(17156))
            {
                return;
            }

            CalibrationStateWithName state = (CalibrationStateWithName)ElementsById[index];
            if (state == null || state.HasValidName())
            {
                return;
            }

            FileEntry cellEntry = null;
            if (PropertiesById.ContainsKey(index))
            {
                cellEntry = PropertiesById[index];
            }

            FileEntry entry = null;
            if (ExtraProperties.ContainsKey(state.Name))
            {
                entry = ExtraProperties[state.Name];
            }

            if (state.IsLocked && entry != null)
            {
                entry = entry.Mirror();
            }

            if (cellEntry != null && entry != null)
            {
                state.Coefficients = cellEntry.Compare(entry);
            }
        }

        /// <summary>
        /// Prepares a CropWindow with the selected cell's layer image, AspectRatio and the name's
        /// saved viewport. A null image from the first LoadBitmap call triggers a second attempt
        /// with other stored arguments. Nothing is prepared when no cell is selected or the
        /// element's HasValidName is true.
        /// </summary>
        public override void ResetView()
        {
            if (OffsetX < PackedDataReader.ReadInt32(17160))
            {
                return;
            }

            CalibrationStateWithName state = (CalibrationStateWithName)ElementsById[OffsetX];
            if (state.HasValidName())
            {
                return;
            }

            CropWindow window = new CropWindow();
            InstanceHolder60.Invoke(window, ActiveTool);
            Viewport viewport = null;
            if (NamedItems.ContainsKey(state.Name))
            {
                viewport = NamedItems[state.Name];
            }

            BitmapImage image = LoadBitmap(state.Name, PackedDataReader.ReadInt32(17164) != 0, PackedDataReader.ReadInt32(17168));
            if (image == null)
            {
                image = LoadBitmap(state.Name, PackedDataReader.ReadInt32(17172) != 0, PackedDataReader.ReadInt32(17176));
            }

            window.SetImage(image, AspectRatio, viewport, PackedDataReader.ReadInt32(17180) != 0, (StatusCode)PackedDataReader.ReadInt32(17184), null);
        }

        /// <summary>
        /// Stores the viewport under the selected element's name in NamedItems. Every cell showing
        /// that name then uses it, both in RenderContent and in the next ComputeEntry run by
        /// AnalyzeLayers. It then sets IsReadOnly to a stored flag.
        /// </summary>
        public override void ApplyItemZoom(double ratioValue, Viewport viewport)
        {
            if (OffsetX < PackedDataReader.ReadInt32(17188))
            {
                return;
            }

            CalibrationStateWithName state = (CalibrationStateWithName)ElementsById[OffsetX];
            if (!state.HasValidName())
            {
                NamedItems[state.Name] = viewport;
                IsReadOnly = PackedDataReader.ReadInt32(17192) != 0;
            }
        }
    }
}
