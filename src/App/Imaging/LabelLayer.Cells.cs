/*
 * Decides, cell by cell, which positions of a tile grid belong to the label layer, and uses that
 * decision to count, hit test and draw. IsCellActive classifies in-range cells by the Alignment2
 * tile type and a parity test on the coordinates. IsCellVisible builds on it, adding a wider
 * bounds check and a geometric test that clips each cell's arc bounds to the mosaic area. HitTest
 * and DrawOverlay scan the same widened grid and call IsCellVisible before building per-cell
 * geometry through ShapeBuilder. Alignment2 is the shared state: Serialize writes it under
 * "tile.type" and LoadState restores it.
 */
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System;

namespace App.Imaging
{

    internal partial class LabelLayer : ClampedRange
    {

        /// <summary>
        /// A stored value is returned at once when either extent is zero. Otherwise the method
        /// walks a grid whose starts and steps are stored values, adding a stored increment for
        /// each position IsCellActive accepts. The outer variable runs up to originWidth and is
        /// passed as IsCellActive's first argument.
        /// </summary>
        public int CountMatchingTiles(int originWidth, int originHeight)
        {
            if (originWidth == 0 || originHeight == 0)
                return PackedDataReader.ReadInt32(8868);

            int count = PackedDataReader.ReadInt32(8872);
            for (int y = PackedDataReader.ReadInt32(8876); y < originWidth; y += PackedDataReader.ReadInt32(8892))
            {
                for (int x = PackedDataReader.ReadInt32(8880); x < originHeight; x += PackedDataReader.ReadInt32(8888))
                {
                    if (IsCellActive(y, x))
                        count += PackedDataReader.ReadInt32(8884);
                }
            }

            return count;
        }


        /// <summary>
        /// Positions outside the RowCount by ColumnCount range get a fixed stored answer before
        /// Alignment2 is looked at. Inside that range, four tile types share a parity test, one
        /// other type has its own fixed answer, and every remaining type falls through to a
        /// default.
        /// </summary>
        private bool IsCellActive(int x, int y)
        {
            if (x < PackedDataReader.ReadInt32(8896) || x >= RowCount || y < PackedDataReader.ReadInt32(8900) || y >= ColumnCount)
                return PackedDataReader.ReadInt32(8904) != 0;

            if ((int)Alignment2 == 0 || (int)Alignment2 == PackedDataReader.ReadInt32(8908) || (int)Alignment2 == PackedDataReader.ReadInt32(8912) || (int)Alignment2 == PackedDataReader.ReadInt32(8916))
            {
                // Math.Abs is needed because C#'s % keeps the sign of the dividend, so -3 % 2 is
                // -1; Abs turns it into 1 before the comparison.
                bool x_even = Math.Abs(x % PackedDataReader.ReadInt32(8920)) == PackedDataReader.ReadInt32(8924);
                bool y_even = Math.Abs(y % PackedDataReader.ReadInt32(8928)) == PackedDataReader.ReadInt32(8932);
                // When both flags hold, one stored flag is returned. When only x_even holds,
                // another stored flag is returned. When x_even is false, the result is y_even
                // compared with a stored value.
                if (!(x_even & y_even))
                {
                    if (!x_even)
                    {
                        return (y_even ? 1 : 0) == PackedDataReader.ReadInt32(8936);
                    }
                    return PackedDataReader.ReadInt32(8940) != 0;
                }
                return PackedDataReader.ReadInt32(8944) != 0;
            }

            if ((int)Alignment2 == PackedDataReader.ReadInt32(8948))
            {
                return PackedDataReader.ReadInt32(8952) != 0;
            }

            return PackedDataReader.ReadInt32(8956) != 0;
        }



