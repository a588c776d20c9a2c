namespace Mosaic
{
    public enum TileShape : int
    {
        /// <summary>
        /// Being first, Hexagon equals 0, so default(TileShape) is Hexagon.
        /// </summary>
        Hexagon,
        RotatedHexagon,
        Circle,
        Diamond,
        CircledHexagon
    }
}
