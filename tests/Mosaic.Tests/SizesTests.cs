using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using Xunit;

namespace Mosaic.Tests
{
    public class SizesTests : Sandbox
    {
        [Fact]
        public void CustomSizeIsKeptUntilPreferencesDeleteIt()
        {
            Dictionary<object, object> card = new Dictionary<object, object> {
                { "width", 5.0 }, { "height", 7.5 }, { "resolution", 200 }, { "unit", (int)MeasureUnit.Inches },
                { "orientationMatters", true }, { "name", "Card" } };
            PersistentStore.SetArrayList(AppConstants.CustomSizesKey, new ArrayList { card });

            ArrayList kept = PrintSize.LoadCustomSizes();
            PrintSize size = Assert.IsType<PrintSize>(Assert.Single(kept));
            Assert.Equal(1000, size.WidthPixels);
            Assert.Equal(1500, size.HeightPixels);
            Assert.Equal(200, size.Resolution);
            Assert.True(size.OrientationMatters);
            Assert.Equal("Card (5 X 7.5 inches)", size.DisplayText);

            PersistentStore.RemoveValue(AppConstants.CustomSizesKey);
            Assert.Empty(PrintSize.LoadCustomSizes());
        }

        [Fact]
        public void ACustomSizeIsNotSavedOverSettingsThatAnotherProgramHolds()
        {
            PersistentStore.SetBool(AppConstants.GettingStartedHiddenKey, true);
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mosaic", "settings.json");
            using (new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Write))
            {
                PersistentStore.SetArrayList(AppConstants.CustomSizesKey, new ArrayList());
            }
            Assert.True(PersistentStore.GetBool(AppConstants.GettingStartedHiddenKey));
        }

        [Fact]
        public void CustomSizeWithOnlyItsDimensionsTakesTheDefaults()
        {
            PersistentStore.SetArrayList(AppConstants.CustomSizesKey, new ArrayList {
                new Dictionary<object, object> { { "width", 640.0 }, { "height", 480.0 } } });

            PrintSize size = (PrintSize)Assert.Single(PrintSize.LoadCustomSizes());
            Assert.Equal(300, size.Resolution);
            Assert.False(size.OrientationMatters);
            Assert.Equal("640 X 480 pixels", size.DisplayText);
        }

        [Fact]
        public void UnlicensedPresetsAreTheBaseSizesAndExportStaysSmall()
        {
            List<string> names = new List<string>();
            foreach (PrintSize size in PrintSize.GetStandardSizes())
            {
                names.Add(size.DisplayText);
            }
            Assert.Contains("A4", names);
            Assert.Contains("8.5 X 11 (US Letter)", names);
            Assert.DoesNotContain("A3", names);
            Assert.DoesNotContain("24 X 36", names);
            Assert.Equal(4500, PrintSize.GetMaxDimension());
            Assert.Equal(2400, PrintSize.GetPreviewDimension());
        }

        [Theory]
        [InlineData(MeasureUnit.Inches, 8.5, 2550)]
        [InlineData(MeasureUnit.Centimeters, 2.54, 299)]
        [InlineData(MeasureUnit.Millimeters, 210.0, 2480)]
        [InlineData(MeasureUnit.Pixels, 1234.9, 1234)]
        public void UnitsConvertToPixelsAtTheResolution(MeasureUnit unit, double value, int pixels)
        {
            Assert.Equal(pixels, PrintSize.ToPixels(value, unit, 300));
        }
    }
}
