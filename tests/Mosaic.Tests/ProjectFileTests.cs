using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

namespace Mosaic.Tests
{
    public class ProjectFileTests
    {
        private static Dictionary<object, object> ThroughJson(Dictionary<object, object> data)
        {
            return JsonConvert.DeserializeObject<Dictionary<object, object>>(JsonConvert.SerializeObject(data));
        }

        [Fact]
        public void TileCropMirrorAndScoresComeBackFromTheProjectFile()
        {
            ExtendedPageSettings tile = new ExtendedPageSettings("C:\\pictures\\tile.jpg");
            tile.CropRegion = new ImageCropRegion(0.25, 0.75, 0.5);
            tile.IsMirrored = true;
            tile.PaletteDistances = new double[] { 1.5, 2.5 };

            ExtendedPageSettings loaded = new ExtendedPageSettings();
            loaded.ReadFromDictionary(ThroughJson(tile.ToDictionary()));

            Assert.Equal("C:\\pictures\\tile.jpg", loaded.PagePath);
            Assert.Equal(0.25, loaded.CropRegion.CenterX);
            Assert.Equal(0.75, loaded.CropRegion.CenterY);
            Assert.Equal(0.5, loaded.CropRegion.Scale);
            Assert.True(loaded.IsMirrored);
            Assert.Equal(new double[] { 1.5, 2.5 }, loaded.PaletteDistances.Take(2));
        }

        [Fact]
        public void AnEmptyCellLoadsWithoutPathOrCrop()
        {
            ExtendedPageSettings loaded = new ExtendedPageSettings("stale.jpg");
            loaded.CropRegion = new ImageCropRegion(0.5, 0.5, 1);
            loaded.ReadFromDictionary(ThroughJson(new ExtendedPageSettings().ToDictionary()));
            Assert.True(loaded.HasNoPath());
            Assert.Null(loaded.CropRegion);
            Assert.Null(loaded.PaletteDistances);
        }
    }
}
