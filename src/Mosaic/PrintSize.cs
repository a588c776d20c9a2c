/*
 * Builds the list of output sizes a user can pick from and converts each to pixel dimensions and a
 * display label; every size keeps its width and height in its own measure unit plus a
 * dots-per-inch resolution. GetAllSizes joins four sources in order: the built-in sizes filtered
 * by the current license tier, the custom sizes read from the persistent store, the primary screen
 * size, and a final prompt entry for setting a custom size. SaveCustomSize checks a new size
 * against that whole list, then appends it as a dictionary from ToDictionary to the same stored
 * list that LoadCustomSizes reads. Further static methods map the license tier to pixel limits.
 */
using System;
using System.Windows;
using System.Collections;
using System.Collections.Generic;

using Microsoft.Win32;

namespace Mosaic
{
    /// <summary>
    /// Dimensions stay in the instance's own unit and become pixels only when read, so a size in
    /// inches or millimetres changes its pixel count with Resolution.
    /// </summary>
    public class PrintSize
    {
        /// <summary>
        /// After construction, only LoadCustomSizes sets isCustom and only GetAllSizes sets
        /// IsCustomPrompt.
        /// </summary>
        public PrintSize(double widthValue, double heightValue, MeasureUnit measureUnit, int resolution, bool orientationMatters, string sizeName)
        {
            this.width = widthValue;
            this.height = heightValue;
            this.unit = measureUnit;
            this.Resolution = resolution;
            this.OrientationMatters = orientationMatters;
            this.name = sizeName;

            this.IsCustomPrompt = false;

            this.isCustom = false;
        }

        /// <summary>
        /// Truncates toward zero, so 8.5 inches at 300 gives 2550, while A4's 297 mm gives 3507
        /// rather than 3508.
        /// </summary>
        public int WidthPixels
        {
            get
            {
                return PrintSize.ToPixels(this.width, this.unit, this.Resolution);
            }
        }

        public int HeightPixels
        {
            get
            {
                return PrintSize.ToPixels(this.height, this.unit, this.Resolution);
            }
        }

        /// <summary>
        /// Built-in sizes show only their name; custom sizes show name plus dimensions, so a saved
        /// "Poster" of 18 by 24 inches reads "Poster (18 X 24 inches)"; an unnamed custom size
        /// shows just the dimensions.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (this.IsCustomPrompt)
                {
                    return "Set Custom Size";
                }

                string text = null;

                // Pixel sizes go through WidthPixels, which drops any fraction; other units keep
                // up to two decimals via FormatDimension.
                if (this.unit == MeasureUnit.Pixels)
                {
                    text = string.Format("{0} X {1} {2}", this.WidthPixels, this.HeightPixels, PrintSize.UnitName(this.unit));
                }
                else
                {
                    text = string.Format("{0} X {1} {2}", PrintSize.FormatDimension(this.width), PrintSize.FormatDimension(this.height), PrintSize.UnitName(this.unit));
                }

