/*
 * Holds the layout-independent state of a mosaic editor: image names with bitmaps and crops,
 * cell-to-image assignments, the main image and its crop, and caption overlays, while a subclass
 * supplies layout, hit testing, tile drawing and generation through abstract hooks. The mouse
 * handlers send each event either to the caption code here or to the subclass's cell handlers,
 * using the crop and text-editing flags and the two selection indices, where -1 means none.
 * Drawing appends visuals to a ContainerVisual, so the order of calls sets the stacking.
 * FillSaveData and LoadSaveData move the state to and from a dictionary that is serialized as
 * JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;


namespace Mosaic
{
    /// <summary>
    /// Abstract base for a mosaic editor. Its shared fields are public and written directly, both
    /// by this class and by callers. The subclass decides how cells are laid out, created,
    /// hit-tested, scored and drawn, and this base calls those hooks from loading, cell placement,
    /// mouse routing and DrawMosaic.
    /// </summary>
    abstract class MosaicEditorBase 
    {
        public const int MaxPixelCount = 1000000;

        public const double ScaleConstant = 767.83331;

        public const double ThumbnailRatio = 0.75;

        /// <summary>
        /// Snap distance for SnapPointToGuides, in the same fractions of canvas width or height as
        /// caption centres. Example: a centre at x 0.502 lies 0.002 from the 0.5 guide, which is
        /// under 0.0025, so it snaps to 0.5; a centre at 0.503 does not.
        /// </summary>
        public const double SnapTolerance = 0.0025;

        /// <summary>
        /// Window that owns the crop dialog opened by OpenCropDialog. The constructor does not set
        /// it, so it must be assigned before that call.
        /// </summary>
        public MainWindow OwnerWindow;

        /// <summary>
        /// Layout name, saved under the "cs" key. IsSelectableLayout calls Equals on it, so it must
        /// be non-null by then; only "grid" and "hexagon" count as selectable there.
        /// </summary>
        public string LayoutType;

        /// <summary>
        /// Ordered image names; AddCellAt and RemoveImages take indices into this list. AddImages
        /// appends each name together with its bitmap in LoadedImages, and RemoveImages removes
        /// from both, so the two stay in step when only those methods change them. Duplicate names
        /// are not rejected.
        /// </summary>
        public ArrayList ImageNames;

        /// <summary>
        /// Bitmap cache keyed by image name. GetImage without scaled loading indexes it directly,
        /// so a name missing here throws KeyNotFoundException during drawing.
        /// </summary>
        public Dictionary<string, System.Windows.Media.Imaging.BitmapImage> LoadedImages;

        /// <summary>
        /// Per-image crop keyed by image name, written under "impanzoodict" and rebuilt by
        /// LoadSaveData. AddImages uses Dictionary.Add, so passing a crop for a name that already
        /// has one throws ArgumentException.
        /// </summary>
        public Dictionary<string, ImageCropRegion> ImageCrops;

        /// <summary>
        /// Mosaic size in pixels: height here, width below. Their ratio fixes the crop dialog's
        /// aspect and the proportions of RenderToBitmap. ApplyOrientation swaps them and
        /// ApplySizeSettings replaces them.
        /// </summary>
        public int MosaicHeight;

        public int MosaicWidth;

        /// <summary>
        /// Output resolution, 300 by default. LoadSaveData falls back to 300 when the "resk" key is
        /// absent, and ApplySizeSettings copies it from the chosen PrintSize.
        /// </summary>
        public int Resolution;

        /// <summary>
        /// Path of the main image. DrawMainImageCore loads BackgroundImage from it on first use,
        /// and DrawMainImageLayer passes it as the image name, so the high-quality export request
        /// uses the same path.
        /// </summary>
        public string BackgroundImagePath;

        public System.Windows.Media.Imaging.BitmapImage BackgroundImage;

        public System.Windows.Media.Color BackgroundColor;

        /// <summary>
        /// Crop of the main image, in fractions of its size. Null makes ComputeImageRect fall back
        /// to a centred crop that fills the target. ComputeCropRect may write a computed Scale back
        /// into this object.
        /// </summary>
        public ImageCropRegion MainImageCrop;

        /// <summary>
        /// Chooses what DrawBackground paints: SolidColor fills with BackgroundColor, Image draws
        /// the main image, and Transparent paints nothing. It is saved as its integer value under
        /// "bgis".
        /// </summary>
        public BackgroundKind BackgroundMode;

        /// <summary>
        /// Holds CaptionSettings objects, which are cast on every read. Later entries are drawn
        /// later and so sit on top; HitTestItem searches from the end so that the topmost caption
        /// wins a click. CopyFrom shares this list instance between editors.
        /// </summary>
        public ArrayList OverlayItems;

        /// <summary>
        /// Image assignment per cell, keyed by the subclass's cell index. Each PageSettings carries
        /// a PagePath naming an entry of ImageNames. Keys become decimal strings when saved and are
        /// parsed back with int.Parse.
        /// </summary>
        public Dictionary<int, PageSettings> MosaicCells;

        /// <summary>
        /// Opacity of the main image drawn over the tiles in DrawMosaic. LoadSaveData clamps it to
        /// the range 0 to 0.5. At 0 the layer is still added but is invisible.
        /// </summary>
        public double MainImageOverlay;

        public bool AllowCellMirroring;

        public int DuplicateSpacing;

        public double CellColorization;

        public bool AllowEditing;

        public bool UseAllPictures;

        /// <summary>
        /// Colour palettes per image name, used for luminance sorting. The constructor leaves this
        /// null, so GetSortedImageNames, ImageWeightComparer and FindInsertIndex need it assigned
        /// first. ResetMosaic checks for null before clearing it.
        /// </summary>
        public Dictionary<string, ColorPalette> ImagePalettes;

        /// <summary>
        /// Palettes keyed by cell index. They are written under "maimgana" and cleared by
        /// ResetMosaic and LoadSaveData.
        /// </summary>
        public Dictionary<int, ColorPalette> CellPalettes;

        public List<int> FillOrder;

        public Dictionary<int, bool> ListedCells;

        /// <summary>
        /// True until a mosaic has been generated. While it is set, AddCellAt does nothing,
        /// DrawBackground also shows the main image on screen, and DrawMosaic draws grid lines.
        /// ResetMosaic sets it again.
        /// </summary>
        public bool NeedsGeneration;

        public bool IsModified;

        public bool HasUnsavedChanges;

        /// <summary>
        /// Selected cell index, or -1. HandleMouseMove and HandleMouseUp check it before and after
        /// calling the subclass hooks, so a hook that clears it hands the rest of the event to the
        /// caption code.
        /// </summary>
        public int SelectedCellIndex;

        /// <summary>
        /// Index into OverlayItems of the selected caption, or -1. GetSelectedItem and the caption
        /// setters do nothing at -1.
        /// </summary>
        public int SelectedItemIndex;

        public bool IsDragging;

        /// <summary>
        /// Set by MoveSelectedItem on every move event, and cleared by ProcessItemClick and
        /// EndItemDrag. DrawOverlayItems reads it to draw dashed outlines and snap guides, and to
        /// hide the resize handles while a caption is dragged whole.
        /// </summary>
        public bool IsMovingItems;

        /// <summary>
        /// The caption handle grabbed by the current press. None means a move drags the caption's
        /// centre. Any other value resizes the caption's width, and ScaleLeft inverts the sign of
        /// the change.
        /// </summary>
        public DragMode ActiveDragMode;

        public bool IsSelectionMode;

        /// <summary>
        /// Crop mode sends mouse events only to the caption handlers. If this flag and
        /// IsEditingText are both set, the three mouse handlers do nothing.
        /// </summary>
        public bool IsCropMode;

        /// <summary>
        /// Text-editing mode sends mouse events only to the subclass handlers. In this mode
        /// AddOverlayItem and DuplicateSelectedItem leave SelectedItemIndex unchanged.
        /// </summary>
        public bool IsEditingText;

        /// <summary>
        /// Where the current press began. HandleMouseDown sets all three points to the press
        /// position, so the first move's delta is measured from there.
        /// </summary>
        public Point MouseDownPoint;

        public Point CurrentMousePoint;

        /// <summary>
        /// Position from the previous mouse event. MoveSelectedItem takes CurrentMousePoint minus
        /// this point as the per-event delta, so a drag accumulates in small steps rather than
        /// being measured from MouseDownPoint.
        /// </summary>
        public Point PreviousMousePoint;

        public Point TranslateButtonPosition;

        public Point ZoomButtonPosition;

        public Point ScaleButtonPosition;

        public Point AddButtonPosition;

        public System.Windows.Media.Imaging.BitmapImage CropTranslateIcon;

        public System.Windows.Media.Imaging.BitmapImage CropZoomIcon;

        public System.Windows.Media.Imaging.BitmapImage MoveIcon;

        public System.Windows.Media.Imaging.BitmapImage RotateIcon;

        public System.Windows.Media.Imaging.BitmapImage ScaleIcon;

        public System.Windows.Media.Imaging.BitmapImage PlusIcon;

        public System.Windows.Media.Imaging.BitmapImage TransparentPatternImage;

        /// <summary>
        /// Picker icons. DrawPickerButton shows the idle one while PickerState is -1 and the
        /// pressed one otherwise. GetPickerRect sizes the picker from the pressed icon.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage PickerIdleIcon;

        public System.Windows.Media.Imaging.BitmapImage PickerPressedIcon;

        /// <summary>
        /// DrawMosaic clears this at the start of each export.
        /// </summary>
        public bool IsExportPending;

        public double ViewOffsetX;

        public double ViewOffsetY;

        /// <summary>
        /// -1 means the picker is idle; any other value draws the pressed icon.
        /// </summary>
        public int PickerState;

        /// <summary>
        /// True when the last SnapPointToGuides call moved the point onto a guide. Together with
        /// IsMovingItems it makes DrawOverlayItems draw guide lines.
        /// </summary>
        public bool IsSnapped;

        /// <summary>
        /// Guide positions that matched in the last snap, as fractions of width here and of height
        /// in the Y list below. Both lists are replaced on every move and at drag end, and they are
        /// drawn as yellow lines.
        /// </summary>
        public ArrayList SnapXCandidates;

        public ArrayList SnapYCandidates;

        /// <summary>
        /// Sets the defaults: black solid background, nothing selected, mirroring and editing on,
        /// all-pictures off. ImagePalettes stays null, and every on-screen icon is loaded from
        /// application resources here.
        /// </summary>
        public MosaicEditorBase() {
            ImageNames = new ArrayList();
            LoadedImages = new Dictionary<string, System.Windows.Media.Imaging.BitmapImage>();
            ImageCrops = new Dictionary<string, ImageCropRegion>();
            // The initial size comes from PrintSize helpers; ApplySizeSettings and LoadSaveData
            // replace it later.
            MosaicHeight = PrintSize.GetThumbnailDimension();
            MosaicWidth = PrintSize.GetPreviewDimension();
            Resolution = 300;
            BackgroundImagePath = null;
            BackgroundImage = null;
            // Opaque black.
            BackgroundColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            BackgroundMode = BackgroundKind.SolidColor;
            OverlayItems = new ArrayList();
            MosaicCells = new Dictionary<int, PageSettings>();
            AllowCellMirroring = true;
            AllowEditing = true;
            UseAllPictures = false;
            DuplicateSpacing = 3;
            CellColorization = 0.3;
            MainImageOverlay = 0d;
            CellPalettes = new Dictionary<int, ColorPalette>();
            FillOrder = new List<int>();
            ListedCells = new Dictionary<int, bool>();
            NeedsGeneration = true;
            IsModified = false;
            HasUnsavedChanges = false;
            SelectedCellIndex = -1;
            SelectedItemIndex = -1;
            IsDragging = false;
            IsMovingItems = false;
            ActiveDragMode = DragMode.None;
            IsSelectionMode = false;
            IsCropMode = false;
            IsEditingText = false;
            CropTranslateIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/crop_translate.png"));
            CropZoomIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/crop_zoom.png"));
            MoveIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/move.png"));
            RotateIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/rotate_only.png"));
            ScaleIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/scale_only.png"));
            PlusIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/plus.png"));
            TransparentPatternImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/transparent_background_pattern.png"));
            PickerIdleIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/image_picker_non_pressed.png"));
            PickerPressedIcon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/OnScreen/image_picker_pressed.png"));
            IsExportPending = false;
            PickerState = -1;
            // Four on-screen button anchors, 30 units apart along the top edge.
            TranslateButtonPosition = new Point(10.0, 10.0);
            ZoomButtonPosition = new Point(40.0, 10.0);
            AddButtonPosition = new Point(70.0, 10.0);
            ScaleButtonPosition = new Point(100.0, 10.0);
        }

        /// <summary>
        /// Maps BackgroundMode to 0 for solid colour, 1 for image and 2 for transparent. Any other
        /// value also maps to 0; LoadSaveData can produce such a value from an out-of-range "bgis".
        /// </summary>
        public int GetBackgroundIndex() {
            int result;
            if (BackgroundMode == BackgroundKind.SolidColor) {
                result = 0;
            }
            else {
                if (BackgroundMode == BackgroundKind.Image) {
                    result = 1;
                }
                else {
                    if (BackgroundMode == BackgroundKind.Transparent) {
                        result = 2;
                    }
                    else {
                        result = 0;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Keeps images and captions but drops cell assignments, annotations and palettes.
        /// ImagePalettes may still be null here.
        /// </summary>
        public virtual void ResetMosaic() {
            NeedsGeneration = true;
            // Selection is cleared first because cell indices that pointed into MosaicCells stop
            // being valid once it is emptied.
            ClearSelection();
            MosaicCells.Clear();
            CellPalettes.Clear();
            if (ImagePalettes != null) {
                ImagePalettes.Clear();
            }
        }

        /// <summary>
        /// Counts the different PagePath values across all cells, so cells sharing an image count
        /// once. Example: cells using a, b, a give 2. A null PagePath counts as one value of its
        /// own.
        /// </summary>
        public int CountDistinctImageNames() {
            HashSet<string> paths = new HashSet<string>();
            foreach (KeyValuePair<int, PageSettings> current in MosaicCells) {
                paths.Add(current.Value.PagePath);
            }
            return paths.Count;
        }

        /// <summary>
        /// Returns Math.Atan2 with the X difference first and the Y difference second, so the
        /// result in radians is measured from the +Y axis toward +X. Example: from (0,0) to (1,0)
        /// gives pi/2, and to (0,1) gives 0.
        /// </summary>
        public double ComputeAngle(System.Windows.Point from, System.Windows.Point to) {
            double x = to.X - from.X;
            double y = to.Y - from.Y;
            return Math.Atan2(x, y);
        }

        public void ClearSelection() {
            SelectedCellIndex = -1;
            SelectedItemIndex = -1;
        }

        public void ClearCellSelection() {
            SelectedCellIndex = -1;
        }

        public void ClearItemSelection() {
            SelectedItemIndex = -1;
        }


        /// <summary>
        /// Returns the index of the topmost caption under point, or -1. It walks OverlayItems from
        /// the end because later entries are drawn over earlier ones. width and height are the
        /// canvas size, and each caption's own HitTest receives them along with the mosaic size.
        /// </summary>
        public int HitTestItem(System.Windows.Point point, double width, double height) {
            for (int i = OverlayItems.Count - 1; i >= 0; i--) {
                CaptionSettings item = (CaptionSettings)OverlayItems[i];
                if (item.HitTest(point, width, height, MosaicWidth, MosaicHeight)) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns a new list that holds every entry of ImageNames once, in random order, and
        /// leaves ImageNames untouched. Each pass picks an index below the number of names left and
        /// removes that name. Example: with three names the picks come from 3, then 2, then 1
        /// remaining.
        /// </summary>
        public ArrayList ShuffleImageNames() {
            ArrayList remaining = new ArrayList(ImageNames.Count);
            foreach (object value in ImageNames) {
                remaining.Add(value);
            }
            ArrayList shuffled = new ArrayList(ImageNames.Count);
            for (int i = 0; i < ImageNames.Count; i++) {
                int index = GeometryHelpers.RandomInt(remaining.Count);
                shuffled.Add(remaining[index]);
                remaining.RemoveAt(index);
            }
            return shuffled;
        }

        /// <summary>
        /// Copies ImageNames into a typed list and sorts it by ascending palette luminance. Every
        /// name needs an ImagePalettes entry or the comparer throws. List.Sort is not stable, so
        /// names with equal luminance come out in no fixed order.
        /// </summary>
        public List<string> GetSortedImageNames() {
            List<string> list = new List<string>();
            for (int i = 0; i < ImageNames.Count; i++) {
                list.Add((string)ImageNames[i]);
            }
            MosaicEditorBase.ImageWeightComparer comparer = new MosaicEditorBase.ImageWeightComparer(this);
            list.Sort(comparer);
            return list;
        }

        /// <summary>
        /// Binary search, within [low, high), over names sorted by ascending luminance, for where
        /// luminance belongs. Ranges of one or two entries return low. Each probed name must be a
        /// key in ImagePalettes. Example: low 0 and high 10 probe index 5, then continue in [0, 6) or
        /// [5, 10).
        /// </summary>
        public int FindInsertIndex(double luminance, List<string> sortedNames, int low, int high) {
            if (high == low + 1) {
                return low;
            }
            if (high == low + 2) {
                return low;
            }
            // Midpoint of the half-open range. Example: low 3 and high 8 give middle 5.
            int middle = low + (high - low) / 2;
            string key = sortedNames[middle];
            ColorPalette palette = ImagePalettes[key];
            int result;
            // Ties go to the lower half, so a luminance equal to the probed one keeps the search
            // at or below middle.
            if (luminance <= palette.Luminance()) {
                // The upper bound is middle + 1 so the probed entry stays in range.
                result = this.FindInsertIndex(luminance, sortedNames, low, middle + 1);
            }
            else {
                result = FindInsertIndex(luminance, sortedNames, middle, high);
            }
            return result;
        }

        /// <summary>
        /// Orders image names by ascending luminance from the editor's ImagePalettes. Equal luminance,
        /// or a null editor, compares as equal. The constructor does not create ImagePalettes, so it
        /// must be assigned and must hold every name being sorted.
        /// </summary>
        public class ImageWeightComparer : IComparer<string> {
            private MosaicEditorBase editor;

            public ImageWeightComparer(MosaicEditorBase editor) {
                this.editor = editor;
            }

            public int Compare(string image1, string image2) {
                int result;
                if (this.editor != null) {
                    ColorPalette palette1 = this.editor.ImagePalettes[image1];
                    ColorPalette palette2 = this.editor.ImagePalettes[image2];
                    if (palette1.Luminance() < palette2.Luminance()) {
                        result = -1;
                    }
                    else {
                        if (palette1.Luminance() > palette2.Luminance()) {
                            result = 1;
                        }
                        else {
                            result = 0;
                        }
                    }
                }
                else {
                    result = 0;
                }
                return result;
            }
        }

        /// <summary>
        /// Scales the image to width 1 and a height equal to its aspect, treats center as a point
        /// in those units, and returns the largest size with targetSize's aspect that stays inside
        /// the image while centred there. Each side's limit is twice the distance to the nearer
        /// edge. Example: a 400 by 300 image gives 1 by 0.75; center (0.25, 0.375) limits the size
        /// to 0.5 by 0.75; a 16:9 target is wider than that, so the result is width 0.5 and height
        /// 0.28125.
        /// </summary>
        public System.Windows.Size ComputeFitSize(System.Windows.Media.Imaging.BitmapImage image, System.Windows.Point center, System.Windows.Size targetSize) {
            System.Windows.Size normalized = new System.Windows.Size(1.0, image.Height * 1.0 / image.Width);
            double maxWidth;
            double maxHeight;
            if (center.X <= normalized.Width / 2.0 && center.Y <= normalized.Height / 2.0) {
                maxWidth = 2.0 * center.X;
                maxHeight = 2.0 * center.Y;
            }
            else {
                if (center.X <= normalized.Width / 2.0 && center.Y >= normalized.Height / 2.0) {
                    maxWidth = 2.0 * center.X;
                    maxHeight = 2.0 * (normalized.Height - center.Y);
                }
                else {
                    if (center.X >= normalized.Width / 2.0 && center.Y <= normalized.Height / 2.0) {
                        maxWidth = 2.0 * (normalized.Width - center.X);
                        maxHeight = 2.0 * center.Y;
                    }
                    else {
                        maxWidth = 2.0 * (normalized.Width - center.X);
                        maxHeight = 2.0 * (normalized.Height - center.Y);
                    }
                }
            }
            double width;
            double height;
            // A target narrower than the limit box is bounded by height; any other target is
            // bounded by width.
            if (targetSize.Width / targetSize.Height < maxWidth / maxHeight) {
                height = maxHeight;
                width = height * (targetSize.Width / targetSize.Height);
            }
            else {
                width = maxWidth;
                height = width * (targetSize.Height / targetSize.Width);
            }
            return new System.Windows.Size(width, height);
        }

        /// <summary>
        /// Returns the source rectangle, in image units, that the crop shows at the target's
        /// aspect. crop.Scale is the crop width as a fraction of the image width; CenterX and
        /// CenterY are fractions of the image size. Example: a 1000 by 500 image, a square target,
        /// centre (0.5, 0.5) and an unset scale give Scale 0.5 and a 500 by 500 rect at (250, 0).
        /// </summary>
        public static System.Windows.Rect ComputeCropRect(System.Windows.Size imageSize, System.Windows.Size targetSize, ImageCropRegion crop) {
            // A negative Scale means unset. It is replaced, and written back into crop, with the
            // largest scale that fits: full height for an image wider than the target, otherwise
            // full width.
            if (crop.Scale < 0.0) {
                if (imageSize.Width / imageSize.Height > targetSize.Width / targetSize.Height) {
                    crop.Scale = targetSize.Width / targetSize.Height * (imageSize.Height / imageSize.Width);
                }
                else {
                    crop.Scale = 1.0;
                }
            }
            double width = imageSize.Width * crop.Scale;
            double height = width * (targetSize.Height / targetSize.Width);
            double x = imageSize.Width * crop.CenterX - width / 2.0;
            double y = imageSize.Height * crop.CenterY - height / 2.0;
            // If the rect leaves the image by more than 1e-5 on any side, it is shrunk to the
            // largest target-aspect rect centred on the same point. Example: a 1000 by 500 image,
            // a square target, centre (0.1, 0.5) and scale 0.5 give x -150; the limits become 0.2
            // by 1.0, so the rect is 200 by 200 at (0, 150). The shrunk size is not stored in
            // crop.Scale.
            if (x < -1E-05 || y < -1E-05 || x + width > imageSize.Width + 1E-05 || y + height > imageSize.Height + 1E-05) {
                double maxWidth;
                double maxHeight;
                if (crop.CenterX <= 0.5 && crop.CenterY <= 0.5) {
                    maxWidth = 2.0 * crop.CenterX;
                    maxHeight = 2.0 * crop.CenterY;
                }
                else {
                    if (crop.CenterX <= 0.5 && crop.CenterY >= 0.5) {
                        maxWidth = 2.0 * crop.CenterX;
                        maxHeight = 2.0 * (1.0 - crop.CenterY);
                    }
                    else {
                        if (crop.CenterX >= 0.5 && crop.CenterY <= 0.5) {
                            maxWidth = 2.0 * (1.0 - crop.CenterX);
                            maxHeight = 2.0 * crop.CenterY;
                        }
                        else {
                            maxWidth = 2.0 * (1.0 - crop.CenterX);
                            maxHeight = 2.0 * (1.0 - crop.CenterY);
                        }
                    }
                }
                if (targetSize.Width / targetSize.Height < maxWidth * imageSize.Width / (maxHeight * imageSize.Height)) {
                    height = maxHeight * imageSize.Height;
                    width = height * (targetSize.Width / targetSize.Height);
                    x = imageSize.Width * crop.CenterX - width / 2.0;
                    y = imageSize.Height * crop.CenterY - height / 2.0;
                }
                else {
                    width = maxWidth * imageSize.Width;
                    height = width * (targetSize.Height / targetSize.Width);
                    x = imageSize.Width * crop.CenterX - width / 2.0;
                    y = imageSize.Height * crop.CenterY - height / 2.0;
                }
            }
            return new System.Windows.Rect(x, y, width, height);
        }

        /// <summary>
        /// Uses the bitmap's Width and Height, which WPF gives in device-independent units rather
        /// than pixels, so the returned rect is in those units too.
        /// </summary>
        public static System.Windows.Rect ComputeCropRectForImage(System.Windows.Media.Imaging.BitmapImage image, System.Windows.Size targetSize, ImageCropRegion crop) {
            System.Windows.Size imageSize = new System.Windows.Size(image.Width, image.Height);
            return MosaicEditorBase.ComputeCropRect(imageSize, targetSize, crop);
        }

        /// <summary>
        /// Returns the part of the image, in its own units, to show in target. With a crop it
        /// defers to ComputeCropRect. Without one it trims equal amounts from two opposite sides to
        /// match target's aspect. Example: a 1000 by 500 image into a 300 by 300 target trims 250
        /// from left and right, giving (250, 0, 500, 500).
        /// </summary>
        public static System.Windows.Rect ComputeImageRect(System.Windows.Media.Imaging.BitmapImage image, System.Windows.Rect target, ImageCropRegion crop) {
            System.Windows.Size imageSize = new System.Windows.Size(image.Width, image.Height);
            System.Windows.Rect result;
            if (crop != null) {
                result = MosaicEditorBase.ComputeCropRectForImage(image, target.Size, crop);
            }
            else {
                System.Windows.Rect full = new System.Windows.Rect(0.0, 0.0, image.Width, image.Height);
                double trimX;
                double trimY;
                if (imageSize.Height / imageSize.Width < target.Height / target.Width) {
                    trimX = (imageSize.Width - target.Width * (imageSize.Height / target.Height)) / 2.0;
                    trimY = 0.0;
                }
                else {
                    trimX = 0.0;
                    trimY = (imageSize.Height - target.Height * (imageSize.Width / target.Width)) / 2.0;
                }
                result = System.Windows.Rect.Inflate(full, -trimX, -trimY);
            }
            return result;
        }

        /// <summary>
        /// Draws straight into a caller's DrawingContext. The core method needs exactly one of a
        /// context or a container.
        /// </summary>
        public void DrawMainImage(System.Windows.Media.DrawingContext drawingContext, string imageName, bool highQuality, bool useBackground, System.Windows.Rect target, ImageCropRegion crop, double opacity, double cornerRadius) {
            this.DrawMainImageCore(null, drawingContext, imageName, highQuality, useBackground, target, crop, opacity, cornerRadius);
        }

        /// <summary>
        /// Draws into a new DrawingVisual appended to container; this is the only path that applies
        /// opacity.
        /// </summary>
        public void DrawMainImageToVisual(System.Windows.Media.ContainerVisual container, string imageName, bool highQuality, bool useBackground, System.Windows.Rect target, ImageCropRegion crop, double opacity, double cornerRadius) {
            this.DrawMainImageCore(container, null, imageName, highQuality, useBackground, target, crop, opacity, cornerRadius);
        }

        /// <summary>
        /// Same as DrawMainImageToVisual with a corner radius of 0, so the clip is a plain
        /// rectangle.
        /// </summary>
        public void DrawMainImageToVisualWithOpacity(System.Windows.Media.ContainerVisual container, string imageName, bool highQuality, bool useBackground, System.Windows.Rect target, ImageCropRegion crop, double opacity) {
            this.DrawMainImageToVisual(container, imageName, highQuality, useBackground, target, crop, opacity, 0.0);
        }

        /// <summary>
        /// Opens the crop dialog on the main image with its aspect locked to MosaicWidth over
        /// MosaicHeight; the casts to double keep integer division from truncating the ratio. The
        /// current MainImageCrop reference is passed to the dialog.
        /// </summary>
        public void OpenCropDialog() {
            CropWindow cropWindow = new CropWindow();
            cropWindow.Owner = (System.Windows.Window)this.OwnerWindow;
            Dictionary<string, object> options = new Dictionary<string, object> {
            {
                "TC_CROP_MAIN_PHOTO_KEY",
                "TC_CROP_MAIN_PHOTO_KEY"
            }
        };
            cropWindow.ShowFor(this.BackgroundImage, (double)this.MosaicWidth / (double)this.MosaicHeight, this.MainImageCrop, true, CropAspectMode.Fixed, options);
        }

        /// <summary>
        /// Shared drawing for the main image or a named image. It finds the source region with
        /// ComputeImageRect, scales the whole bitmap so that region exactly fills target, offsets
        /// it so the region lines up with target, and clips to target with rounded corners. Exactly
        /// one of container and drawingContextIn must be non-null, otherwise it throws.
        /// </summary>
        private void DrawMainImageCore(System.Windows.Media.ContainerVisual container, System.Windows.Media.DrawingContext drawingContextIn, string imageName, bool highQuality, bool useBackground, System.Windows.Rect target, ImageCropRegion crop, double opacity, double cornerRadius) {
            if (container != null && drawingContextIn != null) {
                throw new System.Exception("drawNSImage1 both containerVisual and dcIn not null");
            }
            if (container == null && drawingContextIn == null) {
                throw new System.Exception("drawNSImage1 both containerVisual and dcIn null");
            }
            System.Windows.Media.Imaging.BitmapImage image;
            // The main image is loaded lazily from BackgroundImagePath. If loading fails,
            // BackgroundImage stays null and nothing is drawn.
            if (useBackground) {
                if (this.BackgroundImage == null) {
                    this.SetBackgroundImage(this.BackgroundImagePath);
                }
                image = this.BackgroundImage;
            }
            else {
                image = this.GetImage(imageName, false, -1);
            }
            if (image != null) {
                System.Windows.Rect rect = MosaicEditorBase.ComputeImageRect(image, target, crop);
                // Size and origin of the whole image in target units. Example: an image 1000 wide
                // with a region 500 wide at x 250, and a target 300 wide at x 0, is drawn 600 wide
                // starting at x -150, and the clip hides what falls outside. Height follows the
                // image's own aspect, so the region fills target vertically only when it already
                // has target's aspect.
                double drawnWidth = target.Width / (rect.Width / image.Width);
                double drawnHeight = drawnWidth * (image.Height / image.Width);
                double x = target.X - rect.X * drawnWidth / image.Width;
                double y = target.Y - rect.Y * drawnHeight / image.Height;
                System.Windows.Rect drawnRect = new System.Windows.Rect(x, y, drawnWidth, drawnHeight);
                // The sharper bitmap is fetched after the placement is computed, so it lands in
                // the same drawnRect. It is requested at the drawn pixel height.
                if (highQuality) {
                    image = this.GetImage(imageName, true, (int)drawnHeight);
                }
                // A negative corner radius is treated as 0.
                double radiusY = 0.0;
                if (cornerRadius >= 0.0) {
                    radiusY = cornerRadius;
                }
                if (container != null) {
                    // Each call adds its own DrawingVisual, whose Opacity applies to this image
                    // alone.
                    System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
                    using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                        drawingContext.PushClip(new System.Windows.Media.RectangleGeometry(target, radiusY, radiusY));
                        drawingContext.DrawImage(image, drawnRect);
                        drawingContext.Pop();
                    }
                    drawingVisual.Opacity = opacity;
                    container.Children.Add(drawingVisual);
                    return;
                }
                if (drawingContextIn != null) {
                    drawingContextIn.PushClip(new System.Windows.Media.RectangleGeometry(target, radiusY, radiusY));
                    drawingContextIn.DrawImage(image, drawnRect);
                    drawingContextIn.Pop();
                }
            }
        }

        /// <summary>
        /// Draws image with the same placement as DrawMainImageCore but without a clip, so parts of
        /// the bitmap outside target stay visible, and with no corner rounding or high-quality
        /// reload. Exactly one output must be non-null; a null image returns after that check
        /// without drawing.
        /// </summary>
        private void DrawFullImageCore(System.Windows.Media.ContainerVisual container, System.Windows.Media.DrawingContext drawingContextIn, System.Windows.Media.Imaging.BitmapImage image, System.Windows.Rect target, ImageCropRegion crop, double opacity) {
            if (container != null && drawingContextIn != null) {
                throw new System.Exception("drawFullImage1 both containerVisual and dcIn not null");
            }
            if (container == null && drawingContextIn == null) {
                throw new System.Exception("drawFullImage1 both containerVisual and dcIn null");
            }
            if (image == null) {
                return;
            }
            System.Windows.Rect rect = MosaicEditorBase.ComputeImageRect(image, target, crop);
            double drawnWidth = target.Width / (rect.Width / image.Width);
            double drawnHeight = drawnWidth * (image.Height / image.Width);
            double x = target.X - rect.X * drawnWidth / image.Width;
            double y = target.Y - rect.Y * drawnHeight / image.Height;
            System.Windows.Rect drawnRect = new System.Windows.Rect(x, y, drawnWidth, drawnHeight);
            if (container != null) {
                System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
                using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                    drawingContext.DrawImage(image, drawnRect);
                }
                drawingVisual.Opacity = opacity;
                container.Children.Add(drawingVisual);
                return;
            }
            if (drawingContextIn != null) {
                drawingContextIn.DrawImage(image, drawnRect);
            }
        }

        /// <summary>
        /// Opacity is not applied on this path; only DrawFullImageToVisual uses it.
        /// </summary>
        public void DrawFullImage(System.Windows.Media.DrawingContext drawingContext, System.Windows.Media.Imaging.BitmapImage image, System.Windows.Rect target, ImageCropRegion crop, double opacity) {
            this.DrawFullImageCore(null, drawingContext, image, target, crop, opacity);
        }

        public void DrawFullImageToVisual(System.Windows.Media.ContainerVisual container, System.Windows.Media.Imaging.BitmapImage image, System.Windows.Rect target, ImageCropRegion crop, double opacity) {
            this.DrawFullImageCore(container, null, image, target, crop, opacity);
        }

        /// <summary>
        /// Places the picker in the cell's bottom-left corner, inset 5 units and sized like the
        /// pressed icon. A cell not larger than the icon plus 10 in both directions gets an empty
        /// rect at the origin. Example: a 32 by 32 icon in cell (100, 100, 200, 150) gives rect
        /// (105, 213, 32, 32).
        /// </summary>
        public System.Windows.Rect GetPickerRect(System.Windows.Rect cellRect) {
            System.Windows.Rect result;
            if (cellRect.Width > this.PickerPressedIcon.Width + 10.0 && cellRect.Height > this.PickerPressedIcon.Height + 10.0) {
                result = new System.Windows.Rect(cellRect.X + 5.0, cellRect.Y + cellRect.Height - 5.0 - PickerPressedIcon.Height, PickerPressedIcon.Width, PickerPressedIcon.Height);
            }
            else {
                result = new System.Windows.Rect(0.0, 0.0, 0.0, 0.0);
            }
            return result;
        }

        /// <summary>
        /// Writes the editor's settings, cells, cell palettes and image crops into data and returns
        /// the same dictionary. Most keys are written with Add, which throws if data already holds
        /// them, so data must be fresh or free of those keys. "ppdict", "maimgana" and
        /// "impanzoodict" use the indexer and overwrite. excludeSelection leaves out the selected
        /// cell index.
        /// </summary>
        public virtual Dictionary<object, object> FillSaveData(Dictionary<object, object> data, bool excludeSelection) {
            data.Add("description", "Mosaic created using TalleTro for Windows application from www.TalleTro.example");
            if (!excludeSelection) {
                data.Add("selectedimagepos", this.SelectedCellIndex);
            }
            data.Add("cs", this.LayoutType);
            data.Add("is", this.ImageNames);
            data.Add("h", this.MosaicHeight);
            data.Add("w", this.MosaicWidth);
            data.Add("resk", this.Resolution);
            // Without a main crop, any existing "mipanz" entry is removed, so LoadSaveData reads
            // its absence as no crop.
            if (this.MainImageCrop != null) {
                data.Add("mipanz", GeometryHelpers.CropRegionToDictionary(this.MainImageCrop));
            }
            else {
                data.Remove("mipanz");
            }
            data.Add("bgis", (int)this.BackgroundMode);
            // The background path is written only when non-empty. When it is absent, LoadSaveData
            // keeps whatever path the editor already had.
            if (this.BackgroundImagePath != null && this.BackgroundImagePath.Length > 0) {
                data.Add("bip", this.BackgroundImagePath);
            }
            data.Add("bc", GeometryHelpers.ColorToDictionary(this.BackgroundColor));
            Dictionary<string, Dictionary<object, object>> cells = new Dictionary<string, Dictionary<object, object>>(this.MosaicCells.Count);
            foreach (KeyValuePair<int, PageSettings> current in this.MosaicCells) {
                // Integer keys become decimal strings here, and LoadSaveData turns them back with
                // int.Parse.
                cells[current.Key + ""] = current.Value.ToDictionary();
            }
            data["ppdict"] = cells;
            data.Add("miol", this.MainImageOverlay);
            data.Add("acm", this.AllowCellMirroring);
            data.Add("uepao", this.UseAllPictures);
            data.Add("dupsp", this.DuplicateSpacing);
            data.Add("colzl", this.CellColorization);
            if (this.CellPalettes != null) {
                Dictionary<string, Dictionary<object, object>> annotations = new Dictionary<string, Dictionary<object, object>>(this.CellPalettes.Count);
                foreach (KeyValuePair<int, ColorPalette> current in this.CellPalettes) {
                    annotations[current.Key + ""] = current.Value.ToDictionary();
                }
                data["maimgana"] = annotations;
            }
            data.Add("nmreg", this.NeedsGeneration);
            Dictionary<string, Dictionary<object, object>> crops = new Dictionary<string, Dictionary<object, object>>(this.ImageCrops.Count);
            foreach (KeyValuePair<string, ImageCropRegion> current in this.ImageCrops) {
                crops[current.Key] = GeometryHelpers.CropRegionToDictionary(current.Value);
            }
            data["impanzoodict"] = crops;
            return data;
        }

        /// <summary>
        /// Restores state from a dictionary in the shape Json.NET produces when deserializing into
        /// Dictionary&lt;object, object&gt;: nested arrays as JArray, objects as JObject, whole
        /// numbers as long. That is why integers are read with (int)(long), and a value of another
        /// type throws InvalidCastException. An absent key either resets to a default (resolution
        /// 300, no main crop, UseAllPictures off, no selection) or leaves the current value,
        /// depending on the key.
        /// </summary>
        public virtual void LoadSaveData(Dictionary<object, object> data) {
            this.ImageNames.Clear();
            // The "is" key is read with the indexer, so a dictionary without it throws
            // KeyNotFoundException, and ImageNames has already been cleared by then.
            Newtonsoft.Json.Linq.JArray names = (Newtonsoft.Json.Linq.JArray)data["is"];
            if (names != null) {
                // Each element is cast to JValue, so a nested array or object inside the list
                // throws.
                foreach (Newtonsoft.Json.Linq.JValue jvalue in names) {
                    this.ImageNames.Add(((Newtonsoft.Json.Linq.JToken)jvalue).ToObject<string>());
                }
            }
            if (data.ContainsKey("h")) {
                this.MosaicHeight = (int)(long)data["h"];
            }
            if (data.ContainsKey("w")) {
                this.MosaicWidth = (int)(long)data["w"];
            }
            if (data.ContainsKey("resk")) {
                this.Resolution = (int)(long)data["resk"];
            }
            else {
                this.Resolution = 300;
            }
            if (data.ContainsKey("mipanz")) {
                this.MainImageCrop = GeometryHelpers.CropRegionFromDictionary(((Newtonsoft.Json.Linq.JToken)((Newtonsoft.Json.Linq.JObject)data["mipanz"])).ToObject<Dictionary<object, object>>());
            }
            else {
                this.MainImageCrop = null;
            }
            if (data.ContainsKey("bgis")) {
                // The integer is cast without a range check; GetBackgroundIndex maps values
                // outside the three known ones to 0.
                this.BackgroundMode = (BackgroundKind)((int)(long)data["bgis"]);
            }
            if (data.ContainsKey("bip")) {
                this.BackgroundImagePath = (string)data["bip"];
            }
            if (data.ContainsKey("bc")) {
                this.BackgroundColor = GeometryHelpers.ColorFromDictionary(((Newtonsoft.Json.Linq.JToken)((Newtonsoft.Json.Linq.JObject)data["bc"])).ToObject<Dictionary<object, object>>());
            }
            // Cells are cleared even when "ppdict" is absent, so the loaded state never mixes old
            // and new cells.
            this.MosaicCells.Clear();
            if (data.ContainsKey("ppdict")) {
                Newtonsoft.Json.Linq.JObject cellsObject = (Newtonsoft.Json.Linq.JObject)data["ppdict"];
                if (cellsObject != null) {
                    using (IEnumerator<KeyValuePair<string, Newtonsoft.Json.Linq.JToken>> enumerator = cellsObject.GetEnumerator()) {
                        while (enumerator.MoveNext()) {
                            var current = enumerator.Current;
                            // Each cell comes from the subclass's CreateCell, so its concrete type
                            // matches the layout before ReadFromDictionary fills it.
                            int key = int.Parse(current.Key);
                            Newtonsoft.Json.Linq.JObject cellObject = (Newtonsoft.Json.Linq.JObject)current.Value;
                            Dictionary<object, object> cellData = ((Newtonsoft.Json.Linq.JToken)cellObject).ToObject<Dictionary<object, object>>();
                            PageSettings cell = this.CreateCell();
                            cell.ReadFromDictionary(cellData);
                            this.MosaicCells[key] = cell;
                        }
                    }
                }
            }
            if (data.ContainsKey("miol")) {
                this.MainImageOverlay = Convert.ToDouble(data["miol"]);
            }
            // Overlay opacity is held in the range 0 to 0.5 even when the key is absent. Example:
            // a saved 0.8 loads as 0.5, and -0.1 loads as 0.
            if (this.MainImageOverlay > 0.5) {
                this.MainImageOverlay = 0.5;
            }
            if (this.MainImageOverlay < 0.0) {
                this.MainImageOverlay = 0.0;
            }
            if (data.ContainsKey("acm")) {
                this.AllowCellMirroring = (bool)data["acm"];
            }
            if (data.ContainsKey("uepao")) {
                this.UseAllPictures = (bool)data["uepao"];
            }
            else {
                this.UseAllPictures = false;
            }
            if (data.ContainsKey("dupsp")) {
                this.DuplicateSpacing = (int)(long)data["dupsp"];
            }
            if (data.ContainsKey("colzl")) {
                this.CellColorization = Convert.ToDouble(data["colzl"]);
            }
            this.CellPalettes.Clear();
            if (data.ContainsKey("maimgana")) {
                Newtonsoft.Json.Linq.JObject annotationsObject = (Newtonsoft.Json.Linq.JObject)data["maimgana"];
                if (annotationsObject != null) {
                    foreach (var current in annotationsObject) {
                        this.CellPalettes[int.Parse(current.Key)] = ColorPalette.FromDictionary(((Newtonsoft.Json.Linq.JToken)((Newtonsoft.Json.Linq.JObject)current.Value)).ToObject<Dictionary<object, object>>());
                    }
                }
            }
            if (data.ContainsKey("nmreg")) {
                this.NeedsGeneration = (bool)data["nmreg"];
            }
            if (data.ContainsKey("selectedimagepos")) {
                this.SelectedCellIndex = (int)(long)data["selectedimagepos"];
            }
            else {
                this.SelectedCellIndex = -1;
            }
            // Crops are rebuilt by image name from nested objects, each turned into a dictionary
            // first.
            this.ImageCrops.Clear();
            if (data.ContainsKey("impanzoodict")) {
                Newtonsoft.Json.Linq.JObject cropsObject = (Newtonsoft.Json.Linq.JObject)data["impanzoodict"];
                if (cropsObject != null) {
                    using (IEnumerator<KeyValuePair<string, Newtonsoft.Json.Linq.JToken>> enumerator = cropsObject.GetEnumerator()) {
                        while (enumerator.MoveNext()) {
                            var current = enumerator.Current;
                            Newtonsoft.Json.Linq.JObject cropObject = (Newtonsoft.Json.Linq.JObject)current.Value;
                            Dictionary<object, object> cropData = ((Newtonsoft.Json.Linq.JToken)cropObject).ToObject<Dictionary<object, object>>();
                            this.ImageCrops[current.Key] = GeometryHelpers.CropRegionFromDictionary(cropData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies size, resolution, background and main-image settings, captions and generation
        /// options from source, but not images, cells, palettes or selection. Reference fields such
        /// as OverlayItems, BackgroundImage and MainImageCrop end up shared, so later edits through
        /// either editor affect both. Both editors must be MosaicEffectBase instances, because the
        /// spacing copy casts them.
        /// </summary>
        public void CopyFrom(MosaicEditorBase source) {
            this.HasUnsavedChanges = source.HasUnsavedChanges;
            this.BackgroundColor = source.BackgroundColor;
            this.BackgroundImagePath = source.BackgroundImagePath;
            this.BackgroundImage = source.BackgroundImage;
            this.MainImageCrop = source.MainImageCrop;
            this.BackgroundMode = source.BackgroundMode;
            this.MosaicHeight = source.MosaicHeight;
            this.MosaicWidth = source.MosaicWidth;
            this.Resolution = source.Resolution;
            this.OverlayItems = source.OverlayItems;
            ((MosaicEffectBase)this).CellSpacing = ((MosaicEffectBase)source).CellSpacing;
            this.MainImageOverlay = source.MainImageOverlay;
            this.AllowCellMirroring = source.AllowCellMirroring;
            this.UseAllPictures = source.UseAllPictures;
            this.DuplicateSpacing = source.DuplicateSpacing;
            this.CellColorization = source.CellColorization;
        }

        /// <summary>
        /// With loadScaled, imageName and pixelHeight go to GeometryHelpers.LoadBitmap for a new
        /// bitmap. Otherwise the bitmap comes from LoadedImages and pixelHeight is ignored.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapImage GetImage(string imageName, bool loadScaled, int pixelHeight) {
            System.Windows.Media.Imaging.BitmapImage result;
            if (loadScaled) {
                result = GeometryHelpers.LoadBitmap(imageName, true, pixelHeight);
            }
            else {
                result = this.LoadedImages[imageName];
            }
            return result;
        }

        /// <summary>
        /// Builds a fresh dictionary through FillSaveData, so any override of FillSaveData is
        /// included, and writes it as compact JSON.
        /// </summary>
        public string SerializeToJson(bool excludeSelection) {
            Dictionary<object, object> data = this.BuildSaveData(excludeSelection);
            return Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonSerializerSettings());
        }

        private Dictionary<object, object> BuildSaveData(bool excludeSelection) {
            return this.FillSaveData(new Dictionary<object, object>(), excludeSelection);
        }

        /// <summary>
        /// UTF-8 bytes of the JSON, always without the selected cell.
        /// </summary>
        public byte[] SerializeToBytes() {
            string s = this.SerializeToJson(true);
            return System.Text.Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Adds one visual with an optional 2-unit yellow rounded border. The border is drawn
        /// before the icon so the icon sits on top of it. PickerState decides which icon is drawn.
        /// </summary>
        public void DrawPickerButton(System.Windows.Rect rect, bool highlighted, System.Windows.Media.ContainerVisual container) {
            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                if (highlighted) {
                    System.Windows.Media.Pen pen = new System.Windows.Media.Pen(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 255, 255, 0)), 2.0);
                    drawingContext.DrawRoundedRectangle(null, pen, rect, 3.0, 3.0);
                }
                if (this.PickerState == -1) {
                    drawingContext.DrawImage(this.PickerIdleIcon, rect);
                }
                else {
                    drawingContext.DrawImage(this.PickerPressedIcon, rect);
                }
            }
            container.Children.Add(drawingVisual);
        }

        public void OnSizeChanged(double width, double height) {
        }

        public void DeleteSelectedItem() {
            this.RemoveSelectedItem();
        }

        /// <summary>
        /// Replacing the main crop resets the mosaic: cells and palettes are dropped, the selection
        /// is cleared and NeedsGeneration is set.
        /// </summary>
        public void SetMainImageCrop(ImageCropRegion crop) {
            this.MainImageCrop = crop;
            this.ResetMosaic();
        }

        /// <summary>
        /// Works only while NeedsGeneration is off. The first entry of imageIndices is used and must
        /// exist. Any cell already at the hit index is replaced, and the new cell is selected.
        /// </summary>
        public void AddCellAt(System.Windows.Point point, double width, double height, List<int> imageIndices) {
            if (!this.NeedsGeneration) {
                int cellIndex = this.HitTest(point, width, height);
                if (cellIndex >= 0) {
                    this.ClearCellSelection();
                    PageSettings cell = this.CreateCell();
                    cell.PagePath = (string)this.ImageNames[imageIndices[0]];
                    this.MosaicCells[cellIndex] = cell;
                    // Scoring runs after the cell is stored, so the subclass sees the new
                    // assignment in MosaicCells.
                    this.RefreshCellScore(cellIndex);
                    this.SelectedCellIndex = cellIndex;
                }
            }
        }

        /// <summary>
        /// Returns a new, empty cell of the layout's type; LoadSaveData and AddCellAt use it.
        /// </summary>
        public abstract PageSettings CreateCell();

        public abstract void RecalculateLayout(bool force);

        /// <summary>
        /// Returns the cell index under point on a canvas of width by height. A negative value
        /// means no cell, which AddCellAt relies on.
        /// </summary>
        public abstract int HitTest(System.Windows.Point point, double width, double height);

        /// <summary>
        /// AddCellAt calls this after a cell's image changes.
        /// </summary>
        public abstract void RefreshCellScore(int cellIndex);

        /// <summary>
        /// Records the press in all three mouse points, then routes it. In normal mode a caption
        /// click is tried first, and the subclass's OnMouseDown runs only if no caption is selected
        /// afterwards. Crop mode uses only the caption path, text editing uses only the subclass
        /// path, and with both flags set the press is ignored.
        /// </summary>
        public void HandleMouseDown(PrimaryCanvas canvas, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e) {
            this.MouseDownPoint = new System.Windows.Point(point.X, point.Y);
            this.PreviousMousePoint = new System.Windows.Point(point.X, point.Y);
            this.CurrentMousePoint = new System.Windows.Point(point.X, point.Y);
            if (!this.IsCropMode && !this.IsEditingText) {
                this.ProcessItemClick(canvas, point, width, height, e);
                if (this.SelectedItemIndex != -1) {
                    return;
                }
                this.OnMouseDown(canvas, point, width, height, e);
                return;
            }
            else {
                if (this.IsCropMode && !this.IsEditingText) {
                    this.ProcessItemClick(canvas, point, width, height, e);
                    return;
                }
                if (this.IsEditingText && !this.IsCropMode) {
                    this.OnMouseDown(canvas, point, width, height, e);
                    return;
                }
            }
        }

        /// <summary>
        /// Shifts CurrentMousePoint into PreviousMousePoint, then routes the move. In normal mode
        /// with a cell but no caption selected, the subclass's BeginDrag goes first, and the
        /// caption move runs only if BeginDrag cleared the cell selection. Otherwise the caption
        /// move goes first, and BeginDrag runs only if no caption is selected after it. The mode
        /// branches match HandleMouseDown.
        /// </summary>
        public void HandleMouseMove(PrimaryCanvas canvas, System.Windows.Point point, double width, double height) {
            this.PreviousMousePoint = new System.Windows.Point(this.CurrentMousePoint.X, this.CurrentMousePoint.Y);
            this.CurrentMousePoint = new System.Windows.Point(point.X, point.Y);
            if (!this.IsCropMode && !this.IsEditingText) {
                if (this.SelectedItemIndex == -1 && this.SelectedCellIndex != -1) {
                    this.BeginDrag(canvas, point, width, height);
                    // Checked again because BeginDrag may clear the selection.
                    if (this.SelectedCellIndex != -1) {
                        return;
                    }
                    this.MoveSelectedItem(canvas, point, width, height);
                    return;
                }
                else {
                    this.MoveSelectedItem(canvas, point, width, height);
                    if (this.SelectedItemIndex != -1) {
                        return;
                    }
                    this.BeginDrag(canvas, point, width, height);
                    return;
                }
            }
            else {
                if (this.IsCropMode && !this.IsEditingText) {
                    this.MoveSelectedItem(canvas, point, width, height);
                    return;
                }
                if (this.IsEditingText && !this.IsCropMode) {
                    this.BeginDrag(canvas, point, width, height);
                    return;
                }
            }
        }

        /// <summary>
        /// Mirrors HandleMouseMove, with OnMouseUp as the subclass path and EndItemDrag as the
        /// caption path. The side that received the move events therefore normally receives the
        /// release too.
        /// </summary>
        public void HandleMouseUp(PrimaryCanvas canvas, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e) {
            this.PreviousMousePoint = new System.Windows.Point(this.CurrentMousePoint.X, this.CurrentMousePoint.Y);
            this.CurrentMousePoint = new System.Windows.Point(point.X, point.Y);
            if (!this.IsCropMode && !this.IsEditingText) {
                if (this.SelectedItemIndex == -1 && this.SelectedCellIndex != -1) {
                    this.OnMouseUp(canvas, point, width, height, e);
                    if (this.SelectedCellIndex != -1) {
                        return;
                    }
                    this.EndItemDrag(canvas, point, width, height, e);
                    return;
                }
                else {
                    this.EndItemDrag(canvas, point, width, height, e);
                    if (this.SelectedItemIndex != -1) {
                        return;
                    }
                    this.OnMouseUp(canvas, point, width, height, e);
                    return;
                }
            }
            else {
                if (this.IsCropMode && !this.IsEditingText) {
                    this.EndItemDrag(canvas, point, width, height, e);
                    return;
                }
                if (this.IsEditingText && !this.IsCropMode) {
                    this.OnMouseUp(canvas, point, width, height, e);
                    return;
                }
            }
        }

        /// <summary>
        /// Forwards the hover only when point lies inside the canvas, edges included.
        /// </summary>
        public virtual void TryHandleHover(PrimaryCanvas canvas, System.Windows.Point point, double width, double height) {
            if (point.X >= 0.0 && point.X <= width && point.Y >= 0.0 && point.Y <= height) {
                this.OnHover(canvas, point, width, height);
            }
        }

        /// <summary>
        /// Does nothing here; subclasses may override it to react to hovering.
        /// </summary>
        public virtual void OnHover(PrimaryCanvas canvas, System.Windows.Point point, double width, double height) {
        }

        /// <summary>
        /// Runs generation with the given BackgroundWorker and returns a string dictionary whose
        /// contents the subclass defines.
        /// </summary>
        public abstract Dictionary<string, string> GenerateMosaic(System.ComponentModel.BackgroundWorker worker);

        /// <summary>
        /// Transparent mode draws no background. While NeedsGeneration is set, the on-screen view
        /// also draws the main image at full opacity over whatever background was drawn; exports
        /// skip this.
        /// </summary>
        public void DrawBackground(System.Windows.Media.ContainerVisual container, double width, double height, bool forExport) {
            if (this.BackgroundMode == BackgroundKind.SolidColor) {
                System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
                using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                    drawingContext.DrawRectangle(new SolidColorBrush(this.BackgroundColor), null, new System.Windows.Rect(0.0, 0.0, width, height));
                }
                container.Children.Add(drawingVisual);
            }
            else {
                if (this.BackgroundMode == BackgroundKind.Image) {
                    if (this.BackgroundImage != null) {
                        this.DrawMainImageLayer(container, width, height, 1.0, forExport);
                    }
                }
            }
            if (this.NeedsGeneration && !forExport && this.BackgroundImage != null) {
                this.DrawMainImageLayer(container, width, height, 1.0, forExport);
            }
        }

        /// <summary>
        /// Draws the main image over the whole canvas with the main crop at the given opacity.
        /// forExport becomes the high-quality flag, so exports fetch a new bitmap for
        /// BackgroundImagePath through GetImage at the drawn pixel height, while the screen uses
        /// the cached BackgroundImage.
        /// </summary>
        public void DrawMainImageLayer(System.Windows.Media.ContainerVisual container, double width, double height, double opacity, bool forExport) {
            this.DrawMainImageToVisualWithOpacity(container, this.BackgroundImagePath, forExport, true, new System.Windows.Rect(0.0, 0.0, width, height), this.MainImageCrop, opacity);
        }

        public abstract void DrawGridLines(System.Windows.Media.ContainerVisual container, double width, double height, bool forExport);

        /// <summary>
        /// Renders only the main image layer into a 96 dpi Pbgra32 bitmap. The longer side gets
        /// maxDimension, and the other side is scaled and truncated. Example: 3000 by 2000 with 600
        /// gives 600 by 400; a square mosaic takes the else branch and gives 600 by 600.
        /// </summary>
        public System.Windows.Media.Imaging.RenderTargetBitmap RenderToBitmap(int maxDimension) {
            int pixelWidth;
            int pixelHeight;
            if (this.MosaicWidth > this.MosaicHeight) {
                pixelWidth = maxDimension;
                pixelHeight = (int)((double)pixelWidth * ((double)this.MosaicHeight / (double)this.MosaicWidth));
            }
            else {
                pixelHeight = maxDimension;
                pixelWidth = (int)((double)pixelHeight * ((double)this.MosaicWidth / (double)this.MosaicHeight));
            }
            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            // forExport is false here, so the cached main bitmap is used rather than a new load.
            this.DrawMainImageLayer(drawingVisual, (double)pixelWidth, (double)pixelHeight, 1.0, false);
            System.Windows.Media.Imaging.RenderTargetBitmap renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(pixelWidth, pixelHeight, 96.0, 96.0, System.Windows.Media.PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);
            return renderTargetBitmap;
        }

        /// <summary>
        /// Children added later draw on top. The order is background, tiles, main image at
        /// MainImageOverlay, on-screen grid lines, then trial marks for exports.
        /// </summary>
        public void DrawMosaic(System.Windows.Media.ContainerVisual container, double width, double height, double offsetX, double offsetY, bool forExport, BackgroundWorker worker, double scaleX, double scaleY) {
            // Starting an export clears the pending flag.
            if (forExport) {
                this.IsExportPending = false;
            }
            this.DrawBackground(container, width, height, forExport);
            this.DrawTiles(container, width, height, offsetX, offsetY, forExport, worker, scaleX, scaleY);
            // The main image goes over the tiles at MainImageOverlay; at 0 it is added but
            // invisible.
            this.DrawMainImageLayer(container, width, height, this.MainImageOverlay, forExport);
            if (this.NeedsGeneration && !forExport) {
                this.DrawGridLines(container, width, height, forExport);
            }
            // Trial marks are added only to exports while the default license state is Trial. The
            // repeated notice appears only after the trial has expired; the corner watermark
            // appears on every trial export.
            if (forExport && LicenseChecker.GetDefaultStatus() == LicenseState2.Trial) {
                if (LicenseChecker.IsTrialExpired()) {
                    string text = "Trial Expired, Buy from: www.TalleTro.example";
                    double val = (width < height) ? width : height;
                    // The font size is 50 at a shorter side of 1800 and scales with it. Example: a
                    // shorter side of 3600 gives 100.
                    double num = 50.0 * (val / 1800.0);
                    FormattedText formattedText = new FormattedText(text, System.Globalization.CultureInfo.InstalledUICulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Georgia"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal), num, new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)));
                    FormattedText formattedText2 = new FormattedText(text, System.Globalization.CultureInfo.InstalledUICulture, System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(new System.Windows.Media.FontFamily("Georgia"), System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal), num, new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255)));
                    // Columns fit the text width across the canvas, and rows fit one sixth as many
                    // text heights down it; both are at least 1. Example: width 2000 and text 500
                    // wide give 4 columns.
                    int num2 = (int)(width / formattedText.Width);
                    if (num2 < 1) {
                        num2 = 1;
                    }
                    int num3 = (int)(height / formattedText.Height);
                    num3 /= 6;
                    if (num3 < 1) {
                        num3 = 1;
                    }
                    bool flag = false;
                    for (int i = 0; i < num2; i++) {
                        for (int j = 0; j < num3; j++) {
                            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
                            using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                                // Cell origins are spaced evenly and shifted 10 units in from the
                                // top-left.
                                System.Windows.Point origin = new System.Windows.Point(10.0 + width / (double)num2 * (double)i, 10.0 + height / (double)num3 * (double)j);
                                if (flag) {
                                    drawingContext.DrawText(formattedText2, origin);
                                }
                                else {
                                    drawingContext.DrawText(formattedText, origin);
                                }
                            }
                            container.Children.Add(drawingVisual);
                            // The colour alternates between black and white for every text drawn,
                            // counted down each column in turn, so with an odd row count
                            // neighbouring columns start on different colours.
                            flag = !flag;
                        }
                    }
                }
                this.DrawWatermark(container, width, height, forExport);
            }
        }

        /// <summary>
        /// Draws the watermark bitmap in the bottom-right corner, 20 units in from both edges. Its
        /// width is the shorter canvas side divided by 3.5, and its height follows the bitmap's
        /// pixel aspect. Example: a 3500 by 2000 canvas and a 400 by 100 pixel bitmap give 571.4 by
        /// 142.9 at (2908.6, 1837.1).
        /// </summary>
        public void DrawWatermark(System.Windows.Media.ContainerVisual container, double width, double height, bool forExport) {
            System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/watermark.png"));
            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen()) {
                if (bitmapImage != null) {
                    double num = (width < height) ? width : height;
                    double num2 = num / 3.5;
                    double num3 = num2 * ((double)bitmapImage.PixelHeight * 1.0 / (double)bitmapImage.PixelWidth);
                    drawingContext.DrawImage(bitmapImage, new System.Windows.Rect(width - 20.0 - num2, height - 20.0 - num3, num2, num3));
                }
                else {
                    drawingContext.DrawRectangle(System.Windows.Media.Brushes.Black, null, new System.Windows.Rect(0.0, 0.0, width, height));
                }
            }
            container.Children.Add(drawingVisual);
        }

        /// <summary>
        /// Clears the selection, then swaps width and height when needed: 0 makes width at least
        /// height, and 1 makes height at least width. Square sizes and any other value leave the
        /// size unchanged.
        /// </summary>
        public virtual void ApplyOrientation(int orientation) {
            this.ClearSelection();
            if (orientation == 0) {
                if (this.MosaicHeight > this.MosaicWidth) {
                    int height = this.MosaicHeight;
                    this.MosaicHeight = this.MosaicWidth;
                    this.MosaicWidth = height;
                }
            }
            else {
                if (orientation == 1 && this.MosaicHeight < this.MosaicWidth) {
                    int height = this.MosaicHeight;
                    this.MosaicHeight = this.MosaicWidth;
                    this.MosaicWidth = height;
                }
            }
        }

        /// <summary>
        /// Clears the selection and applies a print size. With OrientationMatters, width and height
        /// are taken as given. Otherwise the current orientation is kept, and the larger side goes
        /// to whichever side is now larger, or to width when they are equal. Example: a current
        /// size of 2000 wide by 3000 high and a print size with sides 1800 and 1200 give width 1200
        /// and height 1800. Resolution is always copied.
        /// </summary>
        public virtual void ApplySizeSettings(PrintSize size) {
            this.ClearSelection();
            int larger = (size.HeightPixels > size.WidthPixels) ? size.HeightPixels : size.WidthPixels;
            int smaller = (size.HeightPixels > size.WidthPixels) ? size.WidthPixels : size.HeightPixels;
            if (size.OrientationMatters) {
                this.MosaicWidth = size.WidthPixels;
                this.MosaicHeight = size.HeightPixels;
            }
            else {
                if (this.MosaicHeight > this.MosaicWidth) {
                    this.MosaicHeight = larger;
                    this.MosaicWidth = smaller;
                }
                else {
                    this.MosaicHeight = smaller;
                    this.MosaicWidth = larger;
                }
            }
            this.Resolution = size.Resolution;
        }

        public abstract int GetCellCount();

        /// <summary>
        /// Adds crops, and names with their bitmaps. Crops use Dictionary.Add, so a name that
        /// already has a crop throws, and every name must be a key in images or the lookup throws.
        /// A name already in the list is appended again and its bitmap is replaced. The mosaic is
        /// reset only when at least one name was added.
        /// </summary>
        public void AddImages(ArrayList names, Dictionary<string, System.Windows.Media.Imaging.BitmapImage> images, Dictionary<string, ImageCropRegion> crops) {
            if (crops != null) {
                foreach (var current in crops) {
                    this.ImageCrops.Add(current.Key, current.Value);
                }
            }
            if (names != null && names.Count != 0) {
                foreach (string name in names) {
                    this.ImageNames.Add(name);
                    this.LoadedImages[name] = images[name];
                }
                this.ResetMosaic();
            }

        }

        /// <summary>
        /// Removes the images at the given indices of ImageNames. The caller's list is sorted in
        /// place and must hold boxed ints; if its largest index is out of range, nothing changes.
        /// The mosaic is reset only when some cell uses a removed image. Names are collected before
        /// any removal, so removing one does not shift the indices of the others.
        /// </summary>
        public void RemoveImages(ArrayList indices) {
            if (indices != null && indices.Count != 0 && this.ImageNames != null && this.ImageNames.Count > 0) {
                indices.Sort();
                if ((int)indices[0] >= this.ImageNames.Count) {
                    return;
                }
                if ((int)indices[indices.Count - 1] >= this.ImageNames.Count) {
                    return;
                }
                this.ClearSelection();
                ArrayList removed = new ArrayList();
                foreach (int index in indices) {
                    removed.Add(this.ImageNames[index]);
                }
                bool mustReset = false;
                foreach (KeyValuePair<int, PageSettings> current in this.MosaicCells) {
                    if (current.Value != null && !current.Value.HasNoPath() && removed.Contains(current.Value.PagePath)) {
                        mustReset = true;
                        break;
                    }
                }
                if (mustReset) {
                    this.ResetMosaic();
                }
                foreach (string key in removed) {
                    this.ImageNames.Remove(key);
                    this.LoadedImages.Remove(key);
                }
            }
        }

        /// <summary>
        /// Loads the bitmap through LoadBitmap and stores both path and bitmap only when that
        /// returns non-null; on failure the previous main image stays.
        /// </summary>
        public void SetBackgroundImage(string path) {
            System.Windows.Media.Imaging.BitmapImage bitmapImage = GeometryHelpers.LoadBitmap(path, false, 1000);
            if (bitmapImage != null) {
                this.BackgroundImagePath = path;
                this.BackgroundImage = bitmapImage;
            }
        }

        /// <summary>
        /// Appends a caption cloned from the last one, so it keeps the same style, or a default
        /// caption when there are none. The new caption is selected unless text is being edited.
        /// </summary>
        public void AddOverlayItem() {
            this.ClearSelection();
            if (this.OverlayItems.Count > 0) {
                CaptionSettings last = (CaptionSettings)this.OverlayItems[this.OverlayItems.Count - 1];
                this.OverlayItems.Add(last.Clone());
            }
            else {
                this.OverlayItems.Add(new CaptionSettings());
            }
            if (!this.IsEditingText) {
                this.SelectedItemIndex = this.OverlayItems.Count - 1;
            }
        }

        /// <summary>
        /// Appends a clone of the selected caption with " Copy" added to its text. As the last
        /// entry, it draws on top.
        /// </summary>
        public void DuplicateSelectedItem() {
            if (this.SelectedItemIndex >= 0) {
                CaptionSettings original = (CaptionSettings)this.OverlayItems[this.SelectedItemIndex];
                CaptionSettings copy = original.Clone();
                copy.Text = original.Text + " Copy";
                this.OverlayItems.Add(copy);
                if (!this.IsEditingText) {
                    this.SelectedItemIndex = this.OverlayItems.Count - 1;
                }
            }
        }

        /// <summary>
        /// Clears the selection before removal; captions after the removed one move down one index.
        /// </summary>
        public void RemoveSelectedItem() {
            if (this.SelectedItemIndex >= 0) {
                int index = this.SelectedItemIndex;
                this.ClearItemSelection();
                this.OverlayItems.RemoveAt(index);
            }
        }

        /// <summary>
        /// 0 to 3 map to left, centre, right and justify; any other value leaves the alignment
        /// unchanged.
        /// </summary>
        public void SetItemTextAlignment(int alignment) {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                if (alignment == 0) {
                    item.Alignment = System.Windows.TextAlignment.Left;
                }
                else {
                    if (alignment == 1) {
                        item.Alignment = System.Windows.TextAlignment.Center;
                    }
                    else {
                        if (alignment == 2) {
                            item.Alignment = System.Windows.TextAlignment.Right;
                        }
                        else {
                            if (alignment == 3) {
                                item.Alignment = System.Windows.TextAlignment.Justify;
                            }
                        }
                    }
                }
            }
        }

        public void SetItemColor(System.Windows.Media.Color color) {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.TextColor = color;
            }
        }

        public void SetItemFontSize(double value) {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.FontSize = value;
            }
        }

        public void SetItemBackgroundColor(System.Windows.Media.Color color) {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.BackgroundColor = color;
            }
        }

        public void SetItemBackgroundOpacity(double value) {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.BackgroundOpacity = value;
            }
        }

        /// <summary>
        /// Rotation is in radians, and each call adds one degree, pi/180.
        /// </summary>
        public void RotateItemClockwise() {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.Rotation += 0.017453292519943295;
            }
        }

        /// <summary>
        /// Subtracts one degree in radians.
        /// </summary>
        public void RotateItemCounterClockwise() {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.Rotation -= 0.017453292519943295;
            }
        }

        public void ResetItemRotation() {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.Rotation = 0.0;
            }
        }

        public void FitItemToCanvas() {
            CaptionSettings item = this.GetSelectedItem();
            if (item != null) {
                item.FitWidth(this.MosaicWidth, this.MosaicWidth, this.MosaicHeight);
            }
        }

        /// <summary>
        /// Resolves a press on the caption layer. If a caption is selected and one of its handles
        /// is hit, that handle becomes ActiveDragMode, the cursor shows the resize direction and
        /// the selection is kept. Otherwise a single click on a caption selects it and clears the
        /// cell selection, Ctrl-click on the caption that is already selected deselects it, and a
        /// click on no caption clears the caption selection. A press with a click count above 1 on
        /// a caption changes nothing.
        /// </summary>
        public void ProcessItemClick(PrimaryCanvas canvas, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e) {
            this.IsMovingItems = false;
            this.ActiveDragMode = DragMode.None;
            if (this.SelectedItemIndex >= 0) {
                CaptionSettings item = (CaptionSettings)this.OverlayItems[this.SelectedItemIndex];
                this.ActiveDragMode = item.GetHandleAt(point, width, height, this.MosaicWidth, this.MosaicHeight);
                if (this.ActiveDragMode != DragMode.None) {
                    canvas.Cursor = GeometryHelpers.CursorForDirection(item.GetResizeDirection());
                }
            }
            if (this.ActiveDragMode == DragMode.None) {
                int hitIndex = this.HitTestItem(point, width, height);
                if (hitIndex >= 0) {
                    if (e.ClickCount == 1) {
                        if (this.SelectedItemIndex == hitIndex && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))) {
                            this.ClearItemSelection();
                        }
                        else {
                            this.ClearItemSelection();
                            this.ClearCellSelection();
                            this.SelectedItemIndex = hitIndex;
                            canvas.Cursor = System.Windows.Input.Cursors.Hand;
                        }
                    }
                }
                else {
                    this.ClearItemSelection();
                }
            }
        }

        /// <summary>
        /// Handles one move on the caption layer. Snap state is reset first so stale guides are not
        /// drawn. With a handle grabbed, both mouse points are mapped through the inverse of the
        /// caption's transform, so the change is measured along the caption's own rotated axis, and
        /// it is added to MaxWidthRatio as a fraction of canvas width. Example: width 1000, the
        /// right handle and a local delta of 20 raise it by 0.02. Without a handle, the centre
        /// moves by the delta in canvas fractions and is then snapped.
        /// </summary>
        public void MoveSelectedItem(PrimaryCanvas canvas, System.Windows.Point point, double width, double height) {
            this.IsMovingItems = true;
            this.IsSnapped = false;
            this.SnapXCandidates = new ArrayList();
            this.SnapYCandidates = new ArrayList();
            if (this.SelectedItemIndex >= 0) {
                CaptionSettings item = (CaptionSettings)this.OverlayItems[this.SelectedItemIndex];
                if (this.ActiveDragMode != DragMode.None) {
                    System.Windows.Media.TransformGroup transformGroup = item.CreateTransform(width, height);
                    System.Windows.Point currentPoint = transformGroup.Inverse.Transform(this.CurrentMousePoint);
                    System.Windows.Point previousPoint = transformGroup.Inverse.Transform(this.PreviousMousePoint);
                    double localDeltaX = currentPoint.X - previousPoint.X;
                    item.MaxWidthRatio += (double)(((this.ActiveDragMode == DragMode.ScaleLeft) ? -1 : 1)) * localDeltaX / width;
                    // The width ratio is held at a minimum of 0.001.
                    if (item.MaxWidthRatio < 0.001) {
                        item.MaxWidthRatio = 0.001;
                        return;
                    }
                }
                else {
                    double deltaX = (this.CurrentMousePoint.X - this.PreviousMousePoint.X) / width;
                    double deltaY = (this.CurrentMousePoint.Y - this.PreviousMousePoint.Y) / height;
                    System.Windows.Point moved = new System.Windows.Point(item.Center.X + deltaX, item.Center.Y + deltaY);
                    item.Center = this.SnapPointToGuides(moved);
                }
            }
        }

        /// <summary>
        /// Snaps a proposed centre, in canvas fractions, to guides. The guides are the canvas
        /// centre 0.5 on both axes, every other caption's centre, and the left and right edges
        /// (centre plus or minus half MaxWidthRatio) of unrotated other captions; edges match only
        /// when the moving caption is unrotated too. Example: another caption at 0.3 with width 0.2
        /// has a left edge at 0.2; a moving caption of width 0.1 proposed at 0.252 has its left
        /// edge 0.002 away, so its centre becomes 0.25.
        /// </summary>
        public System.Windows.Point SnapPointToGuides(System.Windows.Point point) {
            CaptionSettings item = (CaptionSettings)this.OverlayItems[this.SelectedItemIndex];
            HashSet<double> centerXGuides = new HashSet<double>();
            centerXGuides.Add(0.5);
            HashSet<double> leftEdgeGuides = new HashSet<double>();
            HashSet<double> rightEdgeGuides = new HashSet<double>();
            HashSet<double> centerYGuides = new HashSet<double>();
            centerYGuides.Add(0.5);
            for (int i = 0; i < this.OverlayItems.Count; i++) {
                if (i != this.SelectedItemIndex) {
                    CaptionSettings other = (CaptionSettings)this.OverlayItems[i];
                    centerXGuides.Add(other.Center.X);
                    centerYGuides.Add(other.Center.Y);
                    if (other.Rotation == 0.0) {
                        leftEdgeGuides.Add(other.Center.X - other.MaxWidthRatio * 0.5);
                        rightEdgeGuides.Add(other.Center.X + other.MaxWidthRatio * 0.5);
                    }
                }
            }
            this.IsSnapped = false;
            this.SnapXCandidates = new ArrayList();
            this.SnapYCandidates = new ArrayList();
            // Out-of-range marker meaning no guide matched on that axis, so the point keeps its
            // proposed coordinate there.
            double snappedX = -9.999999E+06;
            double snappedY = -9.999999E+06;
            // Every matching guide is recorded for drawing. When several match, the last one
            // checked sets the position, and right edges are checked after left edges and centres.
            foreach (double guide in centerXGuides) {
                if (Math.Abs(guide - point.X) < SnapTolerance) {
                    this.IsSnapped = true;
                    snappedX = guide;
                    this.SnapXCandidates.Add(guide);
                }
            }
            foreach (double guide in leftEdgeGuides) {
                if (item.Rotation == 0.0 && Math.Abs(guide - (point.X - item.MaxWidthRatio * 0.5)) < SnapTolerance) {
                    this.IsSnapped = true;
                    snappedX = guide + item.MaxWidthRatio * 0.5;
                    this.SnapXCandidates.Add(guide);
                }
            }
            foreach (double guide in rightEdgeGuides) {
                if (item.Rotation == 0.0 && Math.Abs(guide - (point.X + item.MaxWidthRatio * 0.5)) < SnapTolerance) {
                    this.IsSnapped = true;
                    snappedX = guide - item.MaxWidthRatio * 0.5;
                    this.SnapXCandidates.Add(guide);
                }
            }
            // Vertical snapping uses centres only.
            foreach (double guide in centerYGuides) {
                if (Math.Abs(guide - point.Y) < SnapTolerance) {
                    this.IsSnapped = true;
                    snappedY = guide;
                    this.SnapYCandidates.Add(guide);
                }
            }
            if (this.IsSnapped) {
                if (snappedX != -9.999999E+06) {
                    point.X = snappedX;
                }
                if (snappedY != -9.999999E+06) {
                    point.Y = snappedY;
                }
            }
            return point;
        }

        /// <summary>
        /// Ends a caption interaction. It clears movement and snap state so DrawOverlayItems stops
        /// drawing guides, restores the arrow cursor when a caption is selected, and releases the
        /// handle.
        /// </summary>
        public void EndItemDrag(PrimaryCanvas canvas, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e) {
            this.IsMovingItems = false;
            this.IsSnapped = false;
            this.SnapXCandidates = new ArrayList();
            this.SnapYCandidates = new ArrayList();
            if (this.SelectedItemIndex >= 0) {
                canvas.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            this.ActiveDragMode = DragMode.None;
        }

        /// <summary>
        /// Draws a 12 by 12 white square with a black outline, centred on point.
        /// </summary>
        public void DrawHandle(System.Windows.Point point, System.Windows.Media.DrawingContext drawingContext) {
            System.Windows.Rect rect = new System.Windows.Rect(point.X - 6.0, point.Y - 6.0, 12.0, 12.0);
            drawingContext.DrawRectangle(System.Windows.Media.Brushes.White, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Black, 2.0), rect);
        }

        /// <summary>
        /// Draws each caption as a background box visual and a text visual that share the caption's
        /// transform. The box is added first so the text sits on top, and later captions cover
        /// earlier ones. On screen the selected caption gets a grey outline and, unless it is being
        /// dragged whole, resize handles at the middle of its left and right sides; while any
        /// caption moves, the others get dashed outlines. Snap guides are added last.
        /// </summary>
        public void DrawOverlayItems(System.Windows.Media.ContainerVisual container, double width, double height, bool forExport) {
            if (this.OverlayItems.Count <= 0) {
                return;
            }
            for (int i = 0; i < this.OverlayItems.Count; i++) {
                CaptionSettings item = (CaptionSettings)this.OverlayItems[i];
                // Bounds in canvas units before the caption's transform, which then places and
                // rotates them.
                System.Windows.Rect rect = item.GetBounds(width, this.MosaicWidth, this.MosaicHeight, forExport);
                System.Windows.Media.TransformGroup transform = item.CreateTransform(width, height);
                // The box is grown on every side by 5% of the mean of its width and height.
                // Example: 400 by 100 bounds grow by 12.5 on each side.
                System.Windows.Rect boxRect = GeometryHelpers.InsetRect(rect, -(rect.Width + rect.Height) * 0.5 * 0.05, -(rect.Width + rect.Height) * 0.5 * 0.05);
                System.Windows.Media.DrawingVisual textVisual = new System.Windows.Media.DrawingVisual();
                System.Windows.Media.DrawingVisual boxVisual = new System.Windows.Media.DrawingVisual();
                using (System.Windows.Media.DrawingContext boxContext = boxVisual.RenderOpen()) {
                    using (System.Windows.Media.DrawingContext textContext = textVisual.RenderOpen()) {
                        textContext.PushTransform(transform);
                        boxContext.PushTransform(transform);
                        FormattedText formattedText = item.CreateFormattedText(width, this.MosaicWidth, this.MosaicHeight);
                        textContext.DrawText(formattedText, new Point(rect.X, rect.Y));
                        boxContext.DrawRectangle(new SolidColorBrush(item.BackgroundColor), null, boxRect);
                        Rect paddedRect = item.GetPaddedBounds(rect);
                        if (!forExport && this.SelectedItemIndex == i) {
                            textContext.DrawRectangle(null, new System.Windows.Media.Pen(System.Windows.Media.Brushes.DarkGray, 2.5), paddedRect);
                            if (!(this.SelectedItemIndex < 0 || forExport || (this.IsMovingItems && this.ActiveDragMode == DragMode.None))) {
                                double rightX = (paddedRect.X < paddedRect.X + paddedRect.Width) ? (paddedRect.X + paddedRect.Width) : paddedRect.X;
                                double leftX = (paddedRect.X > paddedRect.X + paddedRect.Width) ? (paddedRect.X + paddedRect.Width) : paddedRect.X;
                                double y = paddedRect.Y + paddedRect.Height / 2.0;
                                this.DrawHandle(new System.Windows.Point(rightX, y), textContext);
                                this.DrawHandle(new System.Windows.Point(leftX, y), textContext);
                            }
                        }
                        else {
                            if (this.IsMovingItems && !forExport) {
                                System.Windows.Media.Pen pen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 1.0) {
                                    DashStyle = System.Windows.Media.DashStyles.Dash
                                };
                                textContext.DrawRectangle(null, pen, paddedRect);
                            }
                        }
                    }
                }
                if (item.ShowDropShadow) {
                    System.Windows.Media.Effects.DropShadowEffect textShadow = new System.Windows.Media.Effects.DropShadowEffect();
                    // Shadow sizes scale with width over 2400. Example: width 2400, blur 1 and
                    // offsets (1, 1) give blur radius 30, depth about 42.4 and a direction of 45
                    // degrees.
                    textShadow.BlurRadius = 30.0 * (width / 2400.0) * item.ShadowBlur;
                    textShadow.Opacity = 0.7;
                    double shadowX = 30.0 * item.ShadowOffsetX * (width * 1.0 / 2400.0);
                    double shadowY = 30.0 * item.ShadowOffsetY * (width * 1.0 / 2400.0);
                    textShadow.Direction = Math.Atan2(shadowY, shadowX) * 180.0 / Math.PI;
                    textShadow.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);
                    // Exports render the shadow for quality, and the screen renders it for speed.
                    if (forExport) {
                        textShadow.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;
                    }
                    else {
                        textShadow.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
                    }
                    textVisual.Effect = textShadow;
                    // The box gets its own shadow with the same values.
                    System.Windows.Media.Effects.DropShadowEffect boxShadow = new System.Windows.Media.Effects.DropShadowEffect();
                    boxShadow.BlurRadius = 30.0 * (width / 2400.0) * item.ShadowBlur;
                    boxShadow.Opacity = 0.7;
                    double boxShadowX = item.ShadowOffsetX * (width / 2400.0) * 30.0;
                    double boxShadowY = item.ShadowOffsetY * (width / 2400.0) * 30.0;
                    boxShadow.Direction = Math.Atan2(boxShadowY, boxShadowX) * 180.0 / Math.PI;
                    boxShadow.ShadowDepth = Math.Sqrt(boxShadowX * boxShadowX + boxShadowY * boxShadowY);
                    if (forExport) {
                        boxShadow.RenderingBias = System.Windows.Media.Effects.RenderingBias.Quality;
                    }
                    else {
                        boxShadow.RenderingBias = System.Windows.Media.Effects.RenderingBias.Performance;
                    }
                    boxVisual.Effect = boxShadow;
                }
                // BackgroundOpacity applies to the box only; the text stays fully opaque.
                boxVisual.Opacity = item.BackgroundOpacity;
                container.Children.Add(boxVisual);
                container.Children.Add(textVisual);
            }
            // Guides are full-length lines at each matched fraction, reaching 5 units past both
            // edges.
            if (this.IsMovingItems && this.IsSnapped && !forExport) {
                System.Windows.Media.DrawingVisual guideVisual = new System.Windows.Media.DrawingVisual();
                using (System.Windows.Media.DrawingContext guideContext = guideVisual.RenderOpen()) {
                    System.Windows.Media.Pen guidePen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Yellow, 1.5);
                    if (this.SnapXCandidates != null) {
                        foreach (double guideX in this.SnapXCandidates) {
                            guideContext.DrawLine(guidePen, new System.Windows.Point(width * guideX, -5.0), new System.Windows.Point(width * guideX, height + 5.0));
                        }
                    }
                    if (this.SnapYCandidates != null) {
                        foreach (double guideY in this.SnapYCandidates) {
                            guideContext.DrawLine(guidePen, new System.Windows.Point(-5.0, height * guideY), new System.Windows.Point(width + 5.0, height * guideY));
                        }
                    }
                }
                container.Children.Add(guideVisual);
            }
        }

        public bool HasSelection() {
            return this.SelectedCellIndex >= 0 || this.SelectedItemIndex >= 0;
        }

        public bool HasCellSelected() {
            return this.SelectedCellIndex >= 0;
        }

        public bool HasItemSelected() {
            return this.SelectedItemIndex >= 0;
        }

        /// <summary>
        /// Returns null when no caption is selected, which makes the caption setters do nothing.
        /// </summary>
        public CaptionSettings GetSelectedItem() {
            CaptionSettings result;
            if (this.SelectedItemIndex == -1) {
                result = null;
            }
            else {
                result = (CaptionSettings)this.OverlayItems[this.SelectedItemIndex];
            }
            return result;
        }

        /// <summary>
        /// True only for the "grid" or "hexagon" layout with a cell selected. LayoutType must be
        /// non-null.
        /// </summary>
        public bool IsSelectableLayout() {
            return (this.LayoutType.Equals("grid") || this.LayoutType.Equals("hexagon")) && this.SelectedCellIndex >= 0;
        }

        /// <summary>
        /// Subclass press handler. HandleMouseDown reaches it when no caption took the press, or
        /// during text editing.
        /// </summary>
        public abstract void OnMouseDown(PrimaryCanvas canvas, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e);

        /// <summary>
        /// Called on every mouse move routed to the cell layer, not only at the start of a drag.
        /// </summary>
        public abstract void BeginDrag(PrimaryCanvas canvas, System.Windows.Point point, double width, double height);

        /// <summary>
        /// Subclass release handler, reached from HandleMouseUp.
        /// </summary>
        public abstract void OnMouseUp(PrimaryCanvas canvas, System.Windows.Point point, double width, double height, System.Windows.Input.MouseButtonEventArgs e);

        /// <summary>
        /// DrawMosaic calls this after the background and before the main image overlay.
        /// </summary>
        public abstract void DrawTiles(System.Windows.Media.ContainerVisual container, double width, double height, double offsetX, double offsetY, bool forExport, BackgroundWorker worker, double scaleX, double scaleY);

        public abstract string ExportArrangement();

        public abstract void OpenPreview();

        public abstract void SetSelectedTileCrop(double value, ImageCropRegion crop);
    }
}
