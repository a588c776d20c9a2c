/*
 * Adds a row count, a column count and a cell spacing to MosaicEditorBase for grid-style mosaics.
 * It rebuilds the layout when the orientation or print size changes, and it saves and restores the
 * three grid values next to the base data. On load, the cell spacing is clamped to the range 0 to
 * 0.2.
 */
using System;
using System.Collections.Generic;

namespace Mosaic
{
    abstract class MosaicEffectBase : MosaicEditorBase
    {
        public int RowCount;
        public int ColumnCount;
        public double CellSpacing;

        public MosaicEffectBase()
            : base()
        {
            RowCount = 2;
            ColumnCount = 2;
            CellSpacing = 0;
        }

        public double GetMinCellSpacing()
        {
            return 0;
        }

        public double GetMaxCellSpacing()
        {
            return 0.2;
        }

        /// <summary>
        /// Orientation 0 swaps the dimensions when height exceeds width, and orientation 1 swaps
        /// them when width exceeds height. A second call with the same value therefore only clears
        /// the selection.
        /// </summary>
        public override void ApplyOrientation(int orientation)
        {
            ClearSelection();
            if ((orientation == 0 && MosaicHeight > MosaicWidth) || (orientation == 1 && MosaicHeight < MosaicWidth))
            {
                int temp = MosaicHeight;
                MosaicHeight = MosaicWidth;
                MosaicWidth = temp;
                RecalculateLayout(true);
                ResetMosaic();
            }
        }

        /// <summary>
        /// Here the mosaic is reset before the layout is recalculated, which is the reverse of the
        /// order in ApplyOrientation.
        /// </summary>
        public override void ApplySizeSettings(PrintSize size)
        {
            base.ApplySizeSettings(size);
            ResetMosaic();
            RecalculateLayout(true);
        }

        public override Dictionary<Object, Object> FillSaveData(Dictionary<Object, Object> data, bool excludeSelection)
        {
            base.FillSaveData(data, excludeSelection);
            data.Add("grc", RowCount);
            data.Add("gcc", ColumnCount);
            data.Add("cllspa", CellSpacing);
            return data;
        }

        public override void LoadSaveData(Dictionary<Object, Object> data)
        {
            base.LoadSaveData(data);
            if (data.ContainsKey("grc"))
            {
                // The stored value must be a boxed Int64, because unboxing a boxed Int32 directly
                // as Int64 throws InvalidCastException.
                RowCount = (Int32)(Int64)data["grc"];
            }
            if (data.ContainsKey("gcc"))
            {
                ColumnCount = (Int32)(Int64)data["gcc"];
            }
            if (data.ContainsKey("cllspa"))
            {
                CellSpacing = Convert.ToDouble(data["cllspa"]);
            }
            // Clamping runs even when the key is missing, so a value kept from before is also
            // brought into range.
            if (CellSpacing > GetMaxCellSpacing())
            {
                CellSpacing = GetMaxCellSpacing();
            }
            if (CellSpacing < GetMinCellSpacing())
            {
                CellSpacing = GetMinCellSpacing();
            }
        }
    }
}
