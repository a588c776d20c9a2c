namespace Mosaic
{
  /// <summary>
  /// Six modes, numbered 0 to 5 in declaration order.
  /// </summary>
  public enum LayoutMode
  {
    Mode0,
    Mode1,
    Mode2,
    Mode3,
    Mode4,
    Mode5,
  }
}
