/*
 * Holds the settings of one mosaic page: an image path, an optional crop window, a boolean flag
 * and an optional list of numbers, and converts them to and from a dictionary with short string
 * keys. ToDictionary goes through the virtual WriteToDictionary, so a subclass override also
 * applies there. ReadFromDictionary expects nested values in the shapes Json.NET produces when
 * parsing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Mosaic
{
  internal class PageSettings
  {
    public string PagePath;
    public ImageCropRegion CropRegion;
    public bool IsMirrored;
    public double[] PaletteDistances;

    public PageSettings()
    {
      this.PagePath = null;
      this.CropRegion = null;
      this.IsMirrored = false;
    }

    public PageSettings(string pagePath)
    {
      this.PagePath = pagePath;
      this.CropRegion = null;
      this.IsMirrored = false;
    }

    public Dictionary<object, object> ToDictionary()
    {
      Dictionary<object, object> dictionary = new Dictionary<object, object>();
      this.WriteToDictionary(dictionary);
      return dictionary;
    }

    /// <summary>
    /// Uses Dictionary.Add, so the passed dictionary must not already hold any of these keys except
    /// "panz", which is removed when there is no crop region. A blank path is skipped, and "psipk"
    /// is always written with the fixed text "psipkv".
    /// </summary>
    public virtual Dictionary<object, object> WriteToDictionary(Dictionary<object, object> dictionary)
    {
      if (!this.HasNoPath())
        dictionary.Add("pppath", this.PagePath);
      if (this.CropRegion != null)
        dictionary.Add("panz", GeometryHelpers.CropRegionToDictionary(this.CropRegion));
      else
        dictionary.Remove("panz");
      dictionary.Add("cepmi", this.IsMirrored);
      if (this.PaletteDistances != null)
      {
        ArrayList arrayList = new ArrayList();
        for (int index = 0; index < this.PaletteDistances.Length; ++index)
          arrayList.Add(this.PaletteDistances[index]);
        dictionary.Add("cepoirdwc", arrayList);
      }
      dictionary.Add("psipk", "psipkv");
      return dictionary;
    }

    /// <summary>
    /// An absent key resets its field, so after reading, the object reflects only what the
    /// dictionary holds. "panz" must be a JObject and "cepoirdwc" a JArray.
    /// </summary>
    public virtual void ReadFromDictionary(Dictionary<object, object> dictionary)
    {
      if (dictionary.ContainsKey("pppath"))
        this.PagePath = (string) dictionary["pppath"];
      else
        this.PagePath = null;
      if (dictionary.ContainsKey("panz"))
        this.CropRegion = GeometryHelpers.CropRegionFromDictionary(((Newtonsoft.Json.Linq.JObject) dictionary["panz"]).ToObject<Dictionary<object, object>>());
      else
        this.CropRegion = null;
      if (dictionary.ContainsKey("cepmi"))
        this.IsMirrored = (bool) dictionary["cepmi"];
      else
        this.IsMirrored = false;
      if (dictionary.ContainsKey("cepoirdwc"))
      {
        Newtonsoft.Json.Linq.JArray jarray = (Newtonsoft.Json.Linq.JArray) dictionary["cepoirdwc"];
        if (jarray != null)
        {
          // The array always has 14 slots: fewer stored values leave trailing zeros, and more than
          // 14 throws IndexOutOfRangeException.
          this.PaletteDistances = new double[14];
          int index = 0;
          foreach (Newtonsoft.Json.Linq.JValue jvalue in jarray)
          {
            this.PaletteDistances[index] = jvalue.ToObject<double>();
            ++index;
          }
        }
      }
      else
        this.PaletteDistances = null;
    }

    /// <summary>
    /// True for a null, empty or whitespace-only path.
    /// </summary>
    public bool HasNoPath()
    {
      if (this.PagePath != null)
        return this.PagePath.Trim().Length <= 0;
      return true;
    }
  }
}
