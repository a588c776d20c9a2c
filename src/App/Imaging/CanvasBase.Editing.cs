using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

using System.Windows.Ink;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows.Media.TextFormatting;


namespace App.Imaging
{
    abstract partial class CanvasBase
    {
        // render the background into the container
        public void RenderPage(ContainerVisual container, double mosaicWidth, double mosaicHeight, bool renderBG)
        {

            // The background is drawn into its own visual and added to the container, so it sits
            // behind anything the container gains later.
            BitmapImage bg = ImageNames.loadBGImage(ImageNames.bgImageName(PackedStringReader.ReadString(27432)));
            DrawingVisual backgroundDV = new DrawingVisual();
            DrawingContext backgroundDC = backgroundDV.RenderOpen();

            try
            {
                if (bg != null)
                {
                    // Sizing from the smaller side keeps the picture in proportion on both wide
                    // and tall mosaics.
                    double minDim = mosaicWidth < mosaicHeight ? mosaicWidth : mosaicHeight;
                    double bgDim = minDim / PackedDataReader.ReadDouble(12904);
                    // Height follows the picture's own aspect ratio, so a picture twice as tall as
                    // it is wide gets twice the width.
                    double adjustedHeight = bgDim * ((double)bg.PixelHeight * PackedDataReader.ReadDouble(12912) / (double)bg.PixelWidth);
                    // Both offsets are taken from the right and bottom edges, so the picture stays
                    // anchored to the lower right corner.
                    backgroundDC.DrawImage(bg, new Rect(mosaicWidth - PackedDataReader.ReadDouble(12920) - bgDim, mosaicHeight - PackedDataReader.ReadDouble(12928) - adjustedHeight, bgDim, adjustedHeight));
                }
                else backgroundDC.DrawRectangle(MainWindow.MOSAIC_BG_COLOUR, null, new Rect(PackedDataReader.ReadDouble(12936), PackedDataReader.ReadDouble(12944), mosaicWidth, mosaicHeight));
            } finally { backgroundDC.Close(); }

            container.Children.Add(backgroundDV);
        }


        /// <summary>
        /// Mode 0 leaves MosaicHeight no greater than MosaicWidth, and mode 1 leaves it no
        /// smaller. Other values only reload the view settings.
        /// </summary>
        public virtual void SetRangeMode(int mode)
        {
            LoadViewSettings();
            if (mode == 0)
            {
                if (MosaicHeight > MosaicWidth)
                {
                    long temp = MosaicHeight;
                    MosaicHeight = MosaicWidth;
                    MosaicWidth = temp;
                }
            }
            else if (mode == 1)
            {
                if (MosaicHeight < MosaicWidth)
                {
                    long temp = MosaicHeight;
                    MosaicHeight = MosaicWidth;
                    MosaicWidth = temp;
                }
            }
        }


        public virtual void ApplyRange(PriceTier tier)
        {
            LoadViewSettings();
            // Percent tiers are copied as they are, with no reordering.
            if (tier.isPercent)
            {
                MosaicWidth = tier.MinAmount;
                MosaicHeight = tier.MaxAmount;
            }
            else if (MosaicHeight > MosaicWidth)
            {
                MosaicHeight = tier.MaxAmount > tier.MinAmount ? tier.MaxAmount : tier.MinAmount;
                MosaicWidth = tier.MaxAmount > tier.MinAmount ? tier.MinAmount : tier.MaxAmount;
            }
            else
            {
                MosaicHeight = tier.MaxAmount > tier.MinAmount ? tier.MinAmount : tier.MaxAmount;
                MosaicWidth = tier.MaxAmount > tier.MinAmount ? tier.MaxAmount : tier.MinAmount;
            }
            // Generation is taken from the tier whichever branch ran.
            Generation = tier.quantity;
        }


        public void ReloadCaches(ArrayList names, Dictionary<string, BitmapImage> images, Dictionary<string, Viewport> viewports)
        {
            // Viewports are merged even when no names follow, and they overwrite entries with the
            // same key.
            if (viewports != null)
            {
                foreach (KeyValuePair<string, Viewport> pair in viewports)
                {
                    NamedItems[pair.Key] = pair.Value;
                }
            }

            if (names == null || names.Count == 0)
            {
                return;
            }

            foreach (string name in names)
            {
                Layers.Add(name);
                // Every name needs an entry in images, because the dictionary indexer throws on a
                // missing key.
                ImageCache[name] = images[name];
            }
            SaveState();
        }


