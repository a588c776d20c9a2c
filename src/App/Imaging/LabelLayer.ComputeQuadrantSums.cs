/*
 * Averages the colors of a byte image of gridWidth by gridHeight pixels inside a zone shape, over
 * the whole shape and over smaller regions of it, and returns them in a FileEntry. When crop is
 * set, ComputeQuadrantSums first works out an aspect ratio, a target area and a shape size and
 * position from this.Alignment2. It then replaces the caller's zone geometries with a shape built
 * by ShapeBuilder.BuildCurvePoints; otherwise it uses the geometries as passed. The shape's
 * bounding box is cut into a 2 by 2 and a 3 by 3 layout, and each sampled pixel inside the shape
 * is added to the overall sums, to one quadrant and to one of nine cells. Each sum is then divided
 * by its count. Numeric constants and exception messages come from PackedDataReader and
 * PackedStringReader, and the only instance state read is Alignment2.
 */
namespace App.Imaging {
    using System; 
    using System.Collections; 
    using System.Linq; 
    using System.Windows; 
    using System.Windows.Media; 
    using TurboMosaic;
    
    
    internal partial class LabelLayer : ClampedRange {
        
        // <summary>
        // Gets the color variance data.
        // </summary>
        // <param name="data">
        // The data.
        // </param>
        // <param name="zoneGeometries">
        // The zone geometries.
        // </param>
        // <param name="crop">
        // flag for cropping.
        // </param>
        // <param name="gridWidth">
        // The grid width.
        // </param>
        // <param name="gridHeight">
        // The grid height.
        // </param>
        // <param name="selectedArea">
        // The area to be cropped.
        // </param>
        // <returns>
        // color variance data.
        // </returns>
        private FileEntry ComputeQuadrantSums(byte[] data, System.Collections.ArrayList zoneGeometries, bool crop, int gridWidth, int gridHeight, Viewport selectedArea) {
            // Every sum and average is written onto this one FileEntry, which is also the return
            // value; the pixel counts live in locals and are never stored on it.
            FileEntry result = new FileEntry();

            // With crop false this whole block is skipped and zoneGeometries, as passed in, alone
            // defines the shape being sampled.
            if (crop) {
                // aspect starts from a table value and is overwritten only when Alignment2 matches
                // one of the branches below; an Alignment2 value outside all four checks keeps
                // this default.
                double aspect = PackedDataReader.ReadDouble(10472);
                // Alignment2 is compared as an int against a literal zero and against integers
                // read from the table; the branches are tested in order and the first match
                // decides aspect.
                if ((int)this.Alignment2 == 0) {
                    aspect = (PackedDataReader.ReadDouble(10480) / StaticHolder002.Invoke(PackedDataReader.ReadDouble(10488)));
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10496) || (int)this.Alignment2 == PackedDataReader.ReadInt32(10500)) {
                    aspect = PackedDataReader.ReadDouble(10504);
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10512)) {
                    // This branch divides StaticHolder002's result by a table value, the inverse
                    // arrangement of the zero branch, which divides a table value by
                    // StaticHolder002's result.
                    aspect = (StaticHolder002.Invoke(PackedDataReader.ReadDouble(10516)) / PackedDataReader.ReadDouble(10524));
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10532)) {
                    // This Alignment2 value ends the call before any geometry is computed, with
                    // the exception built by RequestHolder.Invoke from a string-table message, so
                    // no FileEntry is returned.
                    throw RequestHolder.Invoke(PackedStringReader.ReadString(24509));
                }
                // These seven locals start from table values; every area branch below overwrites
                // the four area values, while the three shape values keep these starting values if
                // Alignment2 matches none of the placement checks further down.
                double shapeSize = PackedDataReader.ReadDouble(10536);
                double shapeLeft = PackedDataReader.ReadDouble(10544);
                double shapeTop = PackedDataReader.ReadDouble(10552);
                double areaWidth = PackedDataReader.ReadDouble(10560);
                double areaHeight = PackedDataReader.ReadDouble(10568);
                double areaLeft = PackedDataReader.ReadDouble(10576);
                double areaTop = PackedDataReader.ReadDouble(10584);
                // A non-null selectedArea takes priority over the automatic fit, so the area comes
                // from the computed viewport instead of from comparing the grid's proportions with
                // aspect.
                if (selectedArea != null) {
                    System.Windows.Size imageSize = new System.Windows.Size();
                    // imageSize is filled through a ref call from the grid dimensions, then passed
                    // to CanvasBase.ComputeViewport with a target size whose width is scaled by
                    // aspect.
                    SingletonHolder001.Invoke(ref imageSize, gridWidth, gridHeight);
                    // ComputeViewport receives the image size, the target size and selectedArea,
                    // and its returned Rect alone fixes the area when a selection exists.
                    System.Windows.Rect viewRect = CanvasBase.ComputeViewport(imageSize, new System.Windows.Size(PackedDataReader.ReadDouble(10592) * aspect, PackedDataReader.ReadDouble(10600)), selectedArea);
                    // The viewport rectangle is read through four ref helpers and each result is
                    // cast to int, so in this branch the area edges and size are whole numbers;
                    // the same four helpers are reused on bounds further down for left, top, width
                    // and height.
                    areaLeft = ((int)StaticHolder005.Invoke(ref viewRect));
                    areaTop = ((int)StaticHolder015.Invoke(ref viewRect));
                    areaWidth = ((int)MapperHolder.Invoke(ref viewRect));
                    areaHeight = ((int)SingletonHolder039.Invoke(ref viewRect));
                } else if (((gridWidth * PackedDataReader.ReadDouble(10608)) / gridHeight) > aspect) {
                    // Here the grid is relatively wider than aspect, so the area spans the full
                    // height and its width follows from aspect: with gridHeight 400 and aspect
                    // 1.5, areaHeight is 400 and areaWidth is 600; areaLeft is derived from
                    // gridWidth and areaWidth with table factors while areaTop is a fixed table
                    // value.
                    areaHeight = gridHeight;
                    areaWidth = (areaHeight * aspect);
                    areaLeft = ((gridWidth * PackedDataReader.ReadDouble(10616)) - (areaWidth * PackedDataReader.ReadDouble(10624)));
                    areaTop = PackedDataReader.ReadDouble(10632);
                }
                else {
                    // Otherwise the area spans the full width and its height follows from aspect:
                    // with gridWidth 300 and aspect 1.5, areaWidth is 300 and areaHeight is 200;
                    // here areaLeft is fixed and areaTop is derived from gridHeight and
                    // areaHeight.
                    areaWidth = gridWidth;
                    areaHeight = (areaWidth / aspect);
                    areaLeft = PackedDataReader.ReadDouble(10640);
                    areaTop = ((gridHeight * PackedDataReader.ReadDouble(10648)) - (areaHeight * PackedDataReader.ReadDouble(10656)));
                }
                // Alignment2 is checked again to place the shape inside the area; each of the four
                // placing branches takes shapeSize from areaHeight and pins shapeTop to areaTop,
                // so the shape scales with the area's height, not its width.
                if ((int)this.Alignment2 == 0) {
                    shapeSize = (areaHeight / StaticHolder002.Invoke(PackedDataReader.ReadDouble(10664)));
                    // The left edge starts at areaLeft plus a fraction of areaWidth and is then
                    // pulled back by a fraction of shapeSize, so in this branch changing the size
                    // also shifts the shape horizontally.
                    shapeLeft = ((areaLeft + (PackedDataReader.ReadDouble(10672) * areaWidth)) - (shapeSize * PackedDataReader.ReadDouble(10680)));
                    shapeTop = areaTop;
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10688)) {
                    // In this branch the shape takes the area's full height as its size and sits
                    // at the area's top-left corner.
                    shapeSize = areaHeight;
                    shapeLeft = areaLeft;
                    shapeTop = areaTop;
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10692)) {
                    shapeSize = (areaHeight / StaticHolder002.Invoke(PackedDataReader.ReadDouble(10696)));
                    // Here and in the next branch shapeLeft depends only on the area, not on
                    // shapeSize.
                    shapeLeft = (areaLeft + (PackedDataReader.ReadDouble(10704) * areaWidth));
                    shapeTop = areaTop;
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10712)) {
                    shapeSize = (areaHeight / PackedDataReader.ReadDouble(10716));
                    shapeLeft = (areaLeft + (PackedDataReader.ReadDouble(10724) * areaWidth));
                    shapeTop = areaTop;
                }
                else if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10732)) {
                    // Like the earlier check, this Alignment2 value ends the call with an
                    // exception built from a string-table message, after the area is computed but
                    // before any shape is built.
                    throw RequestHolder.Invoke(PackedStringReader.ReadString(24468));
                }
                // Assigning the parameter replaces only the local reference, so the caller's list
                // is untouched; from here on the method works on the shape built from shapeSize,
                // shapeLeft, shapeTop and Alignment2.
                zoneGeometries = ShapeBuilder.BuildCurvePoints(shapeSize, shapeLeft, shapeTop, this.Alignment2);
            }
            // Everything after this point depends only on zoneGeometries, the grid size and data,
            // whether the geometries came from the caller or from the crop block.
            System.Windows.Rect bounds = DrawingHelper.GetBoundingRect(zoneGeometries);
            // The box's left and top pass through SelfHolder059 and its width and height through
            // InstanceHolder1 before the int cast; these four ints fix the scan window and every
            // split line below.
            int left = ((int)(SelfHolder059.Invoke((StaticHolder005.Invoke(ref bounds)))));
            int top = ((int)(SelfHolder059.Invoke((StaticHolder015.Invoke(ref bounds)))));
            int boundsWidth = ((int)(InstanceHolder1.Invoke((MapperHolder.Invoke(ref bounds)))));
            int boundsHeight = ((int)(InstanceHolder1.Invoke((SingletonHolder039.Invoke(ref bounds)))));
            // zoneGeometry is the shape used for the per-pixel hit test: for one Alignment2 value
            // it is built from the bounding rectangle alone, otherwise it is a rounded path
            // through the same zone geometries.
            Geometry zoneGeometry = null;
            if ((int)this.Alignment2 == PackedDataReader.ReadInt32(10736)) {
                zoneGeometry = SelfHolder007.Invoke(bounds);
            }
            else {
                // CreateRoundedPath gets the same zone geometries that produced bounds, with a
                // table value as its second argument, so the hit-test shape and the scan window
                // come from one source.
                zoneGeometry = DrawingHelper.CreateRoundedPath(zoneGeometries, PackedDataReader.ReadDouble(10740));
            }
            // splitX and splitY cut the bounding box into four quadrants; integer division drops
            // any fraction of the box size before left or top is added.
            int splitX = (left + (boundsWidth / PackedDataReader.ReadInt32(10748)));
            int splitY = (top + (boundsHeight / PackedDataReader.ReadInt32(10752)));
            // These four ends cut the box into three columns and three rows; in the second ends
            // the multiplication runs before the division, so the result is truncated once rather
            // than after an already truncated quotient.
            int firstColumnEnd = (left + (boundsWidth / PackedDataReader.ReadInt32(10756)));
            int secondColumnEnd = (left + ((PackedDataReader.ReadInt32(10760) * boundsWidth) / PackedDataReader.ReadInt32(10764)));
            int firstRowEnd = (top + (boundsHeight / PackedDataReader.ReadInt32(10768)));
            int secondRowEnd = (top + ((PackedDataReader.ReadInt32(10772) * boundsHeight) / PackedDataReader.ReadInt32(10776)));
            // The overall counter and the thirteen region counters start from table values and are
            // raised inside the loop; they stay local and serve only as divisors and threshold
            // tests at the end.
            int pixelCount = PackedDataReader.ReadInt32(10780);
            int topLeftCount = PackedDataReader.ReadInt32(10784);
            int topRightCount = PackedDataReader.ReadInt32(10788);
            int bottomLeftCount = PackedDataReader.ReadInt32(10792);
            int bottomRightCount = PackedDataReader.ReadInt32(10796);
            int leftTopCount = PackedDataReader.ReadInt32(10800);
            int centerTopCount = PackedDataReader.ReadInt32(10804);
            int rightTopCount = PackedDataReader.ReadInt32(10808);
            int leftMiddleCount = PackedDataReader.ReadInt32(10812);
            int centerMiddleCount = PackedDataReader.ReadInt32(10816);
            int rightMiddleCount = PackedDataReader.ReadInt32(10820);
            int leftBottomCount = PackedDataReader.ReadInt32(10824);
            int centerBottomCount = PackedDataReader.ReadInt32(10828);
            int rightBottomCount = PackedDataReader.ReadInt32(10832);
            // stride is the byte length of one image row, gridWidth times a per-pixel factor from
            // the table; the offset formula below assumes rows follow each other in data with no
            // extra bytes between them.
            int stride = (gridWidth * PackedDataReader.ReadInt32(10836));
            
            // The outer loop walks columns and the inner loop rows of the bounding box, right and
            // bottom edges excluded, with both step sizes read from the table, so the counts
            // reflect visited samples within the box.
            for (int px = left; px < (left + boundsWidth); px += PackedDataReader.ReadInt32(10956)) {
                
                for (int py = top; py < (top + boundsHeight); py += PackedDataReader.ReadInt32(10952)) {
                    // The grid-range tests come first and && short-circuits, so box points outside
                    // the image skip the hit test and never index data; only points the zone
                    // geometry contains are summed.
                    if ((((px >= PackedDataReader.ReadInt32(10840)) 
                                && (px < gridWidth)) 
                                && ((py >= PackedDataReader.ReadInt32(10844)) 
                                && ((py < gridHeight) 
                                && SelfHolder041.Contains(zoneGeometry, new System.Windows.Point(px, py))))))  {
                        // if pixel is in zone mask
                        int offset = ((py * stride) + (PackedDataReader.ReadInt32(10848) * px));
                        // Each channel is one byte at offset plus a table offset, with channel0 at
                        // offset itself, divided by a double from the table so the result is a
                        // double, not an integer quotient.
                        double channel1 = ((data[(offset + PackedDataReader.ReadInt32(10852))]) / PackedDataReader.ReadDouble(10856));
                        double channel2 = ((data[(offset + PackedDataReader.ReadInt32(10864))]) / PackedDataReader.ReadDouble(10868));
                        double channel0 = ((data[offset]) / PackedDataReader.ReadDouble(10876));
                        double channel3 = ((data[(offset + PackedDataReader.ReadInt32(10884))]) / PackedDataReader.ReadDouble(10888));
                        // Channel3 goes only into the overall sum; the quadrant and cell sums
                        // below take channels 0, 1 and 2 only.
                        result.Channel3 = (result.Channel3 + channel3);
                        result.Channel1 = (result.Channel1 + channel1);
                        result.Channel2 = (result.Channel2 + channel2);
                        result.Channel0 = (result.Channel0 + channel0);
                        // pixelCount advances for every contained sample before the region tests,
                        // so it counts samples across all regions together.
                        pixelCount = (pixelCount + PackedDataReader.ReadInt32(10896));
                        // The quadrant tests use <= up to the split lines and > beyond them, so a
                        // sample exactly on splitX or splitY counts as left or top, and each
                        // contained sample lands in exactly one quadrant.
                        if (((px <= splitX) 
                                    && (py <= splitY))) {
                            // if top left
                            result.TopLeftChannel1 = (result.TopLeftChannel1 + channel1);
                            result.TopLeftChannel2 = (result.TopLeftChannel2 + channel2);
                            result.TopLeftChannel0 = (result.TopLeftChannel0 + channel0);
                            topLeftCount = (topLeftCount + PackedDataReader.ReadInt32(10900));
                        }
                        else if (((px <= splitX) 
                                    && (py > splitY))) {
                            // if bottom left
                            result.BottomLeftChannel1 = (result.BottomLeftChannel1 + channel1);
                            result.BottomLeftChannel2 = (result.BottomLeftChannel2 + channel2);
                            result.BottomLeftChannel0 = (result.BottomLeftChannel0 + channel0);
                            bottomLeftCount = (bottomLeftCount + PackedDataReader.ReadInt32(10904));
                        }
                        else if (((px > splitX) 
                                    && (py <= splitY))) {
                            // if top right
                            result.TopRightChannel1 = (result.TopRightChannel1 + channel1);
                            result.TopRightChannel2 = (result.TopRightChannel2 + channel2);
                            result.TopRightChannel0 = (result.TopRightChannel0 + channel0);
                            topRightCount = (topRightCount + PackedDataReader.ReadInt32(10908));
                        }
                        else if (((px > splitX) 
                                    && (py > splitY))) {
                            // if bottom right
                            result.BottomRightChannel1 = (result.BottomRightChannel1 + channel1);
                            result.BottomRightChannel2 = (result.BottomRightChannel2 + channel2);
                            result.BottomRightChannel0 = (result.BottomRightChannel0 + channel0);
                            bottomRightCount = (bottomRightCount + PackedDataReader.ReadInt32(10912));
                        }
                        // This chain is independent of the quadrant chain, so one sample is
                        // counted in a quadrant and also in a cell; cells are tested in order and
                        // the first match wins, with samples on a column or row end going to the
                        // left or upper cell.
                        if (((px <= firstColumnEnd) 
                                    && (py <= firstRowEnd))) {
                            // if left col 1 top
                            result.LeftTopChannel1 = (result.LeftTopChannel1 + channel1);
                            result.LeftTopChannel2 = (result.LeftTopChannel2 + channel2);
                            result.LeftTopChannel0 = (result.LeftTopChannel0 + channel0);
                            leftTopCount = (leftTopCount + PackedDataReader.ReadInt32(10916));
                        }
                        else if ((((px <= firstColumnEnd) 
                                    && (py > firstRowEnd)) 
                                    && (py <= secondRowEnd))) {
                            // if left col 1 middle
                            result.LeftMiddleChannel1 = (result.LeftMiddleChannel1 + channel1);
                            result.LeftMiddleChannel2 = (result.LeftMiddleChannel2 + channel2);
                            result.LeftMiddleChannel0 = (result.LeftMiddleChannel0 + channel0);
                            leftMiddleCount = (leftMiddleCount + PackedDataReader.ReadInt32(10920));
                        }
                        else if (((px <= firstColumnEnd) 
                                    && (py > secondRowEnd))) {
                            // if left col 1 bottom
                            result.LeftBottomChannel1 = (result.LeftBottomChannel1 + channel1);
                            result.LeftBottomChannel2 = (result.LeftBottomChannel2 + channel2);
                            result.LeftBottomChannel0 = (result.LeftBottomChannel0 + channel0);
                            leftBottomCount = (leftBottomCount + PackedDataReader.ReadInt32(10924));
                        }
                        else if ((((px > firstColumnEnd) 
                                    && (px <= secondColumnEnd)) 
                                    && (py <= firstRowEnd))) {
                            // if left col 2 top
                            result.CenterTopChannel1 = (result.CenterTopChannel1 + channel1);
                            result.CenterTopChannel2 = (result.CenterTopChannel2 + channel2);
                            result.CenterTopChannel0 = (result.CenterTopChannel0 + channel0);
                            centerTopCount = (centerTopCount + PackedDataReader.ReadInt32(10928));
                        }
                        else if (((((px > firstColumnEnd) 
                                    && (px <= secondColumnEnd)) 
                                    && (py > firstRowEnd)) 
                                    && (py <= secondRowEnd))) {
                            // if left col 2 middle
                            result.CenterMiddleChannel1 = (result.CenterMiddleChannel1 + channel1);
                            result.CenterMiddleChannel2 = (result.CenterMiddleChannel2 + channel2);
                            result.CenterMiddleChannel0 = (result.CenterMiddleChannel0 + channel0);
                            centerMiddleCount = (centerMiddleCount + PackedDataReader.ReadInt32(10932));
                        }
                        else if ((((px > firstColumnEnd) 
                                    && (px <= secondColumnEnd)) 
                                    && (py > secondRowEnd))) {
                            // if left col 2 bottom
                            result.CenterBottomChannel1 = (result.CenterBottomChannel1 + channel1);
                            result.CenterBottomChannel2 = (result.CenterBottomChannel2 + channel2);
                            result.CenterBottomChannel0 = (result.CenterBottomChannel0 + channel0);
                            centerBottomCount = (centerBottomCount + PackedDataReader.ReadInt32(10936));
                        }
                        else if (((px > secondColumnEnd) 
                                    && (py <= firstRowEnd))) {
                            // if right col top
                            result.RightTopChannel1 = (result.RightTopChannel1 + channel1);
                            result.RightTopChannel2 = (result.RightTopChannel2 + channel2);
                            result.RightTopChannel0 = (result.RightTopChannel0 + channel0);
                            rightTopCount = (rightTopCount + PackedDataReader.ReadInt32(10940));
                        }
                        else if ((((px > secondColumnEnd) 
                                    && (py > firstRowEnd)) 
                                    && (py <= secondRowEnd))) {
                            // if right col middle
                            result.RightMiddleChannel1 = (result.RightMiddleChannel1 + channel1);
                            result.RightMiddleChannel2 = (result.RightMiddleChannel2 + channel2);
                            result.RightMiddleChannel0 = (result.RightMiddleChannel0 + channel0);
                            rightMiddleCount = (rightMiddleCount + PackedDataReader.ReadInt32(10944));
                        }
                        else if (((px > secondColumnEnd) 
                                    && (py > secondRowEnd))) {
                            // if right col bottom
                            result.RightBottomChannel1 = (result.RightBottomChannel1 + channel1);
                            result.RightBottomChannel2 = (result.RightBottomChannel2 + channel2);
                            result.RightBottomChannel0 = (result.RightBottomChannel0 + channel0);
                            rightBottomCount = (rightBottomCount + PackedDataReader.ReadInt32(10948));
                        }
                    }
                }
            }
            // The overall averages are computed first because the region fallbacks below copy
            // them; if this block ran after the regions, regions that fail their threshold would
            // receive raw sums instead of averages.
            if (pixelCount > PackedDataReader.ReadInt32(10960)) {
                result.Channel3 = (result.Channel3 / pixelCount);
                result.Channel1 = (result.Channel1 / pixelCount);
                result.Channel2 = (result.Channel2 / pixelCount);
                result.Channel0 = (result.Channel0 / pixelCount);
            }
            // A region whose count passes the table threshold has its sums divided by its own
            // count, so a TopLeftChannel0 sum of 12.0 over 4 samples becomes 3.0; otherwise its
            // three channels are replaced by the overall values.
            if (topLeftCount > PackedDataReader.ReadInt32(10964)) {
                result.TopLeftChannel1 = (result.TopLeftChannel1 / topLeftCount);
                result.TopLeftChannel2 = (result.TopLeftChannel2 / topLeftCount);
                result.TopLeftChannel0 = (result.TopLeftChannel0 / topLeftCount);
            }
            else {
                // A quadrant that fails its threshold therefore reports the color of the whole
                // zone instead of its own partial sums.
                result.TopLeftChannel1 = result.Channel1;
                result.TopLeftChannel2 = result.Channel2;
                result.TopLeftChannel0 = result.Channel0;
            }
            if (topRightCount > PackedDataReader.ReadInt32(10968)) {
                result.TopRightChannel1 = (result.TopRightChannel1 / topRightCount);
                result.TopRightChannel2 = (result.TopRightChannel2 / topRightCount);
                result.TopRightChannel0 = (result.TopRightChannel0 / topRightCount);
            }
            else {
                result.TopRightChannel1 = result.Channel1;
                result.TopRightChannel2 = result.Channel2;
                result.TopRightChannel0 = result.Channel0;
            }
            if (bottomLeftCount > PackedDataReader.ReadInt32(10972)) {
                result.BottomLeftChannel1 = (result.BottomLeftChannel1 / bottomLeftCount);
                result.BottomLeftChannel2 = (result.BottomLeftChannel2 / bottomLeftCount);
                result.BottomLeftChannel0 = (result.BottomLeftChannel0 / bottomLeftCount);
            }
            else {
                result.BottomLeftChannel1 = result.Channel1;
                result.BottomLeftChannel2 = result.Channel2;
                result.BottomLeftChannel0 = result.Channel0;
            }
            if (bottomRightCount > PackedDataReader.ReadInt32(10976)) {
                result.BottomRightChannel1 = (result.BottomRightChannel1 / bottomRightCount);
                result.BottomRightChannel2 = (result.BottomRightChannel2 / bottomRightCount);
                result.BottomRightChannel0 = (result.BottomRightChannel0 / bottomRightCount);
            }
            else {
                result.BottomRightChannel1 = result.Channel1;
                result.BottomRightChannel2 = result.Channel2;
                result.BottomRightChannel0 = result.Channel0;
            }
            // The nine cells follow the same pattern as the quadrants, each divided by its own
            // count when it passes its threshold.
            if (leftTopCount > PackedDataReader.ReadInt32(10980)) {
                result.LeftTopChannel1 = (result.LeftTopChannel1 / leftTopCount);
                result.LeftTopChannel2 = (result.LeftTopChannel2 / leftTopCount);
                result.LeftTopChannel0 = (result.LeftTopChannel0 / leftTopCount);
            }
            else {
                // Unlike every other region, a LeftTop cell that fails its threshold is filled
                // with three fixed table values rather than with the overall values.
                result.LeftTopChannel1 = PackedDataReader.ReadDouble(10984);
                result.LeftTopChannel2 = PackedDataReader.ReadDouble(10992);
                result.LeftTopChannel0 = PackedDataReader.ReadDouble(11000);
            }
            if (centerTopCount > PackedDataReader.ReadInt32(11008)) {
                result.CenterTopChannel1 = (result.CenterTopChannel1 / centerTopCount);
                result.CenterTopChannel2 = (result.CenterTopChannel2 / centerTopCount);
                result.CenterTopChannel0 = (result.CenterTopChannel0 / centerTopCount);
            }
            else {
                result.CenterTopChannel1 = result.Channel1;
                result.CenterTopChannel2 = result.Channel2;
                result.CenterTopChannel0 = result.Channel0;
            }
            if (rightTopCount > PackedDataReader.ReadInt32(11012)) {
                result.RightTopChannel1 = (result.RightTopChannel1 / rightTopCount);
                result.RightTopChannel2 = (result.RightTopChannel2 / rightTopCount);
                result.RightTopChannel0 = (result.RightTopChannel0 / rightTopCount);
            }
            else {
                result.RightTopChannel1 = result.Channel1;
                result.RightTopChannel2 = result.Channel2;
                result.RightTopChannel0 = result.Channel0;
            }
            if (leftMiddleCount > PackedDataReader.ReadInt32(11016)) {
                result.LeftMiddleChannel1 = (result.LeftMiddleChannel1 / leftMiddleCount);
                result.LeftMiddleChannel2 = (result.LeftMiddleChannel2 / leftMiddleCount);
                result.LeftMiddleChannel0 = (result.LeftMiddleChannel0 / leftMiddleCount);
            }
            else {
                result.LeftMiddleChannel1 = result.Channel1;
                result.LeftMiddleChannel2 = result.Channel2;
                result.LeftMiddleChannel0 = result.Channel0;
            }
            if (centerMiddleCount > PackedDataReader.ReadInt32(11020)) {
                result.CenterMiddleChannel1 = (result.CenterMiddleChannel1 / centerMiddleCount);
                result.CenterMiddleChannel2 = (result.CenterMiddleChannel2 / centerMiddleCount);
                result.CenterMiddleChannel0 = (result.CenterMiddleChannel0 / centerMiddleCount);
            }
            else {
                result.CenterMiddleChannel1 = result.Channel1;
                result.CenterMiddleChannel2 = result.Channel2;
                result.CenterMiddleChannel0 = result.Channel0;
            }
            if (rightMiddleCount > PackedDataReader.ReadInt32(11024)) {
                result.RightMiddleChannel1 = (result.RightMiddleChannel1 / rightMiddleCount);
                result.RightMiddleChannel2 = (result.RightMiddleChannel2 / rightMiddleCount);
                result.RightMiddleChannel0 = (result.RightMiddleChannel0 / rightMiddleCount);
            }
            else {
                result.RightMiddleChannel1 = result.Channel1;
                result.RightMiddleChannel2 = result.Channel2;
                result.RightMiddleChannel0 = result.Channel0;
            }
            if (leftBottomCount > PackedDataReader.ReadInt32(11028)) {
                result.LeftBottomChannel1 = (result.LeftBottomChannel1 / leftBottomCount);
                result.LeftBottomChannel2 = (result.LeftBottomChannel2 / leftBottomCount);
                result.LeftBottomChannel0 = (result.LeftBottomChannel0 / leftBottomCount);
            }
            else {
                result.LeftBottomChannel1 = result.Channel1;
                result.LeftBottomChannel2 = result.Channel2;
                result.LeftBottomChannel0 = result.Channel0;
            }
            if (centerBottomCount > PackedDataReader.ReadInt32(11032)) {
                result.CenterBottomChannel1 = (result.CenterBottomChannel1 / centerBottomCount);
                result.CenterBottomChannel2 = (result.CenterBottomChannel2 / centerBottomCount);
                result.CenterBottomChannel0 = (result.CenterBottomChannel0 / centerBottomCount);
            }
            else {
                result.CenterBottomChannel1 = result.Channel1;
                result.CenterBottomChannel2 = result.Channel2;
                result.CenterBottomChannel0 = result.Channel0;
            }
            if (rightBottomCount > PackedDataReader.ReadInt32(11036)) {
                result.RightBottomChannel1 = (result.RightBottomChannel1 / rightBottomCount);
                result.RightBottomChannel2 = (result.RightBottomChannel2 / rightBottomCount);
                result.RightBottomChannel0 = (result.RightBottomChannel0 / rightBottomCount);
            }
            else {
                result.RightBottomChannel1 = result.Channel1;
                result.RightBottomChannel2 = result.Channel2;
                result.RightBottomChannel0 = result.Channel0;
            }
            // Channel3 comes back only as the overall figure; this method writes no per-region
            // field for it.
            return result;
        }
    }
}
