/*
 * Two states: Off is 0 and On is 1.
 */
namespace Mosaic
{
  internal enum ToggleState
  {
    Off,
    On,
  }
}
