/*
 * Fills ExtraProperties with one FileEntry for each Layers string that fails a check against
 * ExtraProperties, and is meant to run on a BackgroundWorker. Each such string names an image,
 * which is loaded, copied into a RenderTargetBitmap and read out as raw bytes. Those bytes, two
 * values taken from the rendered bitmap and an optional Viewport looked up in NamedItems go to
 * ComputeQuadrantSums. Progress is reported through Thicket.Invoke after every index.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace App.Imaging
{
    partial class LabelLayer : ClampedRange
    {
        /// <summary>
        /// Worker method that loads each layer image, computes its quadrant sums and reports progress
        /// </summary>
        /// <param name="worker"></param>
        private void RenderThumbnails (BackgroundWorker worker)
        {
            // ExtraProperties is replaced before the loop, so the check inside the loop runs
            // against this new object and not one left from an earlier run.
            ExtraProperties = StaticHolder087.c1e2335350c6377d02a94d53c8e8c9c13();
            // The start index and step are read from stored values, and the bound is evaluated
            // again on each pass.
            for (int index = PackedDataReader.ReadInt32(10428); index < StaticHolder009.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers); index += PackedDataReader.ReadInt32(10468))
            {
                if (!SingletonHolder052.cb7165ea8d6e2d44b82f0e32b5e976cf5(ExtraProperties,
                    (String)SelfHolder024.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers, index)))
                {

                    BitmapImage bitmap = LoadBitmap(
                        (String)SelfHolder024.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers, index),
                        PackedDataReader.ReadInt32(10432) != 0, 
                        PackedDataReader.ReadInt32(10436));
                    RenderTargetBitmap rendered = DrawingHelper.RenderCopy(bitmap);
                    byte[] pixels = DrawingHelper.GetPixelBytes(rendered);
                    // Stays null when NamedItems has no match, and null is then handed to
                    // ComputeQuadrantSums.
                    Viewport viewport = null;
                    if (InstanceHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(NamedItems, (String)SelfHolder024.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers, index)))
                    {
                        viewport = SingletonHolder074.cb7165ea8d6e2d44b82f0e32b5e976cf5(NamedItems, (String)SelfHolder024.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers, index));
                    }
                    FileEntry entry = ComputeQuadrantSums(pixels, null, PackedDataReader.ReadInt32(10440) != 0,
                        ResolverHolder.cb7165ea8d6e2d44b82f0e32b5e976cf5(rendered), InstanceHolder116.cb7165ea8d6e2d44b82f0e32b5e976cf5(rendered), viewport);

                    // A null result stores nothing for this string.
                    if (entry != null)
                    {
                        StaticHolder065.cb7165ea8d6e2d44b82f0e32b5e976cf5(ExtraProperties, (String)SelfHolder024.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers, index), entry);
                    }
                   
                }
                // Runs for every index, including skipped ones. The index is multiplied as a
                // double before dividing by the count, so the ratio is not truncated. For example,
                // index 3 of 4 gives 0.75 times the last stored double, which is then scaled,
                // offset and cast to int.
                Thicket.Invoke(worker, (int)SelfHolder059.Invoke(PackedDataReader.ReadDouble(10444) + PackedDataReader.ReadDouble(10452) * (PackedDataReader.ReadDouble(10460) * index / StaticHolder009.cb7165ea8d6e2d44b82f0e32b5e976cf5(Layers))));
            }
        }
    }
}
