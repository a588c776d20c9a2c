using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Mosaic
{
    class Coordinate
    {
        public int X;
        public int Y;

        /// <summary>
        /// X and Y are stored as given, without range checks.
        /// </summary>
        public Coordinate(int row, int column)
        {
            this.X = row;
            this.Y = column;
        }
    }
}
