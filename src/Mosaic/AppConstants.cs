/*
 * Collects the program's fixed values in one static class: settings keys, web addresses, layout
 * and print limits, timing periods, format labels, and the short field names under which mosaic,
 * page and caption data go into dictionaries. Every member is a compile-time const, so code that
 * uses one has the value built in and must be rebuilt after a change. CaptionSettings and
 * PageSettings write the same short strings as literals and don't refer to these fields, so
 * editing a field name here doesn't change what those classes read or write.
 */
namespace Mosaic
{
  internal static class AppConstants
  {
    /// <summary>
    /// A value saved under one of these keys is found again only by the exact same string, so
    /// changing a key's text orphans whatever was saved under the old one.
    /// </summary>
    public const string GettingStartedHiddenKey = "dontShowGettingStarted-41AFC5F0-66C8-4A3A-B10E-AE51A876B021";
    public const string HasSubscribedToNewsletterKey = "hasSubscribedToNl";
    public const string SubscribePromptHiddenKey = "dontShowSubscribeToNl-8A5EE4D2-BB3B-4108-97E1-5E9401FBCCC6";
    public const string SubscribePromptCountKey = "subscribeToNlCount-9D17719F-3AFB-42C6-8842-9288A50071A4";
    public const string VerificationKey = "YOUR_VERIFICATION_KEY";
    public const string AppcastUrl = "https://storage.googleapis.com/vendor-res/AppDownloads/app_sub_windows_appcast.xml";
    public const string BuyNowUrl = "https://www.vendor.example/buy-windows.html?source=tmwindowsapp&utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_purchasenow";
    public const string QuickStartVideoUrl = "https://www.vendor.example/help.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_quickstart#quick-start-video";
    public const string SupportUrl = "https://www.vendor.example/support.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_support";
    public const string HelpUrl = "https://www.vendor.example/help.html?utm_source=winapp&utm_medium=tm3winapp&utm_campaign=tm3winapp_help";
    public const string CreditsUrl = "https://www.vendor.example/credits-windows.txt";
    public const string UpgradeUrl = "https://www.vendor.example/upgrade.html?utm_source=winapp&utm_medium=tm3winapp#edition";
    public const string CompareEditionsUrl = "https://www.vendor.example/compare-editions.html?utm_source=winapp&utm_medium=tm3winapp";
    /// <summary>
    /// Counted in days and typed as byte, so it can hold at most 255.
    /// </summary>
    public const byte SubscribePromptIntervalDays = 5;
    public const int GettingStartedDelayDays = 90;
    public const byte DefaultFitMode = 1;
    public const string OsVersionKey = "os_version_key";
    public const string RegistrationSalt = "YOUR_REGISTRATION_SALT";
    /// <summary>
    /// MinCellSize and MinThumbnailSize share the value 64 but are separate constants, so either
    /// can change on its own.
    /// </summary>
    public const int MinCellSize = 64;
    public const int MaxImageDimension = 1000;
    /// <summary>
    /// 36 points is half an inch at 72 points per inch.
    /// </summary>
    public const int DefaultMarginPoints = 36;
    public const int PreviewDpi = 600;
    /// <summary>
    /// 96 is the number of WPF device-independent units per inch. PreviewDpi and MaxPreviewDpi are
    /// both 600.
    /// </summary>
    public const int ScreenDpi = 96;
    public const int PrintDpi = 150;
    public const int HighPrintDpi = 300;
    public const int MaxPreviewDpi = 600;
    /// <summary>
    /// Edition codes are single-digit strings, and the declaration order (None, Four, One, Two,
    /// Three) differs from the numeric order of their values.
    /// </summary>
    public const string EditionCodeNone = "0";
    public const string EditionCodeFour = "4";
    public const string EditionCodeOne = "1";
    public const string EditionCodeTwo = "2";
    public const string EditionCodeThree = "3";
    /// <summary>
    /// Boolean flags are represented by these two strings rather than by bool values.
    /// </summary>
    public const string TrueFlagValue = "1";
    public const string FalseFlagValue = "0";
    /// <summary>
    /// 600 seconds is ten minutes.
    /// </summary>
    public const int AutoSaveIntervalSeconds = 600;
    /// <summary>
    /// 432000 seconds is five days (5 × 86400). The trial and license validity periods are equal
    /// but are kept as separate constants.
    /// </summary>
    public const int TrialPeriodSeconds = 432000;
    public const int LicenseValiditySeconds = 432000;
    /// <summary>
    /// 1800 seconds is 30 minutes.
    /// </summary>
    public const int ReverifyIntervalSeconds = 1800;
    /// <summary>
    /// 259200 seconds is three days (3 × 86400).
    /// </summary>
    public const int GracePeriodSeconds = 259200;
    public const string ClientIdPrimary = "YOUR_PRIMARY_CLIENT_ID";
    public const string ClientIdSecondary = "YOUR_SECONDARY_CLIENT_ID";
    public const string GridLayoutName = "grid";
    public const string HexagonLayoutName = "hexagon";
    /// <summary>
    /// CaptionSettings.ToDictionary writes these same four alignment words as literals, and
    /// ApplyDictionary matches them exactly, including case.
    /// </summary>
    public const string AlignLeft = "left";
    public const string AlignCenter = "center";
    public const string AlignRight = "right";
    public const string AlignJustified = "justified";
    /// <summary>
    /// Each format label pairs a name with its dotted extension in parentheses, whereas
    /// ProjectExtension is the bare extension with no dot.
    /// </summary>
    public const string JpegFormatLabel = "JPEG (.jpg)";
    public const string PngFormatLabel = "PNG (.png)";
    public const string TiffFormatLabel = "TIFF (.tiff)";
    public const string MosaicFormatLabel = "Mosaic Design (.turbomosaic)";
    public const string ProjectExtension = "turbomosaic";
    public const string ProductName = "TurboMosaic";
    public const int MinThumbnailSize = 64;
    /// <summary>
    /// Both timeouts are in milliseconds: 15 seconds to connect and 45 seconds to read.
    /// </summary>
    public const int ConnectTimeoutMs = 15000;
    public const int ReadTimeoutMs = 45000;
    /// <summary>
    /// 104857600 bytes is 100 MiB (100 × 1024 × 1024).
    /// </summary>
    public const int MaxFileSizeBytes = 104857600;
    public const int MaxHistoryItems = 200;
    public const string SavedSuccessAlertSuppressKey = "com.turbomosaic.mac.savedsuccessalertsuppress";
    public const string CustomSizesKey = "com.turbomosaic.custom_sizes";
    /// <summary>
    /// Field names from here down to SelectedImagePositionField are short dictionary keys. Each
    /// must be unique within the dictionary it goes into, because the serializers use
    /// Dictionary.Add, which throws on a repeated key.
    /// </summary>
    public const string CustomSizesField = "cs";
    public const string ImageSizeField = "is";
    public const string HeightField = "h";
    public const string WidthField = "w";
    public const string ResolutionField = "resk";
    public const string BackgroundImagePathField = "bip";
    public const string MosaicPanZoomField = "mipanz";
    public const string BackgroundColorField = "bc";
    public const string BackgroundImageScaleField = "bgis";
    public const string CellLayoutSpacingField = "cllspa";
    public const string MosaicImageOpacityField = "miol";
    public const string NumberOfRegionsField = "nmreg";
    public const string ImagePanZoomDictField = "impanzoodict";
    public const string PagePropertiesDictField = "ppdict";
    public const string CellWidthHeightField = "cwbh";
    public const string AutoCropModeField = "acm";
    public const string UseEdgePaddingField = "uepao";
    public const string DuplicateSpacingField = "dupsp";
    public const string ColorZoomLevelField = "colzl";
    public const string CenterPlaceMultiImageField = "cepmi";
    public const string PointsOfInterestField = "cepoirdwc";
    public const string MosaicImageAnalysisField = "maimgana";
    public const string TextContentField = "tcon";
    public const string TextWidthField = "twidth";
    public const string TextCenterField = "tcen";
    public const string TextRotationField = "tr";
    public const string TextFontField = "tf";
    public const string TextFontAdjustFactorField = "tfact";
    /// <summary>
    /// The two size keys mean different things: CaptionSettings.ApplyDictionary uses "tfsa"
    /// directly and only falls back to "tfs", which it scales by image width / 2400.
    /// </summary>
    public const string TextFontSizeField = "tfs";
    public const string TextFontSizeAbsoluteField = "tfsa";
    public const string TextFontNameField = "tfn";
    public const string TextFontFamilyField = "tff";
    public const string TextFontStyleField = "tfsty";
    public const string TextFontWeightField = "tfwe";
    public const string TextFontStretchField = "tfstr";
    public const string TextOpacityField = "to";
    public const string TextColorField = "tco";
    public const string TextAlignmentField = "tal";
    public const string TextDropShadowField = "tids";
    public const string TextShadowOffsetXField = "tsx";
    public const string TextShadowOffsetYField = "tsy";
    public const string TextShadowBlurField = "tsb";
    public const string TextUnderlineField = "tu";
    public const string TextUnderlineColorField = "tuc";
    public const string TextStrokeField = "tstr";
    public const string TextStrokeColorField = "tstrc";
    /// <summary>
    /// Holds CaptionSettings.BackgroundColor.
    /// </summary>
    public const string TextBackgroundColorField = "tbaco";
    /// <summary>
    /// CaptionSettings clamps the opacity read under this key to the range 0 to 1.
    /// </summary>
    public const string TextBackgroundOpacityField = "tbaop";
    public const string TextStrokeFillField = "tstfill";
    public const string TextStrokeTintColorField = "tstcolor";
    public const string TextStrokeWidthField = "tstwid";
    public const string GridRowCountField = "grc";
    public const string GridColumnCountField = "gcc";
    public const string HexagonPotField = "hxpot";
    public const string HexagonExtraShapeField = "hxexsh";
    public const string HexagonCircumferenceField = "hexcirc";
    /// <summary>
    /// PageSettings writes this key, PanZoomField, CenterPlaceMultiImageField,
    /// PointsOfInterestField and the page-size pair, again as literal strings.
    /// </summary>
    public const string PagePathField = "pppath";
    public const string PanZoomField = "panz";
    public const string RedChannelField = "r";
    public const string GreenChannelField = "g";
    public const string BlueChannelField = "b";
    public const string AlphaChannelField = "a";
    public const string PanOffsetXField = "pox";
    public const string PanOffsetYField = "poy";
    public const string RotationOffsetXField = "rox";
    public const string RotationOffsetYField = "roy";
    public const string RegionWidthField = "rwi";
    public const string RegionHeightField = "rhe";
    public const string PanZoomCenterXField = "panzcx";
    public const string PanZoomCenterYField = "panzcy";
    public const string PanZoomLevelField = "panzl";
    public const string VersionField = "version";
    public const string DescriptionField = "description";
    /// <summary>
    /// PageSettings writes the text of PageSizeKeyValueField as the value under PageSizeKeyField,
    /// so every page dictionary carries this fixed pair.
    /// </summary>
    public const string PageSizeKeyField = "psipk";
    public const string PageSizeKeyValueField = "psipkv";
    public const string SelectedImagePositionField = "selectedimagepos";
    public const string GenerateErrorTitleKey = "GENERATE_MOSAIC_ERROR_TITLE_KEY";
    public const string GenerateErrorMessageKey = "GENERATE_MOSAIC_ERROR_MESSAGE_KEY";
    /// <summary>
    /// The CaptionSettings constructor sets its own starting shadow and opacity values and doesn't
    /// read these constants.
    /// </summary>
    public const double DefaultStrokeWidth = 12.0;
    public const double MinShadowOffset = 0.0;
    public const double DefaultShadowOpacity = 0.3;
    public const double MinShadowBlur = 0.0;
    public const double DefaultBackgroundOpacity = 0.3;
    public const double MinBackgroundOpacity = 0.0;
    public const double DefaultShadowOffsetX = 0.2;
    public const double DefaultShadowOffsetY = 0.0;
    public const double DefaultShadowBlur = 0.5;
    public const string CropMainPhotoKey = "TC_CROP_MAIN_PHOTO_KEY";
  }
}
