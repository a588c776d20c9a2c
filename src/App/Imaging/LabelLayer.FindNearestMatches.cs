using System;
using System.Collections.Generic;

namespace App.Imaging
{
    internal partial class LabelLayer : ClampedRange
    {
        /// <summary>
        /// Collects candidate keys by walking outward in both directions from the start index,
        /// taking the closer side at each step. A key is kept only when HasNearbyValue accepts it.
        /// </summary>
        private List<String> FindNearestMatches(List<String> sortedKeys, double targetValue, Dictionary<Int32, String> placedTiles, Int32 column, Int32 row)
        {
            Int32 e = FindPageOffset(targetValue, sortedKeys, PackedDataReader.ReadInt32(9548), sortedKeys.Count);
            Int32 g = PackedDataReader.ReadInt32(9552);

            List<String> h = new List<String>();

            string i = sortedKeys[e];
            if (HasNearbyValue(i, column, row, placedTiles))
            {
                h.Add(i);
            }

            Int32 j = e - PackedDataReader.ReadInt32(9556);
            Int32 k = e + PackedDataReader.ReadInt32(9560);
            // The loop ends when enough keys are gathered or both sides have run past their
            // bounds, so fewer keys may come back.
            while (h.Count < g)
            {
                if (j < PackedDataReader.ReadInt32(9564) && k >= sortedKeys.Count)
                {
                    break;
                }

                // Once the left side is used up, only the right side advances.
                if (j < PackedDataReader.ReadInt32(9568))
                {
                    string l = sortedKeys[k];
                    if (HasNearbyValue(l, column, row, placedTiles))
                    {
                        h.Add(l);
                    }
                    k += PackedDataReader.ReadInt32(9572);
                    continue;
                }

                if (k >= sortedKeys.Count)
                {
                    string m = sortedKeys[j];
                    if (HasNearbyValue(m, column, row, placedTiles))
                    {
                        h.Add(m);
                    }
                    j -= PackedDataReader.ReadInt32(9576);
                    continue;
                }

                FileEntry n = ExtraProperties[sortedKeys[j]];
                FileEntry o = ExtraProperties[sortedKeys[k]];
                // On a tie the right-hand key is taken, because the comparison is strict.
                if (Math.Abs(n.GetValue() - targetValue) < Math.Abs(o.GetValue() - targetValue))
                {
                    string p = sortedKeys[j];
                    if (HasNearbyValue(p, column, row, placedTiles))
                    {
                        h.Add(p);
                    }
                    j -= PackedDataReader.ReadInt32(9580);
                }
                else
                {
                    string q = sortedKeys[k];
                    if (HasNearbyValue(q, column, row, placedTiles))
                    {
                        h.Add(q);
                    }
                    k += PackedDataReader.ReadInt32(9584);
                }
            }
            return h;
        }
    }
}
