/*
 * Names four corners by index, Corner0 through Corner3, with no behaviour.
 */
namespace Mosaic
{
  internal enum Corner
  {
    Corner0,
    Corner1,
    Corner2,
    Corner3,
  }
}
