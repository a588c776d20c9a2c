using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

namespace Mosaic.Tests
{
    public class PaletteTests
    {
        [Fact]
        public void PaletteSurvivesTheProjectFileAndMirroringTwiceRestoresIt()
        {
            ColorPalette palette = new ColorPalette { Red = 0.5, Green = 0.25, Blue = 1, Red0 = 0.1, Blue3 = 0.3, Ramp0Red = 0.7, Ramp8Blue = 0.9 };
            string json = JsonConvert.SerializeObject(palette.ToDictionary());
            ColorPalette loaded = ColorPalette.FromDictionary(JsonConvert.DeserializeObject<Dictionary<object, object>>(json));
            Assert.All(palette.ComponentDistances(loaded), distance => Assert.Equal(0.0, distance));

            ColorPalette mirrored = palette.Permuted();
            Assert.Equal(0.1, mirrored.Red1);
            Assert.Equal(0.3, mirrored.Blue2);
            Assert.Equal(0.7, mirrored.Ramp2Red);
            Assert.Equal(0.9, mirrored.Ramp6Blue);
            Assert.Equal(0.0, mirrored.DistanceTo(palette));
            Assert.All(palette.ComponentDistances(mirrored.Permuted()), distance => Assert.Equal(0.0, distance));
        }

        [Fact]
        public void GreenCountsMoreThanRedOrBlue()
        {
            Assert.Equal(51.2, ColorPalette.WeightedDistance(0, 0.1, 0, 0, 0, 0), 6);
            Assert.True(ColorPalette.WeightedDistance(0, 0, 0.1, 0, 0, 0) < 51.2);
            Assert.True(ColorPalette.WeightedDistance(1, 0, 0, 0.9, 0, 0) > ColorPalette.WeightedDistance(0.1, 0, 0, 0, 0, 0));
        }
    }
}
