/*
 * Builds the vertex lists and WPF geometries for one cell of a grid of shapes, with the shape type
 * chosen by the Level argument. BuildArcPoints turns row, column, size, origin and the two shift
 * values into the cell's anchor, then passes it to BuildCurvePoints, which lays out that level's
 * vertices. BuildPolyline moves every vertex along its corner bisector to get an offset outline,
 * and BuildSpacedPoints applies it twice. The Create methods turn the final points into either a
 * bounding rectangle or a rounded path through DrawingHelper. No state is shared; every geometry
 * method is static and works only on its arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace App.Imaging
{
    /// <summary>
    /// Adds static geometry helpers to CalibrationState; construction and persistence defer
    /// entirely to the base class.
    /// </summary>
    internal class ShapeBuilder : CalibrationState
    {
        public ShapeBuilder()
        {
        }

        public ShapeBuilder(string name) : base(name)
        {
        }

        /// <summary>
        /// Bounding box of the unoffset vertices, so the level rules and exceptions of
        /// BuildArcPoints apply here too.
        /// </summary>
        public static Rect GetArcBounds(double size, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            return DrawingHelper.GetBoundingRect(BuildArcPoints(size, originX, originY, rowShift, columnShift, row, column, level));
        }

        /// <summary>
        /// Computes the anchor of cell (row, column) and returns its shape's vertices. Branches are
        /// tested in order and the first matching level wins; level 0 is compared with the literal,
        /// the others with stored integers.
        /// </summary>
        public static ArrayList BuildArcPoints(double size, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            // Both shifts are subtracted from the origin in every branch, so they slide the whole
            // grid rather than one cell.
            var shiftY = LabelLayer.ShiftedValue(rowShift, size, level);
            var shiftX = LabelLayer.ShiftedValueAlt(columnShift, size, level);

            // Fallback anchor, kept only when level matches none of the branches below.
            var left = PackedDataReader.ReadDouble(11152);
            var top = PackedDataReader.ReadDouble(11160);

            if (level == 0)
            {
                // Left grows linearly with column and top with row, each scaled by size, plus the
                // shifted origin divided by a stored factor. Example: with size 10, one column to
                // the right adds 10 times the stored column step to left.
                left = size * (PackedDataReader.ReadDouble(11168) + PackedDataReader.ReadDouble(11176) * column) + (originX - shiftX) / PackedDataReader.ReadDouble(11184);
                top = Math.Sqrt(PackedDataReader.ReadDouble(11192)) * row * size * PackedDataReader.ReadDouble(11200) + (originY - shiftY) / PackedDataReader.ReadDouble(11208);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11216))
            {
                left = (PackedDataReader.ReadDouble(11220) * column + PackedDataReader.ReadDouble(11228)) * Math.Sqrt(PackedDataReader.ReadDouble(11236)) * size + (originX - shiftX) / PackedDataReader.ReadDouble(11244);
                top = row * size * PackedDataReader.ReadDouble(11252) + (originY - shiftY) / PackedDataReader.ReadDouble(11260);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11268))
            {
                left = size * (PackedDataReader.ReadDouble(11272) + PackedDataReader.ReadDouble(11280) * column) + (originX - shiftX) / PackedDataReader.ReadDouble(11288);
                top = Math.Sqrt(PackedDataReader.ReadDouble(11296)) * row * size * PackedDataReader.ReadDouble(11304) + (originY - shiftY) / PackedDataReader.ReadDouble(11312);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11320))
            {
                left = (PackedDataReader.ReadDouble(11324) * column + PackedDataReader.ReadDouble(11332)) * Math.Sqrt(PackedDataReader.ReadDouble(11340)) * size + (originX - shiftX) / PackedDataReader.ReadDouble(11348);
                // Here the row factor is a stored value divided by a square root rather than
                // multiplied by one.
                top = row * size * (PackedDataReader.ReadDouble(11356) / Math.Sqrt(PackedDataReader.ReadDouble(11364))) + (originY - shiftY) / PackedDataReader.ReadDouble(11372);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11380))
            {
                // Throws before any point is built, so every method that goes through
                // BuildArcPoints fails for this level.
                throw new Exception(PackedStringReader.ReadString(24468));
            }

            return BuildCurvePoints(size, left, top, level);
        }

        /// <summary>
        /// Returns one shape's vertices anchored at (x, y), in a fixed order around the outline;
        /// BuildPolyline treats consecutive entries as neighbours and wraps the last back to the
        /// first, so the order matters.
        /// </summary>
        public static ArrayList BuildCurvePoints(double size, double x, double y, Level level)
        {
            var result = new ArrayList();
            if (level == 0)
            {
                // Six-vertex outline whose first edge runs from (x, y) to (x + size, y).
                Point tl1 = new Point(x, y);
                Point tr1 = new Point(x + size, y);
                Point tr2 = new Point(x + PackedDataReader.ReadDouble(11384) * size, y + PackedDataReader.ReadDouble(11392) * Math.Sqrt(PackedDataReader.ReadDouble(11400)) * size);
                Point bl1 = new Point(x + size, y + Math.Sqrt(PackedDataReader.ReadDouble(11408)) * size);
                Point bl2 = new Point(x, y + Math.Sqrt(PackedDataReader.ReadDouble(11416)) * size);
                Point ml1 = new Point(x - PackedDataReader.ReadDouble(11424) * size, y + PackedDataReader.ReadDouble(11432) * Math.Sqrt(PackedDataReader.ReadDouble(11440)) * size);
                result.Add(tl1);
                result.Add(tr1);
                result.Add(tr2);
                result.Add(bl1);
                result.Add(bl2);
                result.Add(ml1);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11448))
            {
                Point tl1 = new Point(x, y);
                Point tl2 = new Point(x + size * Math.Sqrt(PackedDataReader.ReadDouble(11452)) * PackedDataReader.ReadDouble(11460), y + PackedDataReader.ReadDouble(11468) * size);
                Point tr1 = new Point(x + size * Math.Sqrt(PackedDataReader.ReadDouble(11476)) * PackedDataReader.ReadDouble(11484), y + PackedDataReader.ReadDouble(11492) * size);
                Point bl1 = new Point(x, y + PackedDataReader.ReadDouble(11500) * size);
                Point ml1 = new Point(x - size * Math.Sqrt(PackedDataReader.ReadDouble(11508)) * PackedDataReader.ReadDouble(11516), y + PackedDataReader.ReadDouble(11524) * size);
                Point mr1 = new Point(x - size * Math.Sqrt(PackedDataReader.ReadDouble(11532)) * PackedDataReader.ReadDouble(11540), y + PackedDataReader.ReadDouble(11548) * size);
                result.Add(tl1);
                result.Add(tl2);
                result.Add(tr1);
                result.Add(bl1);
                result.Add(ml1);
                result.Add(mr1);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11556))
            {
                // Square branch: the side is size times a square root, not size itself.
                double degree = Math.Sqrt(PackedDataReader.ReadDouble(11560)) * size;
                // Shifts the square left by its side's excess over size divided by a stored value.
                // Example: size 10 and side 14 give an excess of 4.
                x -= (degree - size) / PackedDataReader.ReadDouble(11568);
                Point topLeft = new Point(x, y);
                Point topRight = new Point(x + degree, y);
                Point bottomRight = new Point(x + degree, y + degree);
                Point bottomLeft = new Point(x, y + degree);
                result.Add(topLeft);
                result.Add(topRight);
                result.Add(bottomRight);
                result.Add(bottomLeft);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11576))
            {
                Point tl1 = new Point(x, y);
                Point tr1 = new Point(x + size * Math.Sqrt(PackedDataReader.ReadDouble(11580)) * PackedDataReader.ReadDouble(11588), y + size * Math.Sqrt(PackedDataReader.ReadDouble(11596)) * PackedDataReader.ReadDouble(11604));
                Point br1 = new Point(x, y + size * Math.Sqrt(PackedDataReader.ReadDouble(11612)));
                Point bl1 = new Point(x - size * Math.Sqrt(PackedDataReader.ReadDouble(11620)) * PackedDataReader.ReadDouble(11628), y + size * Math.Sqrt(PackedDataReader.ReadDouble(11636)) * PackedDataReader.ReadDouble(11644));
                result.Add(tl1);
                result.Add(tr1);
                result.Add(br1);
                result.Add(bl1);
            }
            else if ((int)level == PackedDataReader.ReadInt32(11652))
            {
                throw new Exception(PackedStringReader.ReadString(24468));
            }
            // A level that no branch matches yields an empty list, leaving later steps no
            // vertices.
            return result;
        }

        public static ArrayList BuildOffsetPoints(double offset, double size, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            var rect = BuildArcPoints(size, originX, originY, rowShift, columnShift, row, column, level);
            return BuildPolyline(offset, rect);
        }

        /// <summary>
        /// The second pass offsets the corners produced by the first, not the original ones.
        /// </summary>
        public static ArrayList BuildSpacedPoints(double offset, double secondOffset, double size, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            var rect = BuildArcPoints(size, originX, originY, rowShift, columnShift, row, column, level);
            return BuildPolyline(secondOffset, BuildPolyline(offset, rect));
        }

        /// <summary>
        /// Returns a new list of the same order in which each vertex is moved along the bisector of
        /// the corner formed with its previous and next neighbours.
        /// </summary>
        public static ArrayList BuildPolyline(double distance, ArrayList points)
        {
            var result = new ArrayList();
            int i = PackedDataReader.ReadInt32(11656);
            while (i < points.Count)
            {
                // Adding points.Count before the modulo keeps the index non-negative, so the first
                // vertex takes the last one as its previous neighbour.
                var previous = (Point)points[(i - PackedDataReader.ReadInt32(11660) + points.Count) % points.Count];
                var current = (Point)points[i % points.Count];
                var next = (Point)points[(i + PackedDataReader.ReadInt32(11664)) % points.Count];
                var toPrevious = DrawingHelper.Distance(previous, current);
                var toNext = DrawingHelper.Distance(current, next);
                var across = DrawingHelper.Distance(previous, next);
                //According to the law of cosines, answers are in radians
                var halfAngle = Math.Acos((toPrevious * toPrevious + toNext * toNext - across * across) / (PackedDataReader.ReadDouble(11668) * toPrevious * toNext)) / PackedDataReader.ReadDouble(11676);

                // Unit vectors from the vertex toward each neighbour; their sum points along the
                // corner bisector. Coincident neighbours make toPrevious or toNext zero, and these
                // divisions then give infinity or NaN.
                var previousX = (previous.X - current.X) / toPrevious;
                var previousY = (previous.Y - current.Y) / toPrevious;
                var nextX = (next.X - current.X) / toNext;
                var nextY = (next.Y - current.Y) / toNext;
                var directionX = previousX + nextX;
                var directionY = previousY + nextY;
                // If both neighbours lie in opposite directions on one line, the sum and its
                // length are zero and the direction becomes NaN.
                var length = Math.Sqrt(directionX * directionX + directionY * directionY);
                // The shift along the bisector is distance divided by tan(halfAngle). Example: at
                // a half angle of 45 degrees tan is 1, so a distance of 3 moves the vertex 3
                // units.
                directionX = (directionX / length) * (distance / Math.Tan(halfAngle));
                directionY = (directionY / length) * (distance / Math.Tan(halfAngle));
                result.Add(new Point(current.X + directionX, current.Y + directionY));
                i += PackedDataReader.ReadInt32(11684);
            }
            return result;
        }

        /// <summary>
        /// Builds the doubly offset outline; one stored level gets its axis-aligned bounding
        /// rectangle, every other level a rounded path.
        /// </summary>
        public static Geometry CreateArcGeometry(double offset, double secondOffset, double size, double radius, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            var points = BuildSpacedPoints(offset, secondOffset, size, originX, originY, rowShift, columnShift, row, column, level);
            if ((int)level == PackedDataReader.ReadInt32(11688))
                return new RectangleGeometry(DrawingHelper.GetBoundingRect(points));
            // The corner radius is reduced by secondOffset so the rounding follows the second
            // offset pass.
            return DrawingHelper.CreateRoundedPath(points, radius - secondOffset);
        }

        /// <summary>
        /// Same choice as CreateArcGeometry, with a single offset pass and the radius unchanged.
        /// </summary>
        public static Geometry CreateOffsetGeometry(double offset, double size, double radius, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            var points = BuildOffsetPoints(offset, size, originX, originY, rowShift, columnShift, row, column, level);
            if ((int)level == PackedDataReader.ReadInt32(11692))
                return new RectangleGeometry(DrawingHelper.GetBoundingRect(points));
            return DrawingHelper.CreateRoundedPath(points, radius);
        }

        /// <summary>
        /// Unoffset outline, rounded with a stored radius rather than a caller-supplied one.
        /// </summary>
        public static Geometry CreateCurveGeometry(double size, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            var points = BuildArcPoints(size, originX, originY, rowShift, columnShift, row, column, level);
            if ((int)level == PackedDataReader.ReadInt32(11696))
                return new RectangleGeometry(DrawingHelper.GetBoundingRect(points));
            return DrawingHelper.CreateRoundedPath(points, PackedDataReader.ReadDouble(11700));
        }

        /// <summary>
        /// Bounding box of the same doubly offset points that CreateArcGeometry rounds.
        /// </summary>
        public static Rect GetShapeBounds(double offset, double secondOffset, double size, double originX, double originY, int rowShift, int columnShift, int row, int column, Level level)
        {
            var points = BuildSpacedPoints(offset, secondOffset, size, originX, originY, rowShift, columnShift, row, column, level);
            return DrawingHelper.GetBoundingRect(points);
        }

        /// <summary>
        /// Writes only base-class values and returns the dictionary it was given.
        /// </summary>
        public override Dictionary<object, object> FillDictionary(Dictionary<object, object> values)
        {
            base.FillDictionary(values);
            return values;
        }

        public override void ReadFromDictionary(Dictionary<object, object> values)
        {
            base.ReadFromDictionary(values);
        }
    }
}
