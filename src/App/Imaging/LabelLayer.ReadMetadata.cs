/*
 * Assigns a named shape to each cell in RemovedIds and can move duplicate assignments onto layers
 * that would otherwise go unused. It first checks the image, the output size and the color budget,
 * and returns a dictionary with "200%" and "AR" keys whenever a check fails. Once the checks pass,
 * it clears and refills ElementsById, reports worker progress from 5 to about 50, and logs how
 * many layers ended up used. Cells are matched in RemovedIds order, and each choice is stored in a
 * local name map that later cells are matched against, so earlier choices shape later ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace App.Imaging
{
    internal partial class LabelLayer : ClampedRange
    {
        /// <summary>
        /// Returns a two-key dictionary on an early exit and null on success, when the results are
        /// left in ElementsById. The worker is used for ReportProgress once the checks pass.
        /// </summary>
        public override Dictionary<string, string> ReadMetadata(BackgroundWorker worker)
        {
            // With no current image, it returns before any state is touched.
            if (CurrentImage == null)
            {
                var missingImage = new Dictionary<string, string>();
                missingImage["200%"] = "Random";
                missingImage["AR"] = "Original";
                return missingImage;
            }

            // candidateLimit caps how many nearest candidates are shortlisted per cell, and later
            // per unused layer. colorLimit stays at 100 for Alignment2 values not tested below.
            var candidateLimit = 80;
            var colorLimit = 100;
            if ((int)Alignment2 == 0 || (int)Alignment2 == 1 ||
                (int)Alignment2 == 3)
            {
                // For example, GridSpacing 2 gives 64*2*4+400 = 912.
                colorLimit = 64*GridSpacing*
                             (GridSpacing + 2) + 400;
            }
            else if ((int)Alignment2 == 4)
            {
                // For example, GridSpacing 2 gives (18+5)*(40+5) = 1035.
                colorLimit = (9*GridSpacing + 5)*
                             (20*GridSpacing + 5);
            }
            else if ((int)Alignment2 == 5)
            {
                // Alignment2 value 5 throws before ElementsById or any other state is changed.
                throw new NotSupportedException("不支持的输出图像尺寸");
            }
            var maxSlots = CountOccupied();
            DrawingHelper.LogMessage("最大颜色槽数: " + maxSlots);
            // colorLimit is capped by CountOccupied; a maxSlots of 500 turns 912 into 500.
            if (colorLimit > maxSlots)
            {
                colorLimit = maxSlots;
            }
            // This exits early when Layers has fewer entries than colorLimit. The message embeds
            // colorLimit, GridSpacing and Layers.Count.
            if (Layers.Count < colorLimit)
            {
                var tooManyColors = new Dictionary<string, string>();
                tooManyColors["200%"] = "Random";
                tooManyColors["AR"] = "已有颜色数(" + colorLimit
                                      + "种)超过或等于输出图像推荐的颜色数(" + GridSpacing +
                                      "|" + Layers.Count + "|0)";
                return tooManyColors;
            }
            var area = GetArea();
            // With IsCached, GetArea must be at least Layers.Count; an area of 10 with 12 layers
            // returns here.
            if (IsCached)
            {
                if (area < Layers.Count)
                {
                    var tooFewColors = new Dictionary<string, string>();
                    tooFewColors["200%"] = "Random";
                    tooFewColors["AR"] = "选择的固定了颜色数(" + area
                                         + "种)小于已有颜色数(" +
                                         Layers.Count + "种)";
                    return tooFewColors;
                }
            }

            // Everything from here on changes state, so the early exits above leave earlier
            // results intact.
            LoadViewSettings();

            // Clearing ElementsById lets its Count measure progress for this run only.
            ElementsById.Clear();
            worker.ReportProgress(5);
            RenderTiles(worker);
            DrawingHelper.EnsureLoaded();
            DrawingHelper.LogMessage("----------------------");
            RenderThumbnails(worker);
            DrawingHelper.EnsureLoaded();
            DrawingHelper.LogMessage("\n");
            // frameNames maps each processed id to its chosen name. FindNearestMatches and
            // HasNearbyValue both read it, so cells assigned earlier affect the candidates for
            // later cells.
            var frameNames = new Dictionary<int, string>(RowCount*ColumnCount);
            var shapeNames = GetShapeNames();
            foreach (var id in RemovedIds)
            {
                // This row and offset pair, taken from the id, is the same pair that IsCellBlocked
                // is given later.
                var r = ToHalfIndex(id);
                var c = ToParityOffset(id);

                var entry = PropertiesById[id];
                var matches = FindNearestMatches(shapeNames, entry.GetValue(), frameNames, r, c);

                var chosen = new List<string>();
                var usedIndices = new HashSet<int>();

                // Greedy shortlist: each pass scans every match, skips used indices and those
                // failing HasNearbyValue, and takes the smallest DistanceTo. It stops at
                // candidateLimit or when nothing qualifies. Distances at or above the 200000.0
                // sentinel are never taken.
                while (chosen.Count < candidateLimit)
                {
                    var bestDistance = 200000.0;
                    var bestIndex = -1;
                    for (var index = 0;
                        index < matches.Count;
                        index += 1)
                    {
                        if (usedIndices.Contains(index)) continue;
                        var isNearby =
                            HasNearbyValue(matches[index], r,
                                c, frameNames);
                        if (!isNearby) continue;
                        var candidate = ExtraProperties[matches[index]];
                        var distance = candidate.DistanceTo(entry);
                        if (distance >= bestDistance) continue;
                        bestDistance = distance;
                        bestIndex = index;
                    }
                    if (bestIndex == -1)
                    {
                        DrawingHelper.LogMessage("无法继续添加颜色");
                        break;
                    }
                    usedIndices.Add(bestIndex);
                    chosen.Add(matches[bestIndex]);
                }

                // The closest shortlisted name sets the baseline coefficients. If the shortlist is
                // empty, indexing chosen[0] throws ArgumentOutOfRangeException.
                var bestCoefficients = entry.CompareChannels(ExtraProperties[chosen[0]]);
                var bestName = chosen[0];

                var isLocked = false;

                var bestScore = 0;
                foreach (var name in chosen)
                {
                    // With IsSnapEnabled, the loop runs once with direction 1, unmirrored.
                    // Otherwise it runs -1 (mirrored) and then 1, since 3 ends the loop.
                    for (
                        var direction = IsSnapEnabled ? 1 : -1;
                        direction < 2;
                        direction += 2)
                    {
                        var candidate = ExtraProperties[name];
                        if (direction == -1)
                        {
                            candidate = candidate.Mirror();
                        }
                        var coefficients = entry.CompareChannels(candidate);
                        var score = 0;
                        // Only channels 0, 2 and 4 are compared, and score counts those strictly
                        // below the current best. For example, 1, 5, 2 against 2, 4, 3 scores 2.
                        for (var channel = 0; channel < 6; channel += 2)
                        {
                            if (coefficients[channel] < bestCoefficients[channel])
                            {
                                score += 1;
                            }
                        }
                        // A variant wins only by beating bestScore, which starts at 0, so at least
                        // one channel must improve. The winner's coefficients then become the
                        // baseline for the candidates after it, and isLocked records whether the
                        // winner was unmirrored.
                        if (score <= bestScore) continue;

                        bestCoefficients = coefficients;
                        bestName = name;
                        isLocked = direction == 1;
                        if (score <= bestScore) continue;

                        bestScore = score;
                    }
                }
                var builder = new ShapeBuilder(bestName);
                builder.Coefficients = bestCoefficients;
                builder.IsLocked = isLocked;

                // Progress runs from 5 to 50 by the fraction processed; 10 of 40 cells gives
                // 5+11.25, which rounds to 16.
                ElementsById[id] = builder;
                frameNames[id] = bestName;
                //reportProgress
                worker.ReportProgress(
                    (int)Math.Round(5 + 45*(1.0*ElementsById.Count /
                                            PropertiesById.Count)));
            }
            // Rebalancing runs only with IsCached. It gathers the names used by cells that are not
            // blocked and finds the Layers entries none of them use.
            if (IsCached)
            {
                var usedNames = new HashSet<string>();
                foreach (
                    var id in
                        RemovedIds.Where(removedId => !IsCellBlocked(ToHalfIndex(removedId), ToParityOffset(removedId))))
                {
                    usedNames.Add(frameNames[id]);
                }
                var unusedLayers = new HashSet<string>();
                foreach (string layer in Layers)
                {
                    if (!usedNames.Contains(layer))
                    {
                        unusedLayers.Add(layer);
                    }
                }
                // Logs the layer count, the used-name count and the unused-layer count.
                DrawingHelper.LogMessage(PackedStringReader.ReadString(25920) + Layers.Count +
                                         PackedStringReader.ReadString(26011) + usedNames.Count +
                                         PackedStringReader.ReadString(26042) + unusedLayers.Count);
                if (unusedLayers.Count > 0)
                {
                    // duplicateIds holds each non-blocked id whose name was already seen, so the
                    // first cell for each name is never included. For example, names A, A, B, A
                    // put the second and fourth ids in duplicateIds.
                    var nameCounts = new Dictionary<string, int>();
                    var duplicateIds = new List<int>();
                    foreach (var id in RemovedIds)
                    {
                        if (IsCellBlocked(ToHalfIndex(id), ToParityOffset(id))) continue;
                        var name = frameNames[id];
                        if (nameCounts.ContainsKey(name))
                        {
                            nameCounts[name] += 1;
                            duplicateIds.Add(id);
                        }
                        else
                        {
                            nameCounts[name] = 0;
                        }
                    }
                    // This runs only when there are enough duplicate cells to give every unused
                    // layer a distinct one.
                    if (duplicateIds.Count >= unusedLayers.Count)
                    {
                        var replacedCount = 0;
                        var replacedIds = new HashSet<int>();
                        foreach (var layer in unusedLayers)
                        {
                            var layerEntry = ExtraProperties[layer];
                            var picked = new List<int>();
                            var pickedIndices = new HashSet<int>();
                            // This is the same greedy shortlist as above, but over duplicate ids
                            // ranked by distance from the layer's entry, skipping ids already
                            // given to another layer.
                            while (picked.Count < candidateLimit)
                            {
                                var bestDistance = 200000.0;
                                var bestIndex = -1;
                                for (var index = 0;
                                    index < duplicateIds.Count;
                                    index += 1)
                                {
                                    var duplicateId = duplicateIds[index];
                                    if (pickedIndices.Contains(index)) continue;
                                    if (replacedIds.Contains(duplicateId)) continue;
                                    var duplicateEntry = PropertiesById[duplicateId];
                                    var distance = layerEntry.DistanceTo(duplicateEntry);
                                    if (distance >= bestDistance) continue;
                                    bestDistance = distance;
                                    bestIndex = index;
                                }
                                if (bestIndex == -1)
                                {
                                    DrawingHelper.LogMessage("无法继续添加颜色");
                                    break;
                                }
                                pickedIndices.Add(bestIndex);
                                picked.Add(duplicateIds[bestIndex]);
                            }

                            // picked[0], the nearest duplicate cell, sets the baseline. An empty
                            // picked list throws here.
                            var bestCoefficients =
                                layerEntry.CompareChannels(PropertiesById[picked[0]]);
                            var bestId = picked[0];

                            var isLocked = false;

                            // bestScore starts at -1, so the first variant examined wins even with
                            // score 0, which always sets bestPosition and isLocked.
                            var bestScore = -1;
                            // position is incremented after each picked id, so bestPosition is -1
                            // for the first id, 0 for the second, and so on.
                            var position = -1;
                            var bestPosition = -1;
                            foreach (var pickedId in picked)
                            {
                                for (
                                    var direction = IsSnapEnabled
                                        ? 1
                                        : -1;
                                    direction < 2;
                                    direction += 2)
                                {
                                    var candidate = PropertiesById[pickedId];
                                    if (direction == -1)
                                    {
                                        candidate = candidate.Mirror();
                                    }
                                    var coefficients = candidate.CompareChannels(layerEntry);
                                    var score = 0;
                                    for (var channel = 0;
                                        channel < 6;
                                        channel += 2)
                                    {
                                        if (coefficients[channel] < bestCoefficients[channel])
                                        {
                                            score += 1;
                                        }
                                    }
                                    if (score <= bestScore) continue;
                                    bestCoefficients = coefficients;
                                    bestId = pickedId;
                                    isLocked = direction == 1;
                                    bestPosition = position;
                                    if (score <= bestScore) continue;
                                    bestScore = score;
                                }
                                position += 1;
                            }
                            // The builder takes the unused layer's name and overwrites
                            // ElementsById and frameNames for the chosen cell. That cell then goes
                            // into replacedIds so no later layer can take it.
                            var builder = new ShapeBuilder(layer);
                            builder.Coefficients = bestCoefficients;
                            builder.IsLocked = isLocked;
                            var lockMark = builder.IsLocked
                                ? PackedStringReader.ReadString(26096)
                                : PackedStringReader.ReadString(26077);
                            DrawingHelper.LogMessage(
                                PackedStringReader.ReadString(26109) + bestPosition + lockMark +
                                PackedStringReader.ReadString(26128) + ToHalfIndex(bestId) +
                                PackedStringReader.ReadString(26139) + ToParityOffset(bestId));
                            ElementsById[bestId] = builder;
                            frameNames[bestId] = layer;
                            replacedIds.Add(bestId);

                            replacedCount += 1;
                            // Progress here scales replacedCount by a value from PackedDataReader
                            // over the number of unused layers.
                            worker.ReportProgress(
                                (int)Math.Round(
                                    5 +
                                    45*
                                    (replacedCount*
                                     PackedDataReader.ReadDouble(10012)/
                                     unusedLayers.Count)));
                        }
                    }
                }
            }
            // Recomputes coverage after any rebalancing, using only cells that are not blocked.
            // This runs whether or not IsCached is set.
            var assignedNames = new HashSet<string>();
            foreach (var id in
                RemovedIds.Where(removedId => !IsCellBlocked(ToHalfIndex(removedId), ToParityOffset(removedId))))
            {
                assignedNames.Add(frameNames[id]);
            }
            var missingLayers = new HashSet<string>();
            foreach (string layer in Layers)
            {
                if (!assignedNames.Contains(layer))
                {
                    missingLayers.Add(layer);
                }
            }
            // Logs the layer count, the assigned-name count and the missing-layer count for the
            // final result.
            DrawingHelper.LogMessage(PackedStringReader.ReadString(26156) + Layers.Count +
                                     PackedStringReader.ReadString(26011) + assignedNames.Count +
                                     PackedStringReader.ReadString(26042) + missingLayers.Count);

            // Success returns null; the assignments are left in ElementsById for the caller.
            return null;
        }
    }
}