        public void UpdatePageWindow(ArrayList pages)
        {
            if (pages == null || pages.Count == 0 || Layers == null || Layers.Count <= 0)
            {
                return;
            }

            // This sorts the caller's list in place. After sorting, checking only the first and
            // last index covers the upper bound of every entry.
            pages.Sort();
            if ((int)pages[0] >= Layers.Count)
            {
                return;
            }
            if ((int)pages[pages.Count - 1] >= Layers.Count)
            {
                return;
            }

            LoadViewSettings();
            ArrayList removedNames = new ArrayList();
            // Names are collected first because removing by index would shift the later indexes.
            foreach (int idx in pages)
            {
                removedNames.Add(Layers[idx]);
            }

            bool changed = false;
            foreach (KeyValuePair<int, CalibrationState> pair in ElementsById)
            {
                if (pair.Value != null && !pair.Value.HasValidName() && removedNames.Contains(pair.Value.Name))
                {
                    changed = true;
                    break;
                }
            }
            // State is saved before the layers go, and only when an element without a valid name
            // still refers to a removed layer.
            if (changed)
            {
                SaveState();
            }

            foreach (string name in removedNames)
            {
                Layers.Remove(name);
                ImageCache.Remove(name);
            }
        }


        public void LoadPage(string path)
        {
            BitmapImage image = DrawingHelper.LoadImage(path, PackedDataReader.ReadInt32(12976) != 0, PackedDataReader.ReadInt32(12980));
            // A failed load leaves the current path and image unchanged.
            if (image != null)
            {
                ImagePath = path;
                CurrentImage = image;
            }
        }


        public void AppendTile()
        {
            LoadViewSettings();
            if (Items.Count > 0)
            {
                // Cloning the last tile lets a new tile inherit its style, and an empty list gets
                // a default tile.
                RenderItem last = (RenderItem)Items[Items.Count - 1];
                Items.Add(last.Clone());
            }
            else
            {
                Items.Add(new RenderItem());
            }
            // While IsLocked2 is set, the selection stays where it was.
            if (!IsLocked2)
            {
                CurrentIndex = Items.Count - 1;
            }
        }


        public void ReplaceCurrentTile()
        {
            if (CurrentIndex >= 0)
            {
                int idx = CurrentIndex;
                RenderItem current = (RenderItem)Items[idx];
                RenderItem copy = current.Clone();
                // The copy is appended with a suffixed name, and the current tile stays in place.
                copy.Name = current.Name + PackedStringReader.ReadString(27519);
                Items.Add(copy);
                if (!IsLocked2)
                {
                    CurrentIndex = Items.Count - 1;
                }
            }
        }


        public void RemoveCurrentTile()
        {
            if (CurrentIndex >= 0)
            {
                int idx = CurrentIndex;
                LoadOffsetY();
                Items.RemoveAt(idx);
            }
        }


        public void SetAlignment(int alignment)
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                // Values outside 0 to 3 leave the alignment unchanged.
                if (alignment == 0)
                {
                    item.Alignment = TextAlignment.Left;
                }
                else if (alignment == 1)
                {
                    item.Alignment = TextAlignment.Center;
                }
                else if (alignment == 2)
                {
                    item.Alignment = TextAlignment.Right;
                }
                else if (alignment == 3)
                {
                    item.Alignment = TextAlignment.Justify;
                }
            }
        }


        public void SetForeground(Color colour)
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.Foreground = colour;
            }
        }


        public void SetFontSize(double fontSize)
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.FontSize = fontSize;
            }
        }


        public void SetBackground(Color colour)
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.Background = colour;
            }
        }


        public void SetLineHeight(double lineHeight)
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.LineHeight = lineHeight;
            }
        }


        public void AddClickHandler()
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.ZIndex += PackedDataReader.ReadDouble(13036);
            }
        }


        public void RemoveClickHandler()
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.ZIndex -= PackedDataReader.ReadDouble(13044);
            }
        }


        public void ClearClickHandler()
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                item.ZIndex = PackedDataReader.ReadDouble(13052);
            }
        }


        public void ApplyPadding()
        {
            RenderItem item = GetCurrentItem();
            if (item != null)
            {
                // MosaicWidth is passed as both the first and second argument.
                item.SetRange(MosaicWidth, MosaicWidth, MosaicHeight);
            }
        }
    }
}