        private bool IsCellVisible(int x, int y)
        {
            // Active cells return a stored result right away, so the geometric work below runs
            // only for inactive cells.
            if (IsCellActive(x, y))
                return PackedDataReader.ReadInt32(8960) != 0;

            // These bounds are RowCount and ColumnCount plus stored offsets, so the range can
            // differ from the one IsCellActive accepts.
            if (x < PackedDataReader.ReadInt32(8964) || x >= RowCount + PackedDataReader.ReadInt32(8968) || y < PackedDataReader.ReadInt32(8972) || y >= ColumnCount + PackedDataReader.ReadInt32(8976))
                return PackedDataReader.ReadInt32(8980) != 0;

            // visible only gates the geometric checks; the method's final return does not read it.
            bool visible = PackedDataReader.ReadInt32(8984) != 0;
            if ((int)Alignment2 == 0 || (int)Alignment2 == PackedDataReader.ReadInt32(8988) || (int)Alignment2 == PackedDataReader.ReadInt32(8992) || (int)Alignment2 == PackedDataReader.ReadInt32(8996))
            {
                bool x_even = Math.Abs(x % PackedDataReader.ReadInt32(9000)) == PackedDataReader.ReadInt32(9004);
                bool y_even = Math.Abs(y % PackedDataReader.ReadInt32(9008)) == PackedDataReader.ReadInt32(9012);
                // This is the same three-way parity split as in IsCellActive, written as one
                // conditional expression with its own stored constants.
                visible = (x_even & y_even ? PackedDataReader.ReadInt32(9024) : x_even ? PackedDataReader.ReadInt32(9020) : ((y_even ? 1 : 0) == PackedDataReader.ReadInt32(9016) ? 1 : 0)) != 0;
                if (visible)
                {
                    // Two bands are tested. In one, x may reach RowCount inclusive while y stays
                    // below ColumnCount; the other swaps the roles. A cell in either band returns
                    // a stored result without any geometry.
                    if (x >= PackedDataReader.ReadInt32(9028) && x <= RowCount && y >= PackedDataReader.ReadInt32(9032) && y < ColumnCount ||
                        y >= PackedDataReader.ReadInt32(9036) && y <= ColumnCount && x >= PackedDataReader.ReadInt32(9040) && x < RowCount)
                    {
                        return PackedDataReader.ReadInt32(9044) != 0;
                    }
                    // Otherwise the cell's arc bounds are clipped to a MosaicWidth by MosaicHeight
                    // rectangle at a stored origin. The cell counts only if the clipped area
                    // exceeds a stored threshold.
                    double length = Compute(MosaicWidth, MosaicHeight);
                    Rect shape = ShapeBuilder.GetArcBounds(length, MosaicWidth, MosaicHeight, RowCount, ColumnCount, x, y, Alignment2);
                    shape.Intersect(new Rect(PackedDataReader.ReadDouble(9048), PackedDataReader.ReadDouble(9056), MosaicWidth, MosaicHeight));
                    // Intersect changes shape in place, because Rect is a struct. When there is no
                    // overlap, shape becomes Rect.Empty, whose infinite sides would pass the area
                    // test.
                    if (!shape.IsEmpty && shape.Width * shape.Height > PackedDataReader.ReadDouble(9064))
                    {
                        return PackedDataReader.ReadInt32(9072) != 0;
                    }
                }
            }
            else if ((int)Alignment2 == PackedDataReader.ReadInt32(9076))
            {
                // One tile type outside the parity group is rejected with an ArgumentException
                // instead of falling through to the default.
                throw new System.ArgumentException("unknown tile type!");
            }
            return PackedDataReader.ReadInt32(9080) != 0;
        }

        private bool IsCellBlocked(int x, int y)
        {
            // IsCellActive is turned into 1 or 0 and compared with a stored value.
            return (IsCellActive(x, y) ? 1 : 0) == PackedDataReader.ReadInt32(9084);
        }


