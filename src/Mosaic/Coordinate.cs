using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Mosaic
{
    class Coordinate
    {
        public int Row;
        public int Column;

        /// <summary>
        /// Row and Column are stored as given, without range checks.
        /// </summary>
        public Coordinate(int row, int column)
        {
            this.Row = row;
            this.Column = column;
        }
    }
}
