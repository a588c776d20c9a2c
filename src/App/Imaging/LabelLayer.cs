/*
 * Chooses a row and column count for a mosaic grid and the matching tile size, with every formula
 * branching on the shape in Alignment2 and every constant, threshold and step read from
 * PackedDataReader at fixed offsets. IsLimitReached picks the driving axis. Compute turns the
 * counts into a tile size through ComputeBySlots or ComputeByWidth, and ShiftedValue or
 * ShiftedValueAlt turns a count and a size back into an extent. Advance and Rewind step the
 * driving count and then rebuild the other count until that extent reaches the canvas. SetEditMode
 * resets the grid and calls Advance until GetArea reaches a target, so Alignment2 must already be
 * set when it runs.
 */
using System;

namespace App.Imaging
{
    internal partial class LabelLayer : ClampedRange
    {
        public const Int32 MaxSeconds = 5400;
        public const Int32 SlotCount = 8;
        /// <summary>
        /// Shape selector read by every per-shape method. Each method compares its integer value to
        /// zero or to reader values, and the first match wins. A value that matches none falls
        /// through to a default that is also read from the reader.
        /// </summary>
        public Level Alignment2;
        
        /// <summary>
        /// Alignment2 is assigned before SetEditMode because SetEditMode calls Advance, which reads
        /// Alignment2 through IsLimitReached and the size formulas. In the other order the first
        /// layout would run with Alignment2 still at its default of zero.
        /// </summary>
        public LabelLayer()
        {
            Alignment = PackedStringReader.ReadString(11079);
            Alignment2 = (Level)PackedDataReader.ReadInt32(11144);
            SetEditMode(PackedDataReader.ReadInt32(11148) != 0);
        }
        