        /// <summary>
        /// Returns the key of the first match, scanning i then j: a visible cell whose element is a
        /// non-null ShapeBuilder without a valid name and whose arc geometry contains the point. A
        /// stored fallback is returned when nothing matches, when the element count is not above a
        /// stored limit, or when IsInitialized is set.
        /// </summary>
        public override int HitTest(System.Windows.Point point, double width, double height)
        {
            double length = PackedDataReader.ReadDouble(9088);
            double triangleLength = ComputeScaled(width, height);
            double inset = PackedDataReader.ReadDouble(9096);
            double size = Compute(width, height);
            if (ElementsById.Count > PackedDataReader.ReadInt32(9104))
            {
                if (!IsInitialized)
                {
                    for (int i = PackedDataReader.ReadInt32(9108); i <= RowCount + PackedDataReader.ReadInt32(9128); i += PackedDataReader.ReadInt32(9124))
                    {
                        for (int j = PackedDataReader.ReadInt32(9112); j <= ColumnCount + PackedDataReader.ReadInt32(9120); j += PackedDataReader.ReadInt32(9116))
                        {
                            if (IsCellVisible(i, j))
                            {
                                int key = ComputeIndex(i, j);
                                if (ElementsById.ContainsKey(key))
                                {
                                    // The cast throws InvalidCastException if the entry is not a
                                    // ShapeBuilder; CreateElement produces ShapeBuilder instances.
                                    ShapeBuilder element = (ShapeBuilder)ElementsById[key];
                                    if (element != null)
                                    {
                                        if (!element.HasValidName())
                                        {
                                            // Geometry is rebuilt for each candidate, so the cost
                                            // grows with the number of visible cells scanned
                                            // before a hit.
                                            Geometry geometry = ShapeBuilder.CreateArcGeometry(triangleLength, inset, size, length, width, height, RowCount, ColumnCount, i, j, Alignment2);
                                            if (geometry.FillContains(point))
                                            {
                                                return key;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return PackedDataReader.ReadInt32(9132);
        }

        public override Dictionary<object, object> Serialize(Dictionary<object, object> values, bool forExport)
        {
            base.Serialize(values, forExport);
            // The tile type is written as a boxed int, after the base class has added its values.
            values["tile.type"] = (int)Alignment2;
            return values;
        }

        public override void LoadState(Dictionary<object, object> values)
        {
            base.LoadState(values);
            bool hasBorder = PackedDataReader.ReadInt32(9136) != 0;

            if (values.ContainsKey("tile.border"))
            {
                // This unboxing cast needs the stored object to be exactly a boxed bool.
                hasBorder = (bool)values["tile.border"];
            }

            if (values.ContainsKey("tile.type"))
            {
                // Unboxing through long needs the stored object to be a boxed long; the value is
                // then narrowed to int and to Level. When this key is present, the border flag
                // read above has no effect.
                Alignment2 = (Level)(int)(long)values["tile.type"];
                return;
            }
 
            // Without tile.type, the border flag picks the type: one stored type by default,
            // replaced by another when hasBorder is true.
            Alignment2 = (Level)PackedDataReader.ReadInt32(9140);
            if (hasBorder)
                Alignment2 = (Level)PackedDataReader.ReadInt32(9144);

        }

        //
        // Summary:
        //     Gets the tile    
        //
        public override CalibrationState CreateElement()
        {
            // HitTest casts elements back to ShapeBuilder, which holds for elements made here.
            return new ShapeBuilder();
        }


        private static int ComputeIndex(int i, int j)
        {
            // Packs two grid coordinates into one dictionary key by offsetting each and scaling
            // the first; HitTest looks up cell elements with it.
            return (i + PackedDataReader.ReadInt32(9148)) * PackedDataReader.ReadInt32(9152) + (j + PackedDataReader.ReadInt32(9156));
        }

        private static int ToHalfIndex(int index)
        {
            // Integer division truncates toward zero, so a negative index rounds up rather than
            // down.
            return index / PackedDataReader.ReadInt32(9160) - PackedDataReader.ReadInt32(9164);
        }

        private static int ToParityOffset(int index)
        {
            // % keeps the sign of index, so a negative index gives a non-positive remainder before
            // the stored value is subtracted.
            return index % PackedDataReader.ReadInt32(9168) - PackedDataReader.ReadInt32(9172);
        }


        public override void DrawOverlay(System.Windows.Media.ContainerVisual container, double width, double height, bool forExport)
        {
            // Nothing is drawn for export. Otherwise every visible cell's curve is stroked, with
            // no fill, in the inverse of BackgroundColor, all in one DrawingVisual.
            if (!forExport)
            {
                double length = Compute(width, height);
                DrawingVisual drawingVisual = new DrawingVisual();
                using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                {
                    System.Windows.Media.Color color = DrawingHelper.InvertColor(BackgroundColor);
                    Pen brush = new Pen(new SolidColorBrush(color), PackedDataReader.ReadDouble(9176));

                    for (int i = PackedDataReader.ReadInt32(9184); i <= RowCount + PackedDataReader.ReadInt32(9204); i += PackedDataReader.ReadInt32(9200))
                    {
                        for (int j = PackedDataReader.ReadInt32(9188); j <= ColumnCount + PackedDataReader.ReadInt32(9196); j += PackedDataReader.ReadInt32(9192))
                        {
                            if (IsCellVisible(i, j))
                            {
                                Geometry geometry = ShapeBuilder.CreateCurveGeometry(length, width, height, RowCount, ColumnCount, i, j, Alignment2);
                                drawingContext.DrawGeometry(null, brush, geometry);
                            }
                        }
                    }
                }
                // The visual is added after the using block, so the DrawingContext is closed and
                // its content committed before the visual joins the container.
                container.Children.Add(drawingVisual);
            }
        }



  }


}
