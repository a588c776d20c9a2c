namespace Mosaic
{
  /// <summary>
  /// The part of the crop frame a drag holds: none, one of its four edges, or the whole frame.
  /// </summary>
  public enum LayoutMode
  {
    None,
    LeftEdge,
    RightEdge,
    BottomEdge,
    TopEdge,
    Move,
  }
}
