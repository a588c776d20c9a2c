/*
 * Gathers keys from a sorted list whose values lie nearest a target value, widening outward from a
 * start position found by FindPageOffset. A key is kept only when HasNearbyValue accepts it for
 * the given column, row and placed tiles. Each round compares the values that ExtraProperties
 * gives for the left and right frontier keys and takes the one closer to the target. Once one side
 * is used up it carries on along the other, stopping when enough matches are found or both sides
 * are exhausted.
 */
using System;
using System.Collections.Generic;

namespace App.Imaging
{
    internal partial class LabelLayer : ClampedRange
    {
        private List<String> FindNearestMatches(List<String> sortedKeys, double targetValue, Dictionary<Int32, String> placedTiles, Int32 column, Int32 row)
        {
            Int32 startIndex = FindPageOffset(targetValue, sortedKeys, PackedDataReader.ReadInt32(9548), sortedKeys.Count);
            Int32 wantedCount = PackedDataReader.ReadInt32(9552);

            List<String> matches = new List<String>();

            // The start key is read before any bounds check, so an empty list throws here.
            string startKey = sortedKeys[startIndex];
            if (HasNearbyValue(startKey, column, row, placedTiles))
            {
                matches.Add(startKey);
            }

            Int32 left = startIndex - PackedDataReader.ReadInt32(9556);
            Int32 right = startIndex + PackedDataReader.ReadInt32(9560);
            // The list can come back shorter than wantedCount if both frontiers run out first;
            // rejected keys still move their frontier on.
            while (matches.Count < wantedCount)
            {
                if (left < PackedDataReader.ReadInt32(9564) && right >= sortedKeys.Count)
                {
                    break;
                }

                if (left < PackedDataReader.ReadInt32(9568))
                {
                    string rightKey = sortedKeys[right];
                    if (HasNearbyValue(rightKey, column, row, placedTiles))
                    {
                        matches.Add(rightKey);
                    }
                    right += PackedDataReader.ReadInt32(9572);
                    continue;
                }

                if (right >= sortedKeys.Count)
                {
                    string leftKey = sortedKeys[left];
                    if (HasNearbyValue(leftKey, column, row, placedTiles))
                    {
                        matches.Add(leftKey);
                    }
                    left -= PackedDataReader.ReadInt32(9576);
                    continue;
                }

                FileEntry leftEntry = ExtraProperties[sortedKeys[left]];
                FileEntry rightEntry = ExtraProperties[sortedKeys[right]];
                // The comparison is strict, so ties go right: for target 10, a left value of 8 and
                // a right value of 12 are both 2 away, and the right key is taken.
                if (Math.Abs(leftEntry.GetValue() - targetValue) < Math.Abs(rightEntry.GetValue() - targetValue))
                {
                    string leftKey = sortedKeys[left];
                    if (HasNearbyValue(leftKey, column, row, placedTiles))
                    {
                        matches.Add(leftKey);
                    }
                    left -= PackedDataReader.ReadInt32(9580);
                }
                else
                {
                    string rightKey = sortedKeys[right];
                    if (HasNearbyValue(rightKey, column, row, placedTiles))
                    {
                        matches.Add(rightKey);
                    }
                    right += PackedDataReader.ReadInt32(9584);
                }
            }
            return matches;
        }
    }
}
