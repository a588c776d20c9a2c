/*
 * Handles mouse-driven selection, resizing and moving of the RenderItem objects in Items on a
 * DrawingCanvas. A mouse down records in CursorKind which part of the selected item was hit, or
 * picks a new selection through FindElementAt. Each mouse move then reads CursorKind: one path
 * changes the selected item's Size from the horizontal gap between LastPoint and EndPoint, the
 * other shifts its Position by that gap and passes the result through SnapToGuides. A mouse up
 * clears the outline and snap state and resets CursorKind, so calls are expected in down, move, up
 * order.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;

namespace App.Imaging {
    internal abstract partial class CanvasBase {
        /// <summary>
        /// Resets HasOutline and CursorKind first, so a click that hits no handle falls through to
        /// the selection step below.
        /// </summary>
        public void HandleMouseDown2(DrawingCanvas canvas, Point position, Double scaleX, Double scaleY, MouseButtonEventArgs args) {
            this.HasOutline = (PackedDataReader.ReadInt32(13060) != 0);
            this.CursorKind = (SequenceStep)PackedDataReader.ReadInt32(13064);
            // Items is indexed with CurrentIndex only when it is at least this packed bound, which
            // marks whether anything is selected.
            if (this.CurrentIndex >= PackedDataReader.ReadInt32(13068)) {
                RenderItem element = (RenderItem)this.Items[this.CurrentIndex];
                // The hit-test result replaces CursorKind, and HandleMouseMove later reads it to
                // choose between resizing and moving.
                this.CursorKind = element.HitTest(position, scaleX, scaleY, this.MosaicWidth, this.MosaicHeight);
                if (this.CursorKind != (SequenceStep)PackedDataReader.ReadInt32(13072)) {
                    Cursor cursor = DrawingHelper.GetCursor(element.GetCursorType());
                    ImageCodecHolder.Invoke(canvas, cursor);
                }
            }
            if (this.CursorKind == (SequenceStep)PackedDataReader.ReadInt32(13076)) {
                Int32 index = FindElementAt(position, scaleX, scaleY);
                // When no item lies under the pointer, only LoadOffsetY runs and the current
                // selection is kept.
                if (index < PackedDataReader.ReadInt32(13080)) {
                    this.LoadOffsetY();
                    return;
                }
                if (ConfigValueHolder.Invoke(args) == PackedDataReader.ReadInt32(13084)) {
                    // Clicking the already selected item while either of the two packed keys is
                    // held also keeps the selection unchanged.
                    if (this.CurrentIndex == index) {
                        if (Keyboard.IsKeyDown((Key)PackedDataReader.ReadInt32(13088)) || Keyboard.IsKeyDown((Key)PackedDataReader.ReadInt32(13092))) {
                            this.LoadOffsetY();
                            return;
                        }
                    }
                    // Otherwise both offsets are loaded before CurrentIndex moves to the clicked
                    // item, and the canvas cursor is replaced.
                    this.LoadOffsetY();
                    this.LoadOffsetX();
                    this.CurrentIndex = index;
                    ImageCodecHolder.Invoke(canvas, Zinnia.Get());
                    return;
                }
            }
        }

        public void HandleMouseMove(DrawingCanvas canvas, Point position, Double scaleX, Double scaleY) {
            this.HasOutline = (PackedDataReader.ReadInt32(13100) != 0);
            this.HasChanges = (PackedDataReader.ReadInt32(13104) != 0);
            // Fresh lists each move mean guides found on an earlier move never carry over;
            // SnapToGuides refills them.
            this.SnapXs = new ArrayList();
            this.BottomMarks = new ArrayList();
            if (this.CurrentIndex >= PackedDataReader.ReadInt32(13108)) {
                RenderItem element = (RenderItem)this.Items[this.CurrentIndex];
                if (this.CursorKind != (SequenceStep)PackedDataReader.ReadInt32(13112)) {
                    // Both points are mapped through the item's transform, so the difference is
                    // measured along the item's own axes.
                    var transform = element.GetTransform(scaleX, scaleY);
                    Point last = InstanceHolder37.Invoke(Kiln.Invoke(transform), this.LastPoint);
                    Point end = InstanceHolder37.Invoke(Kiln.Invoke(transform), this.EndPoint);
                    Double delta = last.X - end.X;
                    // The multiplier is one of two packed integers chosen by CursorKind, and the
                    // gap is divided by scaleX; for a gap of 10, scaleX 2 and multiplier m, Size
                    // changes by 5m.
                    element.Size += ((this.CursorKind == (SequenceStep)PackedDataReader.ReadInt32(13116)) ? PackedDataReader.ReadInt32(13124) : PackedDataReader.ReadInt32(13120)) * delta / scaleX;
                    // Size is clamped to a packed minimum, and the method returns at once.
                    if (element.Size < PackedDataReader.ReadDouble(13128)) {
                        element.Size = PackedDataReader.ReadDouble(13136);
                        return;
                    }
                }
                else {
                    // Screen distance is divided by each axis scale; LastPoint (110,50), EndPoint
                    // (100,50) and scale 2 give dx 5, dy 0.
                    Double dx = (this.LastPoint.X - this.EndPoint.X) / scaleX;
                    Double dy = (this.LastPoint.Y - this.EndPoint.Y) / scaleY;
                    Point moved = new Point(element.Position.X + dx, element.Position.Y + dy);
                    element.Position = SnapToGuides(moved);
                }
            }
        }

        public Point SnapToGuides(Point point) {
            RenderItem element = (RenderItem)this.Items[this.CurrentIndex];
            // HashSets keep each candidate coordinate once even when several items share it.
            var xs = new HashSet<Double>();
            HashSet<Double> lefts = new HashSet<Double>();
            HashSet<Double> rights = new HashSet<Double>();
            HashSet<Double> ys = new HashSet<Double>();
            xs.Add(PackedDataReader.ReadDouble(13144));
            ys.Add(PackedDataReader.ReadDouble(13152));
            // The loop's start and step come from packed data, and the selected item is skipped so
            // it cannot snap to itself.
            for (Int32 m = PackedDataReader.ReadInt32(13160); m < this.Items.Count; m += PackedDataReader.ReadInt32(13188)) {
                if (m != this.CurrentIndex) {
                    RenderItem other = (RenderItem)this.Items[m];
                    xs.Add(other.Position.X);
                    ys.Add(other.Position.Y);
                    // Edge candidates come only from items whose Rotation equals the packed value,
                    // since their edges are found from Position.X and Size alone.
                    if (other.Rotation == PackedDataReader.ReadDouble(13164)) {
                        lefts.Add(other.Position.X - other.Size * PackedDataReader.ReadDouble(13172));
                        rights.Add(other.Position.X + other.Size * PackedDataReader.ReadDouble(13180));
                    }
                }
            }
            this.HasChanges = (PackedDataReader.ReadInt32(13192) != 0);
            this.SnapXs = new ArrayList();
            this.BottomMarks = new ArrayList();
            var snapX = PackedDataReader.ReadDouble(13196);
            Double snapY = PackedDataReader.ReadDouble(13204);
            // Every candidate within the packed tolerance sets HasChanges and is recorded, and
            // later matches overwrite snapX, so the left and right edge passes take precedence
            // over this one.
            foreach (Double x in xs) {
                if (Math.Abs(x - point.X) < PackedDataReader.ReadDouble(13212)) {
                    this.HasChanges = (PackedDataReader.ReadInt32(13220) != 0);
                    snapX = x;
                    this.SnapXs.Add(x);
                }
            }
            foreach (Double left in lefts) {
                if (element.Rotation == PackedDataReader.ReadDouble(13224)) {
                    // The dragged item's own edge is compared with the other item's edge, and
                    // snapX becomes the centre that lines those edges up.
                    if (Math.Abs(left - (point.X - element.Size * PackedDataReader.ReadDouble(13232))) < PackedDataReader.ReadDouble(13240)) {
                        this.HasChanges = (PackedDataReader.ReadInt32(13248) != 0);
                        snapX = left + element.Size * PackedDataReader.ReadDouble(13252);
                        this.SnapXs.Add(left);
                    }
                }
            }
            foreach (Double right in rights) {
                if (element.Rotation == PackedDataReader.ReadDouble(13260)) {
                    if (Math.Abs(right - (point.X + element.Size * PackedDataReader.ReadDouble(13268))) < PackedDataReader.ReadDouble(13276)) {
                        this.HasChanges = (PackedDataReader.ReadInt32(13284) != 0);
                        snapX = right - element.Size * PackedDataReader.ReadDouble(13288);
                        this.SnapXs.Add(right);
                    }
                }
            }
            // Y is matched only against item positions and the packed Y, and the matches are
            // recorded in BottomMarks.
            foreach (Double y in ys) {
                if (Math.Abs(y - point.Y) < PackedDataReader.ReadDouble(13296)) {
                    this.HasChanges = (PackedDataReader.ReadInt32(13304) != 0);
                    snapY = y;
                    this.BottomMarks.Add(y);
                }
            }
            // A coordinate is replaced only after some match set HasChanges, and only if its snap
            // value differs from the packed comparison value.
            if (this.HasChanges) {
                if (snapX != PackedDataReader.ReadDouble(13308)) {
                    point.X = snapX;
                }
                if (snapY != PackedDataReader.ReadDouble(13316)) {
                    point.Y = snapY;
                }
            }
            // Point is a struct passed by value, so only the returned copy carries the snapped
            // coordinates.
            return point;
        }

        public void HandleMouseUp(DrawingCanvas canvas, Point position, Double scaleX, Double scaleY, MouseButtonEventArgs args) {
            this.HasOutline = (PackedDataReader.ReadInt32(13324) != 0);
            this.HasChanges = (PackedDataReader.ReadInt32(13328) != 0);
            this.SnapXs = new ArrayList();
            this.BottomMarks = new ArrayList();
            // The cursor is swapped only when something is selected.
            if (CurrentIndex >= PackedDataReader.ReadInt32(13332)) {
                ImageCodecHolder.Invoke(canvas, NotifierHolder.Get());
            }
            this.CursorKind = (SequenceStep)PackedDataReader.ReadInt32(13336);
        }

        public void DrawCursorMarker(Point position, DrawingContext drawingContext) {
            // The rectangle is offset from position by packed amounts and given a packed width and
            // height, then filled and outlined with a pen of packed thickness.
            Rect rect = new Rect(position.X - PackedDataReader.ReadDouble(13340), position.Y - PackedDataReader.ReadDouble(13348), PackedDataReader.ReadDouble(13356), PackedDataReader.ReadDouble(13364));
            drawingContext.DrawRectangle(QueueHolder.Get(), new Pen(SelfHolder066.Get(), PackedDataReader.ReadDouble(13372)), rect);
        }
    }
}
