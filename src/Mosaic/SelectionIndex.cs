/*
 * Nine byte-backed values, Index0 through Index8, with no behaviour.
 */
namespace Mosaic
{
  public enum SelectionIndex : byte
  {
    Index0,
    Index1,
    Index2,
    Index3,
    Index4,
    Index5,
    Index6,
    Index7,
    Index8,
  }
}
