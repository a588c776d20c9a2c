using System;
using System.Collections.Generic;

namespace App.Imaging
{
    /// <summary>
    /// Plain holder for three doubles with public mutable fields; the constructor copies the
    /// arguments in order with no checks.
    /// </summary>
    class Vector3
    {
        public double X;
        public double Y;
        public double Z;

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    /// <summary>
    /// Adds a grid (rows, columns, cell spacing) to the canvas, writes it through Serialize and
    /// reads it back in LoadState, where CellSpacing is clamped to the bounds returned by
    /// GetMinimum and GetMaximum.
    /// </summary>
    abstract class ClampedRange : CanvasBase
    {
        public int RowCount;
        public int ColumnCount;
        public double CellSpacing;

        public ClampedRange()
        {
            // Defaults come from fixed PackedDataReader offsets; CellSpacing is not clamped here,
            // only in LoadState.
            RowCount = PackedDataReader.ReadInt32(8092);
            ColumnCount = PackedDataReader.ReadInt32(8096);
            CellSpacing = PackedDataReader.ReadDouble(8100);
        }

        public double GetMinimum() // Min
        {
            // The bound is read again on each call rather than cached.
            return PackedDataReader.ReadDouble(8064);
        }

        public double GetMaximum() // Max
        {
            return PackedDataReader.ReadDouble(8072);
        }

        public override void SetRangeMode(int mode)
        {
            // LoadViewSettings runs first so the comparison below uses current mosaic bounds.
            LoadViewSettings();
            // Mode 0 swaps so that MosaicHeight <= MosaicWidth. The other matching mode swaps
            // so that MosaicHeight >= MosaicWidth. When the bounds are equal, nothing happens.
            if (mode == 0 && MosaicHeight > MosaicWidth
                || mode == PackedDataReader.ReadInt32(8080) && MosaicHeight < MosaicWidth)
            {
                var swap = MosaicHeight;
                MosaicHeight = MosaicWidth;
                MosaicWidth = swap;
                // Edit mode is set and state saved only when a swap actually happened.
                SetEditMode(PackedDataReader.ReadInt32(8084) != 0);
                SaveState();
            }
        }

        public override void ApplyRange(PriceTier tier)
        {
            // Base handling runs first, then the state is saved, and only after that is edit mode
            // set from its stored flag.
            base.ApplyRange(tier);
            SaveState();
            SetEditMode(PackedDataReader.ReadInt32(8088) != 0);
        }

        public override Dictionary<object, object> Serialize(Dictionary<object, object> state, bool full)
        {
            // The base writes its entries into the same dictionary first; the three grid keys are
            // added to it, and the same instance is returned.
            base.Serialize(state, full);

            // These key strings must match the ones LoadState looks up.
            Lattice.SetValue(state,
                PackedStringReader.ReadString(24441), RowCount);
            Lattice.SetValue(state,
                PackedStringReader.ReadString(24448), ColumnCount);
            Lattice.SetValue(state,
                PackedStringReader.ReadString(24455), CellSpacing);

            return state;
        }

        public override void LoadState(Dictionary<object, object> state)
        {
            base.LoadState(state);

            // Each key is optional; a missing key keeps the current value.
            if (InstanceHolder118.ContainsKey(state,
                PackedStringReader.ReadString(24441)))
            {
                // Unboxing needs the stored object to be exactly Int64, then it is narrowed to
                // int.
                RowCount =
                    (int)
                        (Int64)
                            SingletonHolder035.GetValue(state,
                                PackedStringReader.ReadString(24441));
            }
            if (InstanceHolder118.ContainsKey(state,
                PackedStringReader.ReadString(24448)))
            {
                ColumnCount =
                    (int)
                        (Int64)
                            SingletonHolder035.GetValue(state,
                                PackedStringReader.ReadString(24448));
            }
            if (InstanceHolder118.ContainsKey(state,
                PackedStringReader.ReadString(24455)))
            {
                CellSpacing = Ledger.ToDouble(
                    SingletonHolder035.GetValue(state,
                        PackedStringReader.ReadString(24455)));
            }
            // The maximum is applied before the minimum, so if the stored minimum exceeds the
            // maximum, CellSpacing ends up at the minimum.
            if (CellSpacing > GetMaximum())
            {
                CellSpacing = GetMaximum();
            }
            if (CellSpacing < GetMinimum())
            {
                CellSpacing = GetMinimum();
            }
        }
    }
}
