using System;
using System.Collections.Generic;

namespace App.Imaging {
    abstract partial class CanvasBase {

        /// <summary>
        /// Writes into the caller's map and returns that same map, so entries already in it that
        /// aren't overwritten here are kept.
        /// </summary>
        public virtual Dictionary<object, object> Serialize(Dictionary<object, object> data, bool omitRevision) {
            data["VERSION"] = "3.6.7";
            if (!omitRevision) {
                data["REVISION"] = OffsetX;
            }
            data["s"] = Alignment;
            data["f"] = Layers;
            data["r"] = MosaicHeight;
            data["t"] = MosaicWidth;
            data["z"] = Generation;
            if (Fit != null) {
                data["v"] = DrawingHelper.Point3DToMap(Fit);
            } else {
                // Removes any "v" left in a reused map, so a null Fit is not restored as an old
                // value.
                data.Remove("v");
            }
            // Mode is stored as its integer value.
            data["g"] = (int)Mode;
            // The image text is embedded only when it is longer than a length read from packed
            // data.
            if (ImagePath != null && ImagePath.Length > PackedDataReader.ReadInt32(12544)) {
                data["b64"] = ImagePath;
            }
            data["color"] = DrawingHelper.ColorToMap(BackgroundColor);
            // Integer ids become string keys; distinct ids give distinct strings, so Add does not
            // throw.
            Dictionary<string, Dictionary<object, object>> cellContent = new Dictionary<string, Dictionary<object, object>>(ElementsById.Count);
            foreach (KeyValuePair<int, CalibrationState> entry in ElementsById) {
                cellContent.Add(System.Convert.ToString(entry.Key), entry.Value.Serialize());
            }
            data["cell_content"] = cellContent;
            data["zoom"] = Scale;
            data["inter"] = IsSnapEnabled;
            data["markers"] = IsCached;
            data["quality"] = GridSpacing;
            data["tolerance"] = Delay;
            if (PropertiesById != null) {
                Dictionary<string, Dictionary<object, object>> cellData = new Dictionary<string, Dictionary<object, object>>(PropertiesById.Count);
                foreach (KeyValuePair<int, FileEntry> keyValuePair in PropertiesById) {
                    cellData.Add(System.Convert.ToString(keyValuePair.Key), keyValuePair.Value.Serialize());
                }
                data["cell_dt"] = cellData;
            }
            data["styled_content"] = IsInitialized;
            Dictionary<string, Dictionary<object, object>> resources = new Dictionary<string, Dictionary<object, object>>(NamedItems.Count);
            foreach (KeyValuePair<string, Viewport> keyValuePair in NamedItems) {
                resources.Add(keyValuePair.Key, DrawingHelper.Point3DToMap(keyValuePair.Value));
            }
            data["resources"] = resources;
            return data;
        }
    }
}
