/*
 * Subclasses PageSettings; both constructors and both dictionary overrides pass straight to the
 * base, so it reads and writes exactly as PageSettings does.
 */
using System.Collections.Generic;

namespace Mosaic
{
  internal class ExtendedPageSettings : PageSettings
  {
    public ExtendedPageSettings()
    {
    }

    public ExtendedPageSettings(string pagePath) : base(pagePath)
    {
    }

    public override Dictionary<object, object> WriteToDictionary(Dictionary<object, object> dictionary)
    {
      base.WriteToDictionary(dictionary);
      return dictionary;
    }

    public override void ReadFromDictionary(Dictionary<object, object> dictionary)
    {
      base.ReadFromDictionary(dictionary);
    }
  }
}