        public StatusCode GetUnitCost()
        {
            // Result starts at a reader default and is replaced by at most one branch. The shape
            // values are read at run time rather than written as literals, so if two of them were
            // equal the earlier test would win.
            StatusCode returnType()
            {
                StatusCode result = (StatusCode)PackedDataReader.ReadInt32(8108);
                if ((Int32)Alignment2 == 0)
                {
                    result = (StatusCode)PackedDataReader.ReadInt32(8112);
                }
                else if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8116))
                {
                    result = (StatusCode)PackedDataReader.ReadInt32(8120);
                }
                else if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8124))
                {
                    result = (StatusCode)PackedDataReader.ReadInt32(8128);
                }
                else if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8132))
                {
                    result = (StatusCode)PackedDataReader.ReadInt32(8136);
                }
                return result;
            }
            
            return returnType();
        }
        
        public System.Double GetRate()
        {
            System.Double returnType()
            {
                // Follows the same pattern as GetUnitCost. Two shape values share one constant
                // rate, and one shape throws the exception built by RequestHolder.Invoke from a
                // packed string, so a caller gets an exception for that shape rather than a value.
                System.Double result = PackedDataReader.ReadDouble(8140);
                if ((Int32)Alignment2 == 0)
                {
                    result = PackedDataReader.ReadDouble(8148) / StaticHolder002.Invoke(PackedDataReader.ReadDouble(8156));
                }
                else if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8164) || (Int32)Alignment2 == PackedDataReader.ReadInt32(8168))
                {
                    result = PackedDataReader.ReadDouble(8172);
                }
                else if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8180))
                {
                    result = StaticHolder002.Invoke(PackedDataReader.ReadDouble(8184)) / PackedDataReader.ReadDouble(8192);
                }
                else if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8200))
                {
                    throw RequestHolder.Invoke(PackedStringReader.ReadString(24468));
                }
                return result;
            }
            
            return returnType();
        }
        
        public override Int32 GetElementCount()
        {
            // The base class's element count is the CountMatchingTiles figure for the current
            // counts, the same figure SetEditMode grows towards.
            return GetArea();
        }
        
        /// <summary>
        /// Compares the canvas ratio MosaicWidth / MosaicHeight, scaled per shape, against a
        /// per-shape threshold. This decides which axis drives the layout in Compute, Advance and
        /// Rewind.
        /// </summary>
        public System.Boolean IsLimitReached()
        {
            System.Boolean returnType()
            {
                // The quotient is floating point, so a zero MosaicHeight gives an infinity or NaN
                // rather than an exception, and a NaN compares false. Two shape values share this
                // first threshold.
                if ((Int32)Alignment2 == 0 || (Int32)Alignment2 == PackedDataReader.ReadInt32(8204))
                {
                    return MosaicWidth * PackedDataReader.ReadDouble(8208) / MosaicHeight < PackedDataReader.ReadDouble(8216) / (PackedDataReader.ReadDouble(8224) * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8232)));
                }
                
                if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8240))
                {
                    return MosaicWidth * PackedDataReader.ReadDouble(8244) / MosaicHeight < PackedDataReader.ReadDouble(8252) * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8260)) / PackedDataReader.ReadDouble(8268);
                }
                
                if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8276))
                {
                    return MosaicWidth * PackedDataReader.ReadDouble(8280) / MosaicHeight < PackedDataReader.ReadDouble(8288);
                }
                
                if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8296))
                {
                    return MosaicWidth * PackedDataReader.ReadDouble(8300) / MosaicHeight < PackedDataReader.ReadDouble(8308) / StaticHolder002.Invoke(PackedDataReader.ReadDouble(8316));
                }
                // A shape that matches no branch gets a fixed answer from the reader, whatever the
                // canvas size.
                return PackedDataReader.ReadInt32(8324) != 0;
            }
            
            return returnType();
        }
        
        /// <summary>
        /// With the limit reached, the tile size follows the width and the row count (ColumnCount);
        /// otherwise it follows the height and the column count (RowCount). A zero in either
        /// count means no layout yet, so a fixed value is returned.
        /// </summary>
        public System.Double Compute(System.Double width, System.Double height)
        {
            // The zero check comes before IsLimitReached, so a grid with no counts yet never
            // reaches the per-shape formulas.
            if (RowCount == 0 || ColumnCount == 0)
            {
                return PackedDataReader.ReadDouble(8328);
            }
            
            if (IsLimitReached())
            {
                return ComputeBySlots(width, ColumnCount);
            }
            return ComputeByWidth(height, RowCount);
        }
        
        public System.Double ComputeBySlots(System.Double width, System.Int32 rows)
        {
            // Each branch scales width by a per-shape factor and divides it by a term linear in
            // rows. Rewind calls this directly with a reduced count, to size a grid it has not
            // stored yet.
            if ((Int32)Alignment2 == 0 || (Int32)Alignment2 == PackedDataReader.ReadInt32(8336))
            {
                return width * PackedDataReader.ReadDouble(8340) / (PackedDataReader.ReadDouble(8348) * rows + PackedDataReader.ReadDouble(8356));
            }
            
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8364))
            {
                return width * PackedDataReader.ReadDouble(8368) / (StaticHolder002.Invoke(PackedDataReader.ReadDouble(8376)) * (rows + PackedDataReader.ReadDouble(8384)));
            }
            
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8392))
            {
                return width * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8396)) / (rows + PackedDataReader.ReadDouble(8404));
            }
            
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8412))
            {
                return width * PackedDataReader.ReadDouble(8416) / (rows + PackedDataReader.ReadDouble(8424));
            }
            return PackedDataReader.ReadDouble(8432);
        }
        
        public System.Double ComputeByWidth(System.Double height, System.Int32 columns)
        {
            // Mirrors ComputeBySlots for the height axis. In the first two branches the term built
            // from columns and a ReadInt32 value is integer arithmetic; it becomes double only
            // when combined with the double factors.
            if ((Int32)Alignment2 == 0 || (Int32)Alignment2 == PackedDataReader.ReadInt32(8440))
            {
                return PackedDataReader.ReadDouble(8444) * height / (StaticHolder002.Invoke(PackedDataReader.ReadDouble(8452)) * (PackedDataReader.ReadInt32(8460) + columns));
            }
            
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8464))
            {
                return height * PackedDataReader.ReadDouble(8468) / (PackedDataReader.ReadInt32(8476) * columns + PackedDataReader.ReadDouble(8480));
            }
            
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8488))
            {
                return height * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8492)) / (columns + PackedDataReader.ReadDouble(8500));
            }
            
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8508))
            {
                return height * PackedDataReader.ReadDouble(8512) / (StaticHolder002.Invoke(PackedDataReader.ReadDouble(8520)) * columns);
            }
            return PackedDataReader.ReadDouble(8528);
        }
        
        /// <summary>
        /// Scales the tile size by CellSpacing. One shape gets an extra constant factor on top.
        /// </summary>
        public System.Double ComputeScaled(System.Double width, System.Double height)
        {
            // When either count is zero, Compute returns its fixed fallback, and that value is
            // scaled here like any other size.
            System.Double result = Compute(width, height) * CellSpacing;
            if ((Int32)Alignment2 == PackedDataReader.ReadInt32(8536))
            {
                result = PackedDataReader.ReadDouble(8540) * result;
            }
            return result;
        }
        
        /// <summary>
        /// Extent of a number of columns at a given tile size for each shape. Advance and Rewind
        /// compare it against MosaicHeight.
        /// </summary>
        public static System.Double ShiftedValue(Int32 columns, System.Double size, Level shape)
        {
            // Reads no instance state and takes the shape as a parameter. This lets Advance and
            // Rewind measure a candidate count at a candidate size before storing either. Each
            // matched branch is linear in columns.
            if ((Int32)shape == 0 || (Int32)shape == PackedDataReader.ReadInt32(8548))
            {
                return size * PackedDataReader.ReadDouble(8552) * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8560)) * (PackedDataReader.ReadInt32(8568) + columns);
            }
            
            if ((Int32)shape == PackedDataReader.ReadInt32(8572))
            {
                return size * PackedDataReader.ReadDouble(8576) * (PackedDataReader.ReadInt32(8584) + PackedDataReader.ReadInt32(8588) * columns);
            }
            
            if ((Int32)shape == PackedDataReader.ReadInt32(8592))
            {
                return size * PackedDataReader.ReadDouble(8596) * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8604)) * (PackedDataReader.ReadInt32(8612) + columns);
            }
            
            if ((Int32)shape == PackedDataReader.ReadInt32(8616))
            {
                return size * PackedDataReader.ReadDouble(8620) * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8628)) * columns;
            }
            return PackedDataReader.ReadDouble(8636);
        }
        
        /// <summary>
        /// Extent of a number of rows at a given tile size for each shape. Advance and Rewind
        /// compare it against MosaicWidth.
        /// </summary>
        public static System.Double ShiftedValueAlt(Int32 rows, System.Double size, Level shape)
        {
            // The width-axis counterpart of ShiftedValue. Each matched branch is the size times a
            // per-shape factor times a term linear in rows.
            if ((Int32)shape == 0 || (Int32)shape == PackedDataReader.ReadInt32(8644))
            {
                return size * (PackedDataReader.ReadDouble(8648) + PackedDataReader.ReadDouble(8656) * rows);
            }
            
            if ((Int32)shape == PackedDataReader.ReadInt32(8664))
            {
                return size * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8668)) * PackedDataReader.ReadDouble(8676) * (PackedDataReader.ReadDouble(8684) + rows);
            }
            
            if ((Int32)shape == PackedDataReader.ReadInt32(8692))
            {
                return size * PackedDataReader.ReadDouble(8696) * StaticHolder002.Invoke(PackedDataReader.ReadDouble(8704)) * (PackedDataReader.ReadInt32(8712) + rows);
            }
            
            if ((Int32)shape == PackedDataReader.ReadInt32(8716))
            {
                return size * PackedDataReader.ReadDouble(8720) * (PackedDataReader.ReadDouble(8728) + rows);
            }
            return PackedDataReader.ReadDouble(8736);
        }
        
        public override void SetEditMode(System.Boolean preserve)
        {
            // Without preserve, the target area is a fixed reader value.
            Int32 target = PackedDataReader.ReadInt32(8744);
            // The current area must be read before RowCount and ColumnCount are reset below; read
            // afterwards, it would only give the area of the reset grid.
            if (preserve)
            {
                target = GetArea();
            }
            
            // Both counts are reset even when preserve is set, so only the old area carries over.
            // For example, with a current area of 12 the grid is reset, then Advance runs until
            // GetArea returns at least 12. The result can be larger, because one Advance can add a
            // whole row or column of tiles.
            RowCount = PackedDataReader.ReadInt32(8748);
            ColumnCount = PackedDataReader.ReadInt32(8752);
            while (GetArea() < target)
            {
                Advance();
            }
        }

        public void Advance()
        {
            System.Double e;

            if (IsLimitReached())
            {
                // A zero count means no grid has been laid out yet, so both counts are seeded from
                // the reader instead of stepping one of them.
                if (ColumnCount == 0)
                {
                    ColumnCount = PackedDataReader.ReadInt32(8756);
                    RowCount = PackedDataReader.ReadInt32(8760);
                }
                else
                {
                    ColumnCount += PackedDataReader.ReadInt32(8764);
                }
                
                // The size is computed after the step, so it reflects the new ColumnCount. It is
                // not recomputed inside the loop, which changes only RowCount, and the
                // ComputeBySlots formula does not take RowCount.
                e = Compute(MosaicWidth, MosaicHeight);
                // The column count goes up until the extent from ShiftedValue at the new tile size
                // reaches MosaicHeight. This keeps the columns in step with the new row count.
                while (ShiftedValue(RowCount + PackedDataReader.ReadInt32(8772), e, Alignment2) < MosaicHeight)
                {
                    // RowCount goes into ShiftedValue's columns parameter. The test measures
                    // RowCount plus a reader offset rather than RowCount itself.
                    RowCount += PackedDataReader.ReadInt32(8768);
                }
            }
            else
            {
                if (RowCount == 0)
                {
                    RowCount = PackedDataReader.ReadInt32(8776);
                    ColumnCount = PackedDataReader.ReadInt32(8780);
                }
                else
                {
                    RowCount += PackedDataReader.ReadInt32(8784);
                }
                
                // The size is computed after the step, as in the other branch. The loop below
                // changes only ColumnCount, which the ComputeByWidth formula does not take.
                e = Compute(MosaicWidth, MosaicHeight);
                // Same as the other branch with the axes swapped: the row count goes up until the
                // extent from ShiftedValueAlt reaches MosaicWidth.
                while (ShiftedValueAlt(ColumnCount + PackedDataReader.ReadInt32(8792), e, Alignment2) < MosaicWidth)
                {
                    ColumnCount += PackedDataReader.ReadInt32(8788);
                }
            }
            // State is saved once, after both counts have settled.
            SaveState();
        }

        public void Rewind()
        {
            // Unless both counts exceed their reader thresholds, nothing changes and no state is
            // saved.
            if (RowCount > PackedDataReader.ReadInt32(8796))
            {
                if (ColumnCount > PackedDataReader.ReadInt32(8800))
                {
                    // Both locals start from reader values. The branch below sets one of them to
                    // the current driving count minus a step, then grows the other from its start
                    // value, so the non-driving count is rebuilt from scratch rather than reduced.
                    Int32 column = PackedDataReader.ReadInt32(8804);
                    Int32 row = PackedDataReader.ReadInt32(8808);
                    if (IsLimitReached())
                    {
                        row = ColumnCount;
                        row -= PackedDataReader.ReadInt32(8812);
                        // The tile size comes from the reduced row count, not from Compute,
                        // because ColumnCount still holds the old count here.
                        System.Double slotSize = ComputeBySlots(MosaicWidth, row);
                        while (ShiftedValue(column + PackedDataReader.ReadInt32(8820), slotSize, Alignment2) < MosaicHeight)
                        {
                            column += PackedDataReader.ReadInt32(8816);
                        }
                    }
                    else
                    {
                        column = RowCount;
                        column -= PackedDataReader.ReadInt32(8824);
                        // The tile size comes from the reduced column count; RowCount is only
                        // overwritten after the row count is rebuilt.
                        System.Double widthSize = ComputeByWidth(MosaicHeight, column);
                        while (ShiftedValueAlt(row + PackedDataReader.ReadInt32(8832), widthSize, Alignment2) < MosaicWidth)
                        {
                            row += PackedDataReader.ReadInt32(8828);
                        }
                    }
                    // RowCount takes column and ColumnCount takes row. This matches Advance, which
                    // measures RowCount with ShiftedValue and ColumnCount with ShiftedValueAlt.
                    RowCount = column;
                    ColumnCount = row;
                    SaveState();
                }
            }
        }

        public System.Int32 CountOccupied()
        {
            // Counts the cells where IsCellVisible is true. Both loop bounds use <=, so the end
            // value itself is visited, and the steps and bounds are read again on every pass.
            Int32 result = PackedDataReader.ReadInt32(8836);
            
            for (Int32 column = PackedDataReader.ReadInt32(8840); column <= RowCount + PackedDataReader.ReadInt32(8864); column += PackedDataReader.ReadInt32(8860))
            {
                for (Int32 row = PackedDataReader.ReadInt32(8844); row <= ColumnCount + PackedDataReader.ReadInt32(8856); row += PackedDataReader.ReadInt32(8852))
                {
                    if (IsCellVisible(column, row))
                    {
                        result += PackedDataReader.ReadInt32(8848);
                    }
                }
            }
            return result;
        }

        public System.Int32 GetArea()
        {
            // The area is whatever CountMatchingTiles returns for the two counts, which need not
            // be their product. SetEditMode's loop and GetElementCount both depend on it.
            return CountMatchingTiles(RowCount, ColumnCount);
        }
    }
}