                // A null or empty name falls through to the bare dimensions text.
                if (this.name != null && this.name.Length > 0)
                {
                    if (this.isCustom)
                    {
                        return string.Format("{0} ({1})", this.name, text);
                    }
                    else
                    {
                        return this.name;
                    }
                }
                else
                {
                    return text;
                }
            }
        }
        
        /// <summary>
        /// Multiplies by inches per unit (0.393700787 per centimetre, a tenth of that per
        /// millimetre) and by dots per inch, then truncates; pixels pass through and ignore
        /// resolution, and an unknown unit yields -1. Example: 210 mm at 300 is 210 × 0.0393700787
        /// × 300 ≈ 2480.3, giving 2480.
        /// </summary>
        public static int ToPixels(double value, MeasureUnit measureUnit, int resolution)
        {
            switch (measureUnit)
            {
                case MeasureUnit.Inches:
                    return (int)(value * resolution);
                case MeasureUnit.Centimeters:
                    return (int)(value * 0.393700787 * resolution);
                case MeasureUnit.Millimeters:
                    return (int)(value * 0.0393700787 * resolution);
                case MeasureUnit.Pixels:
                    return (int)value;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Inverse of ToPixels without truncation, so a round trip can drift: 2480 pixels at 300
        /// back to millimetres is about 209.97, not 210. The division is in double, so a zero
        /// resolution gives infinity rather than throwing; an unknown unit yields -1.
        /// </summary>
        public static double FromPixels(int pixels, MeasureUnit measureUnit, int resolution)
        {
            switch (measureUnit)
            {
                case MeasureUnit.Inches:
                    return (double)pixels / resolution;
                case MeasureUnit.Centimeters:
                    return (double)pixels / (0.393700787 * resolution);
                case MeasureUnit.Millimeters:
                    return (double)pixels / (0.0393700787 * resolution);
                case MeasureUnit.Pixels:
                    return (double)pixels;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Unit suffix for DisplayText; an unknown unit gets an empty string.
        /// </summary>
        public static string UnitName(MeasureUnit measureUnit)
        {
            switch (measureUnit)
            {
                case MeasureUnit.Inches:
                    return "inches";
                case MeasureUnit.Centimeters:
                    return "cm";
                case MeasureUnit.Millimeters:
                    return "mm";
                case MeasureUnit.Pixels:
                    return "pixels";
                default:
                    return "";
            }
        }
        
        /// <summary>
        /// Up to two decimals with trailing zeros dropped, in the current culture's format: 6.0
        /// gives "6", 8.5 gives "8.5", 209.974 gives "209.97".
        /// </summary>
        public static string FormatDimension(double value)
        {
            return string.Format("{0:0.##}", value);
        }

        /// <summary>
        /// Builds a fresh list each call. Standard adds the large set, Pro or Platinum add large
        /// and extra large, and any other status gets only the base sizes, giving 17, 30 or 33
        /// entries. Every entry uses 300 dots per inch, and only the two banner pixel sizes set
        /// OrientationMatters.
        /// </summary>
        public static ArrayList GetStandardSizes()
        {
            ArrayList arrayList = new ArrayList();

            LicenseState2 status = LicenseChecker.GetDefaultStatus();

            bool showLarge = false;
            bool showExtraLarge = false;

            if (status == LicenseState2.Standard)
            {
                showLarge = true;
                showExtraLarge = false;
            }
            else if (status == LicenseState2.Pro || status == LicenseState2.Platinum)
            {
                showLarge = true;
                showExtraLarge = true;
            }

            // Photos.
            arrayList.Add(new PrintSize(4.0, 6.0, MeasureUnit.Inches, 300, false, "4 X 6 Postcard"));
            arrayList.Add(new PrintSize(5.0, 7.0, MeasureUnit.Inches, 300, false, "5 X 7"));
            arrayList.Add(new PrintSize(6.0, 6.0, MeasureUnit.Inches, 300, false, "6 X 6"));
            arrayList.Add(new PrintSize(6.0, 8.0, MeasureUnit.Inches, 300, false, "6 X 8"));
            arrayList.Add(new PrintSize(8.0, 8.0, MeasureUnit.Inches, 300, false, "8 X 8"));
            arrayList.Add(new PrintSize(8.0, 10.0, MeasureUnit.Inches, 300, false, "8 X 10"));
            arrayList.Add(new PrintSize(8.0, 12.0, MeasureUnit.Inches, 300, false, "8 X 12"));
            arrayList.Add(new PrintSize(8.5, 11.0, MeasureUnit.Inches, 300, false, "8.5 X 11 (US Letter)"));
            arrayList.Add(new PrintSize(8.5, 14.0, MeasureUnit.Inches, 300, false, "8.5 X 14 (US Legal)"));
            arrayList.Add(new PrintSize(11.0, 14.0, MeasureUnit.Inches, 300, false, "11 X 14"));
            
            // At 300 dots per inch the largest size here, 20 X 30, is 6000 by 9000 pixels, equal
            // to the Standard cap in GetMaxDimension.
            if (showLarge)
            {
                arrayList.Add(new PrintSize(11.0, 17.0, MeasureUnit.Inches, 300, false, "11 X 17 (Tabloid)"));
                arrayList.Add(new PrintSize(12.0, 12.0, MeasureUnit.Inches, 300, false, "12 X 12"));
                arrayList.Add(new PrintSize(12.0, 16.0, MeasureUnit.Inches, 300, false, "12 X 16"));
                arrayList.Add(new PrintSize(12.0, 18.0, MeasureUnit.Inches, 300, false, "12 X 18 (Tabloid Oversize)"));
                arrayList.Add(new PrintSize(16.0, 16.0, MeasureUnit.Inches, 300, false, "16 X 16"));
                arrayList.Add(new PrintSize(16.0, 20.0, MeasureUnit.Inches, 300, false, "16 X 20"));
                arrayList.Add(new PrintSize(18.0, 24.0, MeasureUnit.Inches, 300, false, "18 X 24"));
                arrayList.Add(new PrintSize(20.0, 24.0, MeasureUnit.Inches, 300, false, "20 X 24"));
                arrayList.Add(new PrintSize(20.0, 30.0, MeasureUnit.Inches, 300, false, "20 X 30"));
            }
        
            if (showExtraLarge)
            {
                arrayList.Add(new PrintSize(24.0, 36.0, MeasureUnit.Inches, 300, false, "24 X 36"));
            }

            // Pixels.
            arrayList.Add(new PrintSize(4255.0, 1575.0, MeasureUnit.Pixels, 300, true, "Facebook Cover Photo"));
            arrayList.Add(new PrintSize(4500.0, 1500.0, MeasureUnit.Pixels, 300, true, "Twitter Header Photo"));
            arrayList.Add(new PrintSize(3000.0, 3000.0, MeasureUnit.Pixels, 300, false, "Instagram"));

            // Paper Sizes.
            arrayList.Add(new PrintSize(105.0, 148.0, MeasureUnit.Millimeters, 300, false, "A6"));
            arrayList.Add(new PrintSize(148.0, 210.0, MeasureUnit.Millimeters, 300, false, "A5"));
            arrayList.Add(new PrintSize(210.0, 297.0, MeasureUnit.Millimeters, 300, false, "A4"));
            
            // A3 converts to 3507 by 4960 pixels and A2 to 4960 by 7015.
            if (showLarge)
            {
                arrayList.Add(new PrintSize(297.0, 420.0, MeasureUnit.Millimeters, 300, false, "A3"));
                arrayList.Add(new PrintSize(420.0, 594.0, MeasureUnit.Millimeters, 300, false, "A2"));
            }

            if (showExtraLarge)
            {
                // A0 reaches 9933 by 14043 pixels, within the Pro cap of 24000.
                arrayList.Add(new PrintSize(594.0, 841.0, MeasureUnit.Millimeters, 300, false, "A1"));
                arrayList.Add(new PrintSize(841.0, 1189.0, MeasureUnit.Millimeters, 300, false, "A0"));
            }

            // Panorama.
            arrayList.Add(new PrintSize(6.0, 12.0, MeasureUnit.Inches, 300, false, "6 X 12 (Panorama 2:1)"));
            if (showLarge)
            {
                arrayList.Add(new PrintSize(6.0, 18.0, MeasureUnit.Inches, 300, false, "6 X 18 (Panorama 3:1)"));
                arrayList.Add(new PrintSize(6.0, 24.0, MeasureUnit.Inches, 300, false, "6 X 24 (Panorama 4:1)"));
            }

            return arrayList;
        }

        /// <summary>
        /// Returns a list so GetAllSizes can append it with AddRange; the list stays empty when
        /// either side is 100 pixels or less, so no desktop entry appears.
        /// </summary>
        public static ArrayList GetDesktopSize()
        {
            ArrayList arrayList = new ArrayList();

            // SystemParameters gives device-independent units; the system DPI scale turns them
            // back into the screen's pixels (1280 x 720 at 150% is 1920 x 1080).
            System.Windows.DpiScale dpi = System.Windows.Media.VisualTreeHelper.GetDpi(new System.Windows.Media.DrawingVisual());
            double width = System.Math.Round(System.Windows.SystemParameters.PrimaryScreenWidth * dpi.DpiScaleX);
            double height = System.Math.Round(System.Windows.SystemParameters.PrimaryScreenHeight * dpi.DpiScaleY);
            if (width > 100 && height > 100)
            {
                // Pixel unit makes the 300 resolution irrelevant to WidthPixels and HeightPixels.
                arrayList.Add(new PrintSize(width, height, MeasureUnit.Pixels, 300, true, "Desktop Background Picture Size"));
            }

            return arrayList;
        }

        /// <summary>
        /// Rebuilds sizes from the dictionaries ToDictionary wrote; a null stored list gives an
        /// empty result. Width and height must be present as boxed doubles, or the lookup or cast
        /// throws; resolution, name, unit and orientation fall back to 300, empty, pixels and false
        /// when absent.
        /// </summary>
        public static ArrayList LoadCustomSizes()
        {
            ArrayList arrayList = new ArrayList();

            ArrayList customSizes = PersistentStore.GetArrayList(PrintSize.Prefs_Key);
            if (customSizes != null)
            {
                for (int i = 0; i < customSizes.Count; i++)
                {
                    Dictionary<Object, Object> customSize = (Dictionary<Object, Object>)customSizes[i];

                    double width = (double)customSize[PrintSize.Prefs_Key_Width];
                    double height = (double)customSize[PrintSize.Prefs_Key_Height];

                    int resolution = 300;
                    if (customSize.ContainsKey(PrintSize.Prefs_Key_Resolution))
                    {
                        // Unboxes as long and then narrows to int, so the stored object must be
                        // exactly a boxed long for this cast to succeed.
                        resolution = (int)(long)customSize[PrintSize.Prefs_Key_Resolution];
                    }

                    string name = "";
                    if (customSize.ContainsKey(PrintSize.Prefs_Key_Name))
                    {
                        name = (string)customSize[PrintSize.Prefs_Key_Name];
                    }

                    MeasureUnit unit = MeasureUnit.Pixels;
                    // These literal keys match Prefs_Key_Unit and Prefs_Key_OrientationMatters,
                    // which ToDictionary writes.
                    if (customSize.ContainsKey("unit"))
                    {
                        unit = (MeasureUnit)(int)(long)customSize["unit"];
                    }

                    bool orientationMatters = false;
                    if (customSize.ContainsKey("orientationMatters"))
                    {
                        orientationMatters = (bool)customSize["orientationMatters"];
                    }

                    PrintSize size = new PrintSize(width, height, unit, resolution, orientationMatters, name);
                    // Marks the entry so DisplayText shows its dimensions after the name.
                    size.isCustom = true;
                    arrayList.Add(size);
                }
            }

            return arrayList;
        }

        /// <summary>
        /// The prompt entry goes last, with -1 dimensions and no name; its DisplayText is the
        /// prompt text and its WidthPixels is -1.
        /// </summary>
        public static ArrayList GetAllSizes()
        {
            ArrayList arrayList = new ArrayList();

            arrayList.AddRange(PrintSize.GetStandardSizes());
            arrayList.AddRange(PrintSize.LoadCustomSizes());
            arrayList.AddRange(PrintSize.GetDesktopSize());

            PrintSize prompt = new PrintSize(-1.0, -1.0, MeasureUnit.Pixels, 300, false, null);
            prompt.IsCustomPrompt = true;

            arrayList.Add(prompt);

            return arrayList;
        }

        /// <summary>
        /// Saves only when no listed size has the same pixel dimensions in either orientation at
        /// the same resolution; name and unit are not compared. Example: 6 by 4 inches at 300 is
        /// 1800 by 1200, which matches the 4 X 6 Postcard rotated, so nothing is written. The check
        /// sees only the standard sizes the current tier shows, so a larger built-in size can still
        /// be saved as custom.
        /// </summary>
        public static void SaveCustomSize(PrintSize size)
        {
            bool exists = false;

            ArrayList arrayList = PrintSize.GetAllSizes();
            foreach (PrintSize existing in arrayList)
            {
                if ((existing.WidthPixels == size.WidthPixels && existing.HeightPixels == size.HeightPixels) || (existing.WidthPixels == size.HeightPixels && existing.HeightPixels == size.WidthPixels))
                {
                    if (existing.Resolution == size.Resolution)
                    {
                        exists = true;
                    }
                }
            }

            if (!exists)
            {
                // Save this size
                ArrayList customSizes = PersistentStore.GetArrayList(PrintSize.Prefs_Key);
                if (customSizes == null)
                {
                    customSizes = new ArrayList();
                }

                // Appends to the raw stored list, not to loaded objects, then writes the whole
                // list back under the same key.
                customSizes.Add(size.ToDictionary());

                PersistentStore.SetArrayList(PrintSize.Prefs_Key, customSizes);
            }
        }

        /// <summary>
        /// Keys match those LoadCustomSizes reads; width and height stay doubles, while resolution
        /// and unit go in as boxed ints. A null or empty name is left out, which loading turns into
        /// an empty name; isCustom is not stored because every loaded entry is marked custom.
        /// </summary>
        private Dictionary<Object, Object> ToDictionary()
        {
            Dictionary<Object, Object> customSize = new Dictionary<Object, Object>();

            customSize[PrintSize.Prefs_Key_Width] = this.width;
            customSize[PrintSize.Prefs_Key_Height] = this.height;
            customSize[PrintSize.Prefs_Key_Resolution] = this.Resolution;
            customSize[PrintSize.Prefs_Key_OrientationMatters] = this.OrientationMatters;
            customSize[PrintSize.Prefs_Key_Unit] = (int)this.unit;

            if (this.name != null && this.name.Length > 0)
            {
                customSize[PrintSize.Prefs_Key_Name] = this.name;
            }

            return customSize;
        }

        /// <summary>
        /// Store key for the list of saved custom sizes; the keys below name the fields of each
        /// saved dictionary.
        /// </summary>
        private const string Prefs_Key = "com.turbomosaic.custom_sizes";
        private const string Prefs_Key_Width = "width";
        private const string Prefs_Key_Height = "height";
        private const string Prefs_Key_Resolution = "resolution";
        private const string Prefs_Key_Name = "name";
        private const string Prefs_Key_OrientationMatters = "orientationMatters";
        private const string Prefs_Key_Unit = "unit";
        
        /// <summary>
        /// Pixel limit per license tier: 45000 Platinum, 24000 Pro, 9000 Standard, 4500 for any
        /// other status; each call asks LicenseChecker again.
        /// </summary>
        public static int GetMaxDimension()
        {
            LicenseState2 status = LicenseChecker.GetDefaultStatus();
            if (status == LicenseState2.Platinum)
            {
                return 45000;
            }
            if (status == LicenseState2.Pro)
            {
                return 24000;
            }
            else if (status == LicenseState2.Standard)
            {
                return 9000;
            }
            else
            {
                return 4500;
            }
        }

        /// <summary>
        /// 4800 for Standard, Pro or Platinum, and half that, 2400, for any other status.
        /// </summary>
        public static int GetPreviewDimension()
        {
            LicenseState2 status = LicenseChecker.GetDefaultStatus();
            if (status == LicenseState2.Platinum || status == LicenseState2.Pro || status == LicenseState2.Standard)
            {
                return 4800;

            }
            else
            {
                return 2400;
            }
        }

        /// <summary>
        /// 3600 or 1800, split by the same tiers as GetPreviewDimension.
        /// </summary>
        public static int GetThumbnailDimension()
        {
            LicenseState2 status = LicenseChecker.GetDefaultStatus();
            if (status == LicenseState2.Platinum || status == LicenseState2.Pro || status == LicenseState2.Standard)
            {
                return 3600;
            }
            else
            {
                return 1800;
            }
        }

        /// <summary>
        /// Measured in the unit field's units, not pixels; read pixel values through WidthPixels
        /// and HeightPixels.
        /// </summary>
        private double width;
        private double height;

        private MeasureUnit unit;

        /// <summary>
        /// Dots per inch; ToPixels and FromPixels use it only for inches, centimetres and
        /// millimetres.
        /// </summary>
        public int Resolution;

        /// <summary>
        /// Set for the banner and desktop sizes and kept when a custom size is saved and loaded;
        /// SaveCustomSize's duplicate check ignores it.
        /// </summary>
        public bool OrientationMatters;

        private string name;

        /// <summary>
        /// Set only by LoadCustomSizes; makes DisplayText show the name plus dimensions.
        /// </summary>
        private bool isCustom;

        /// <summary>
        /// Marks the last GetAllSizes entry, whose DisplayText ignores both name and dimensions.
        /// </summary>
        public bool IsCustomPrompt;
    }
}
