using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace App.Imaging
{
    class TilePosition
    {
        public int Column;
        public int Row;

        /// <summary>
        /// Column and Row are stored as given, without range checks.
        /// </summary>
        public TilePosition(int column, int row)
        {
            this.Column = column;
            this.Row = row;
        }
    }
}
