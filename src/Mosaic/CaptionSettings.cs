/*
 * Holds one text caption placed over a mosaic image and converts it between on-screen geometry and
 * a saved dictionary. Position is kept as fractions of the canvas (Center) and font size in image
 * pixels, so CreateFormattedText, GetBounds and CreateTransform rescale to the current canvas
 * width on every call. Hit testing and handle lookup map a canvas point back through the inverse
 * of the rotate-then-translate transform into caption-local space, where the text box is centred
 * on the origin. ApplyDictionary fills defaults for absent keys and clamps opacities. GetBounds
 * can change MaxWidthRatio and HasFixedWidth, so even calls that only measure may alter the
 * caption.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Newtonsoft.Json.Linq;

namespace Mosaic
{
  internal class CaptionSettings
  {
    public const double MaxScaleEpsilon = 0.99999990000000;
    /// <summary>
    /// Measured in image pixels, and also part of the GetFontSizes list, between 48 and 72.
    /// </summary>
    public const double DefaultFontSize = 64.0;
    public string Text;
    /// <summary>
    /// A fraction of canvas width and height; CreateTransform multiplies it by the canvas size, so
    /// (0.5, 0.5) is the middle.
    /// </summary>
    public Point Center;
    /// <summary>
    /// Width of the text box as a fraction of canvas width; it limits layout only while
    /// HasFixedWidth is true.
    /// </summary>
    public double MaxWidthRatio;
    /// <summary>
    /// In radians; CreateTransform converts it to degrees.
    /// </summary>
    public double Rotation;
    public string FontFamilyName;
    public FontStyle FontStyle;
    public FontWeight FontWeight;
    public FontStretch FontStretch;
    public double FontSize;
    /// <summary>
    /// Becomes the alpha of the text brush; CreateFormattedText ignores TextColor's own alpha.
    /// </summary>
    public double Opacity;
    public Color TextColor;
    public TextAlignment Alignment;
    public bool ShowDropShadow;
    public double ShadowOffsetX;
    public double ShadowOffsetY;
    public double ShadowBlur;
    public Color BackgroundColor;
    public double BackgroundOpacity;
    /// <summary>
    /// When false, GetBounds measures the unwrapped text, then sets this to true together with a
    /// matching MaxWidthRatio.
    /// </summary>
    public bool HasFixedWidth;

    public CaptionSettings()
    {
      Text = "<= Type your text in the box on the left";
      // Each axis gets its own random offset from 0.5, so a new caption starts near the canvas
      // middle but not necessarily exactly on it.
      Center = new Point(0.5 + GeometryHelpers.RandomFraction() * GeometryHelpers.RandomSign() * 0.1, 0.5 + GeometryHelpers.RandomFraction() * GeometryHelpers.RandomSign() * 0.1);
      MaxWidthRatio = 0.5;
      Rotation = 0.0;
      Opacity = 1.0;
      TextColor = Colors.Black;
      FontFamilyName = "Verdana";
      FontStyle = FontStyles.Normal;
      FontWeight = FontWeights.Normal;
      FontStretch = FontStretches.Normal;
      FontSize = DefaultFontSize;
      Alignment = TextAlignment.Left;
      ShadowOffsetX = 0.2;
      ShadowOffsetY = -0.2;
      ShadowBlur = 0.5;
      ShowDropShadow = true;
      BackgroundColor = Color.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
      BackgroundOpacity = 0.0;
      HasFixedWidth = true;
    }

    public double GetDefaultWidthRatio()
    {
      return 0.75;
    }

    public double GetMaxShadowBlur()
    {
      return 15.0;
    }

    /// <summary>
    /// Lower bound for Opacity when ApplyDictionary clamps it; a stored 0.1 loads as 0.25.
    /// </summary>
    public double GetMinOpacity()
    {
      return 0.25;
    }

    public double GetMaxOpacity()
    {
      return 1.0;
    }

    public double GetMinBackgroundOpacity()
    {
      return 0.0;
    }

    public double GetMaxBackgroundOpacity()
    {
      return 1.0;
    }

    /// <summary>
    /// Builds a new list on each call, ascending from 9 to 288, so a caller can change it without
    /// affecting other callers.
    /// </summary>
    public static List<double> GetFontSizes()
    {
      List<double> fontSizes = new List<double>();
      fontSizes.Add(9.0);
      fontSizes.Add(10.0);
      fontSizes.Add(11.0);
      fontSizes.Add(12.0);
      fontSizes.Add(13.0);
      fontSizes.Add(14.0);
      fontSizes.Add(18.0);
      fontSizes.Add(24.0);
      fontSizes.Add(36.0);
      fontSizes.Add(48.0);
      fontSizes.Add(DefaultFontSize);
      fontSizes.Add(72.0);
      fontSizes.Add(96.0);
      fontSizes.Add(144.0);
      fontSizes.Add(288.0);
      return fontSizes;
    }

    /// <summary>
    /// Normalises Rotation into [0, 2π), rounds it to whole degrees and reports the angle measured
    /// the opposite way, with a degree sign. Example: π/2 rounds to 90 and returns "270°"; −π/2
    /// normalises to 3π/2, which is 270, and returns "90°"; an angle that rounds to 360 returns
    /// "0°" through the modulo.
    /// </summary>
    public string GetRotationDegrees()
    {
      double angle = this.Rotation;
      double fullTurn = 6.283185307179586;
      while (angle < 0.0)
        angle += fullTurn;
      while (angle >= fullTurn)
        angle -= fullTurn;
      int degrees = (int) System.Math.Round(angle / System.Math.PI * 180.0);
      return string.Concat(((360 - degrees) % 360).ToString(), "°");
    }

    public FormattedText CreateFormattedText(double canvasWidth, int imageWidth, int imageHeight)
    {
      // Font size is scaled by canvasWidth / imageWidth, so 64 on a 2400-pixel-wide image drawn on
      // a 600-wide canvas renders at 16. Opacity becomes the brush alpha by truncation, so 0.5
      // gives 127. Verdana is the fallback family for glyphs the chosen font lacks.
      FormattedText formattedText = new FormattedText(this.Text, CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily(this.FontFamilyName), this.FontStyle, this.FontWeight, this.FontStretch, new FontFamily("Verdana")), this.FontSize * (canvasWidth / imageWidth), new SolidColorBrush(Color.FromArgb((byte) (byte.MaxValue * this.Opacity), this.TextColor.R, this.TextColor.G, this.TextColor.B)));
      // Without a fixed width no MaxTextWidth is set, so the text wraps only at its own line
      // breaks.
      if (this.HasFixedWidth)
        formattedText.MaxTextWidth = canvasWidth * this.MaxWidthRatio;
      formattedText.TextAlignment = this.Alignment;
      return formattedText;
    }

    /// <summary>
    /// Copies only the style fields. Text, Center, MaxWidthRatio, Rotation and HasFixedWidth come
    /// from the constructor, so the clone has the default text, a new random centre, ratio 0.5, no
    /// rotation and a fixed width.
    /// </summary>
    public CaptionSettings Clone()
    {
      return new CaptionSettings() { Opacity = this.Opacity, TextColor = Color.FromArgb(this.TextColor.A, this.TextColor.R, this.TextColor.G, this.TextColor.B), FontFamilyName = this.FontFamilyName, FontStyle = this.FontStyle, FontWeight = this.FontWeight, FontStretch = this.FontStretch, FontSize = this.FontSize, Alignment = this.Alignment, ShadowOffsetX = this.ShadowOffsetX, ShadowOffsetY = this.ShadowOffsetY, ShadowBlur = this.ShadowBlur, ShowDropShadow = this.ShowDropShadow, BackgroundColor = this.BackgroundColor, BackgroundOpacity = this.BackgroundOpacity };
    }

    /// <summary>
    /// Writes every key except "tcon", which is left out when Text is null. HasFixedWidth isn't
    /// stored, but because "twidth" is always written, ApplyDictionary restores it as true.
    /// </summary>
    public Dictionary<object, object> ToDictionary()
    {
      Dictionary<object, object> dictionary = new Dictionary<object, object>();
      if (this.Text != null)
        dictionary.Add("tcon", this.Text);
      dictionary.Add("tcen", GeometryHelpers.PointToDictionary(this.Center));
      dictionary.Add("twidth", this.MaxWidthRatio);
      dictionary.Add("tr", this.Rotation);
      // Size is written only under the absolute key "tfsa", never under the scaled key "tfs".
      dictionary.Add("tfsa", this.FontSize);
      dictionary.Add("tff", this.FontFamilyName);
      FontStyleConverter fontStyleConverter = new FontStyleConverter();
      // Style, weight and stretch are saved as culture-invariant names, which ApplyDictionary
      // parses back with the same converter types.
      dictionary.Add("tfsty", fontStyleConverter.ConvertToInvariantString(this.FontStyle));
      FontWeightConverter fontWeightConverter = new FontWeightConverter();
      dictionary.Add("tfwe", fontWeightConverter.ConvertToInvariantString(this.FontWeight));
      FontStretchConverter fontStretchConverter = new FontStretchConverter();
      dictionary.Add("tfstr", fontStretchConverter.ConvertToInvariantString(this.FontStretch));
      dictionary.Add("to", this.Opacity);
      dictionary.Add("tco", GeometryHelpers.ColorToDictionary(this.TextColor));
      // Starts at "left"; the chain below covers all four TextAlignment values.
      string alignment = "left";
      if (this.Alignment == TextAlignment.Left)
        alignment = "left";
      else if (this.Alignment == TextAlignment.Center)
        alignment = "center";
      else if (this.Alignment == TextAlignment.Right)
        alignment = "right";
      else if (this.Alignment == TextAlignment.Justify)
        alignment = "justified";
      dictionary.Add("tal", alignment);
      dictionary.Add("tids", this.ShowDropShadow);
      dictionary.Add("tsx", this.ShadowOffsetX);
      dictionary.Add("tsy", this.ShadowOffsetY);
      dictionary.Add("tsb", this.ShadowBlur);
      dictionary.Add("tbaop", this.BackgroundOpacity);
      dictionary.Add("tbaco", GeometryHelpers.ColorToDictionary(this.BackgroundColor));
      return dictionary;
    }

    /// <summary>
    /// Nested entries ("tcen", "tco", "tbaco") are cast to JObject, the type Json.NET produces when
    /// parsing, so a dictionary passed straight from ToDictionary fails those casts. Depending on
    /// the key, an absent entry either keeps the current value or resets it to a default.
    /// </summary>
    public void ApplyDictionary(Dictionary<object, object> dictionary, int imageWidth, int imageHeight)
    {
      // Missing text becomes an empty string; the previous text isn't kept.
      if (dictionary.ContainsKey("tcon"))
        this.Text = (string) dictionary["tcon"];
      else
        this.Text = "";
      if (dictionary.ContainsKey("tcen"))
        this.Center = GeometryHelpers.PointFromDictionary(((JObject) dictionary["tcen"]).ToObject<Dictionary<object, object>>());
      // A missing width ratio clears HasFixedWidth, so the next GetBounds measures the text and
      // derives a new ratio.
      if (dictionary.ContainsKey("twidth"))
      {
        this.MaxWidthRatio = System.Convert.ToDouble(dictionary["twidth"]);
        this.HasFixedWidth = true;
      }
      else
        this.HasFixedWidth = false;
      if (dictionary.ContainsKey("tr"))
        this.Rotation = System.Convert.ToDouble(dictionary["tr"]);
      if (dictionary.ContainsKey("tff"))
        this.FontFamilyName = (string) dictionary["tff"];
      if (dictionary.ContainsKey("tfsty"))
      {
        FontStyleConverter fontStyleConverter = new FontStyleConverter();
        this.FontStyle = (FontStyle) fontStyleConverter.ConvertFromInvariantString((string) dictionary["tfsty"]);
      }
      if (dictionary.ContainsKey("tfwe"))
      {
        FontWeightConverter fontWeightConverter = new FontWeightConverter();
        this.FontWeight = (FontWeight) fontWeightConverter.ConvertFromInvariantString((string) dictionary["tfwe"]);
      }
      if (dictionary.ContainsKey("tfstr"))
      {
        FontStretchConverter fontStretchConverter = new FontStretchConverter();
        this.FontStretch = (FontStretch) fontStretchConverter.ConvertFromInvariantString((string) dictionary["tfstr"]);
      }
      // The absolute size wins. Otherwise "tfs" is scaled by imageWidth / 2400, so 64 on a
      // 1200-pixel-wide image gives 32.
      if (dictionary.ContainsKey("tfsa"))
        this.FontSize = System.Convert.ToDouble(dictionary["tfsa"]);
      else if (dictionary.ContainsKey("tfs"))
        this.FontSize = System.Convert.ToDouble(dictionary["tfs"]) * (imageWidth / 2400.0);
      // Missing opacity resets to 1, and the value is then clamped to [0.25, 1].
      if (dictionary.ContainsKey("to"))
        this.Opacity = System.Convert.ToDouble(dictionary["to"]);
      else
        this.Opacity = 1.0;
      if (this.Opacity < this.GetMinOpacity())
        this.Opacity = this.GetMinOpacity();
      if (this.Opacity > this.GetMaxOpacity())
        this.Opacity = this.GetMaxOpacity();
      if (dictionary.ContainsKey("tco"))
        this.TextColor = GeometryHelpers.ColorFromDictionary(((JObject) dictionary["tco"]).ToObject<Dictionary<object, object>>());
      // A missing or unrecognised alignment word leaves Alignment unchanged.
      var alignment = dictionary.ContainsKey("tal") ? (string) dictionary["tal"] : string.Empty;
      if (alignment.Equals("left"))
        this.Alignment = TextAlignment.Left;
      else if (alignment.Equals("center"))
        this.Alignment = TextAlignment.Center;
      else if (alignment.Equals("right"))
        this.Alignment = TextAlignment.Right;
      else if (alignment.Equals("justified"))
        this.Alignment = TextAlignment.Justify;
      if (dictionary.ContainsKey("tids"))
        this.ShowDropShadow = (bool) dictionary["tids"];
      if (dictionary.ContainsKey("tsx"))
        this.ShadowOffsetX = System.Convert.ToDouble(dictionary["tsx"]);
      if (dictionary.ContainsKey("tsy"))
        this.ShadowOffsetY = System.Convert.ToDouble(dictionary["tsy"]);
      if (dictionary.ContainsKey("tsb"))
        this.ShadowBlur = System.Convert.ToDouble(dictionary["tsb"]);
      // Missing background opacity resets to 0, and the value is then clamped to [0, 1].
      if (dictionary.ContainsKey("tbaop"))
        this.BackgroundOpacity = System.Convert.ToDouble(dictionary["tbaop"]);
      else
        this.BackgroundOpacity = 0.0;
      if (this.BackgroundOpacity < this.GetMinBackgroundOpacity())
        this.BackgroundOpacity = this.GetMinBackgroundOpacity();
      if (this.BackgroundOpacity > this.GetMaxBackgroundOpacity())
        this.BackgroundOpacity = this.GetMaxBackgroundOpacity();
      // Background colour is read last and only when present, so this early return skips nothing
      // else.
      if (!dictionary.ContainsKey("tbaco"))
        return;
      this.BackgroundColor = GeometryHelpers.ColorFromDictionary(((JObject) dictionary["tbaco"]).ToObject<Dictionary<object, object>>());
    }

    /// <summary>
    /// Works in caption-local space: the point is mapped through the inverse of CreateTransform,
    /// and the origin-centred box from GetBounds is passed through GetPaddedBounds before the
    /// containment test. Calling it can update MaxWidthRatio through GetBounds.
    /// </summary>
    public bool HitTest(Point point, double canvasWidth, double canvasHeight, int imageWidth, int imageHeight)
    {
      Rect bounds = this.GetBounds(canvasWidth, imageWidth, imageHeight, false);
      Rect paddedBounds = this.GetPaddedBounds(bounds);
      TransformGroup transformGroup = this.CreateTransform(canvasWidth, canvasHeight);
      Point localPoint = transformGroup.Inverse.Transform(point);
      return paddedBounds.Contains(localPoint);
    }

    /// <summary>
    /// Shrinks MaxWidthRatio in steps of 0.0001 until the next step would change the text height
    /// (an extra wrapped line) or reach zero. This leaves the narrowest width that keeps the
    /// current line count. From a ratio of 0.5 this can take up to 5000 steps, each laying out the
    /// text twice.
    /// </summary>
    public void FitWidth(double canvasWidth, int imageWidth, int imageHeight)
    {
      do
        ;
      while (this.TryNarrowWidth(canvasWidth, imageWidth, imageHeight));
    }

    public bool TryNarrowWidth(double canvasWidth, int imageWidth, int imageHeight)
    {
      bool narrowed = false;
      // Measured first, which may set MaxWidthRatio when HasFixedWidth was false, so oldWidthRatio
      // on the next line reads the updated value.
      Rect bounds = this.GetBounds(canvasWidth, imageWidth, imageHeight, false);
      double oldWidthRatio = this.MaxWidthRatio;
      double newWidthRatio = this.MaxWidthRatio - 0.0001;
      this.MaxWidthRatio = newWidthRatio;
      if (newWidthRatio > 0.0)
      {
        // Heights within 1e-6 count as equal. A taller box means the narrower width added a
        // wrapped line, so the step is undone.
        if (System.Math.Abs(this.GetBounds(canvasWidth, imageWidth, imageHeight, false).Height - bounds.Height) < 1E-06)
          narrowed = true;
        else
          narrowed = false;
      }
      else
        narrowed = false;
      if (!narrowed)
        this.MaxWidthRatio = oldWidthRatio;
      return narrowed;
    }

    /// <summary>
    /// Returns a rectangle in canvas pixels centred on the origin. With a fixed width it spans
    /// MaxWidthRatio times the canvas width. Otherwise it uses the measured text width and, as a
    /// side effect, stores that width plus 0.0001 as MaxWidthRatio and sets HasFixedWidth. Example:
    /// text 300 wide on a 600-wide canvas gives ratio 0.5001.
    /// </summary>
    public Rect GetBounds(double canvasWidth, int imageWidth, int imageHeight, bool reserved)
    {
      FormattedText formattedText = this.CreateFormattedText(canvasWidth, imageWidth, imageHeight);
      if (this.HasFixedWidth)
        return new Rect(-(this.MaxWidthRatio * canvasWidth) / 2.0, -formattedText.Height / 2.0, this.MaxWidthRatio * canvasWidth, formattedText.Height);
      Rect rect = new Rect(-formattedText.Width / 2.0, -formattedText.Height / 2.0, formattedText.Width, formattedText.Height);
      this.MaxWidthRatio = formattedText.Width / canvasWidth + 0.0001;
      this.HasFixedWidth = true;
      return rect;
    }

    /// <summary>
    /// Rotation comes first, about the origin where GetBounds centres the box, and translation
    /// second, so the caption turns in place; in the other order it would swing around the canvas
    /// corner. 57.29577951308232 is 180/π, turning radians into the degrees that RotateTransform
    /// expects.
    /// </summary>
    public TransformGroup CreateTransform(double canvasWidth, double canvasHeight)
    {
      TransformGroup transformGroup = new TransformGroup();
      transformGroup.Children.Add(new RotateTransform(this.Rotation * 57.29577951308232));
      transformGroup.Children.Add(new TranslateTransform(canvasWidth * this.Center.X, canvasHeight * this.Center.Y));
      return transformGroup;
    }

    public Rect GetPaddedBounds(Rect bounds)
    {
      return GeometryHelpers.InsetRect(bounds, -8.0, -8.0);
    }

    /// <summary>
    /// The handles are 12-pixel squares centred on the midpoints of the padded box's left and right
    /// edges. They are tested in caption-local space, so they follow the rotation. The right handle
    /// is checked first and wins where the two overlap.
    /// </summary>
    public DragMode GetHandleAt(Point point, double canvasWidth, double canvasHeight, int imageWidth, int imageHeight)
    {
      TransformGroup transformGroup = this.CreateTransform(canvasWidth, canvasHeight);
      Point localPoint = transformGroup.Inverse.Transform(point);
      Rect rect = this.GetPaddedBounds(this.GetBounds(canvasWidth, imageWidth, imageHeight, false));
      double rightX = rect.X < rect.X + rect.Width ? rect.X + rect.Width : rect.X;
      double leftX = rect.X > rect.X + rect.Width ? rect.X + rect.Width : rect.X;
      double middleY = rect.Y + rect.Height / 2.0;
      Point rightHandle = new Point(rightX, middleY);
      if (new Rect(rightHandle.X - 6.0, rightHandle.Y - 6.0, 12.0, 12.0).Contains(localPoint))
        return DragMode.ScaleRight;
      Point leftHandle = new Point(leftX, middleY);
      if (new Rect(leftHandle.X - 6.0, leftHandle.Y - 6.0, 12.0, 12.0).Contains(localPoint))
        return DragMode.ScaleLeft;
      return DragMode.None;
    }

    /// <summary>
    /// Normalises the angle into [0, 2π] and buckets it in π/8 (22.5°) bands. Example: 30° gives
    /// Diagonal and 90° falls through to Vertical.
    /// </summary>
    public ResizeDirection GetResizeDirection()
    {
      double angle = this.Rotation;
      // Only values above 2π are reduced, so exactly 2π stays as it is and lands in the Horizontal
      // band.
      if (angle > 6.283185307179586)
      {
        while (angle > 6.283185307179586)
          angle -= 6.283185307179586;
      }
      else if (angle < 0.0)
      {
        while (angle < 0.0)
          angle += 6.283185307179586;
      }
      // Bands share their boundary angles and the checks run in order, so an exact boundary goes
      // to the earlier result: 22.5° is Horizontal, not Diagonal. Horizontal covers 0–22.5°,
      // 157.5–202.5° and 337.5–360°.
      if ((angle >= 0.0 && angle <= 0.39269908169872414) || (angle >= 2.748893571891069 && angle <= 3.5342917352885173 || angle >= 5.890486225480862 && angle <= 6.283185307179586))
        return ResizeDirection.Horizontal;
      // Diagonal covers 22.5–67.5° and 202.5–247.5°.
      if (angle >= 0.39269908169872414 && angle <= 1.1780972450961724 || angle >= 3.5342917352885173 && angle <= 4.319689898685965)
        return ResizeDirection.Diagonal;
      // AntiDiagonal covers 112.5–157.5° and 292.5–337.5°, which leaves 67.5–112.5° and
      // 247.5–292.5° for Vertical.
      if (angle >= 1.9634954084936207 && angle <= 2.748893571891069 || angle >= 5.105088062083414 && angle <= 5.890486225480862)
        return ResizeDirection.AntiDiagonal;
      return ResizeDirection.Vertical;
    }
  }
}
