/*
 * Saves the collage by rendering it in horizontal strips and joining them into one JPEG file, and
 * handles the window's commands, save progress and closing. For each strip, SavePages renders the
 * strip to a bitmap and encodes it to an in-memory JPEG with WPF. It then decodes that JPEG with
 * LibJpeg's classic decompressor and feeds its scanlines into a single compressor that writes to
 * the output file. The compressor is configured once, from the first decoded header that matches a
 * set row index. The print, close, help, undo, redo and closing handlers gate or forward work to
 * other members of the window.
 */
using BitMiracle.LibJpeg;
using BitMiracle.LibJpeg.Classic;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
namespace App.Imaging
{
	public partial class MainWindow2 : Window, IComponentConnector
	{
		/// <summary>
		/// Returns a packed boolean for success or failure. On failure, the exception is turned
		/// into this.detail. worker may be null, in which case no progress is reported.
		/// </summary>
		private bool SavePages(long width, long height, long dpi, string fileName, double quality, BackgroundWorker worker)
		{
			long tmpImgHeight = height;
			// When the collage holds more distinct values than a threshold, the strip height is
			// capped at a fraction of the full height plus an offset.
			if (this.collage.CountDistinctValues() > PackedDataReader.ReadInt32(3692))
			{
				tmpImgHeight = height / PackedDataReader.ReadInt32(3696) + PackedDataReader.ReadInt32(3700);
			}
			long tileHeight = height;
			// For large images, the strip height is grown step by step until one strip's row count
			// times width passes a bound, then trimmed back once. This keeps each strip's pixel
			// count near that bound whatever the width.
			if (width * height > PackedDataReader.ReadInt32(3704))
			{
				tileHeight = PackedDataReader.ReadInt32(3708);
				while (tileHeight * width <= PackedDataReader.ReadInt32(3716))
				{
					tileHeight += PackedDataReader.ReadInt32(3712);
				}
				tileHeight -= PackedDataReader.ReadInt32(3720);
			}
			// Each strip uses the smaller of the two limits, so either cap can win.
			long actualRowsPerTile = (tmpImgHeight < tileHeight) ? tmpImgHeight : tileHeight;
			// The strip count is the number of whole strips plus an extra one chosen by whether
			// the leftover rows pass a threshold.
			long numTiles = height / actualRowsPerTile + ((height % actualRowsPerTile > PackedDataReader.ReadInt32(3724)) ? PackedDataReader.ReadInt32(3732) : PackedDataReader.ReadInt32(3728));
			// The quality is scaled and clamped into a fixed range. The clamped value is logged
			// for each strip and handed to the compressor in the one-time setup block.
			int saveProgressInd = (int)(quality * PackedDataReader.ReadDouble(3736));
			if (saveProgressInd < PackedDataReader.ReadInt32(3744))
			{
				saveProgressInd = PackedDataReader.ReadInt32(3748);
			}
			else if (saveProgressInd > PackedDataReader.ReadInt32(3752))
			{
				saveProgressInd = PackedDataReader.ReadInt32(3756);
			}
			string erMsg = StaticHolder140.Call().ToString();
			// Declared outside the try block so the finally block can dispose the file stream
			// after success, after an exception, or when it was never opened.
			FileStream filestream = null;
			try
			{
				jpeg_error_mgr err = Crater.Call();
				jpeg_compress_struct compress = SingletonHolder025.Call(err);
				// The width and height are cast to int for the compressor, so values above
				// int.MaxValue would wrap.
				filestream = Envelope.Call(fileName, (FileMode)PackedDataReader.ReadInt32(3760));
				Tundra.Invoke(compress, filestream);
				SelfHolder107.Invoke(compress, (int)width);
				Nimbus.Invoke(compress, (int)height);
				// The share of the progress range given to each strip is a fixed span divided by
				// numTiles.
				double saveProgressFactor = PackedDataReader.ReadDouble(3764) * (PackedDataReader.ReadDouble(3772) / numTiles);
				int rowInd = PackedDataReader.ReadInt32(3780);
				// The inclusive bound means the loop runs for each value of rowInd up to numTiles.
				while (rowInd <= numTiles)
				{
					DrawingHelper.EnsureLoaded();
					// The start of this strip's progress range. The later reports add fractions of
					// saveProgressFactor to it.
					int saveProgressCur = (int)(PackedDataReader.ReadDouble(3784) + (rowInd - PackedDataReader.ReadDouble(3792)) * saveProgressFactor);
					// The strip's top row is (rowInd minus an offset) times actualRowsPerTile, and
					// its height is actualRowsPerTile. The worker and the progress sub-range let
					// rendering report its own progress.
					RenderTargetBitmap renderTarg = this.RenderVisualToBitmap(width, height, (rowInd - PackedDataReader.ReadInt32(3800)) * actualRowsPerTile, actualRowsPerTile, worker, saveProgressCur, saveProgressFactor * PackedDataReader.ReadDouble(3804));
					Nettle.Invoke(renderTarg);
					DrawingHelper.EnsureLoaded();
					// WPF encodes the rendered strip to JPEG with a color context list on the
					// frame, writing it into a memory stream that LibJpeg decodes next.
					JpegBitmapEncoder encoder = GeneratorHolder.Call();
					StaticHolder121.Invoke(encoder, PackedDataReader.ReadInt32(3812));
					ColorContext tmcc = SingletonHolder051.Call(StaticHolder078.Call());
					List<ColorContext> cxs = SelfHolder026.Call();
					SingletonHolder123.Invoke(cxs, tmcc);
					BitmapFrame bmpframe = ResponseHolder.Call(renderTarg, null, null, StaticHolder022.Call(cxs));
					SingletonHolder008.Invoke(SelfHolder089.Invoke(encoder), bmpframe);
					MemoryStream imgStream = GuardHolder.Call();
					InstanceHolder74.Invoke(encoder, imgStream);
					// Moves the memory stream's position before the decoder reads it. The encoder
					// leaves the position at the end of the written data.
					SingletonHolder010.Invoke(imgStream, PackedDataReader.ReadInt32(3816), (SeekOrigin)PackedDataReader.ReadInt32(3820));
					DrawingHelper.LogMessage(Mallet.Call(PackedStringReader.ReadString(15335), rowInd));
					// The reference to the rendered bitmap is dropped before decoding, so it isn't
					// held through the rest of the strip.
					renderTarg = null;
					DrawingHelper.EnsureLoaded();
					if (worker != null)
					{
						Thicket.Invoke(worker, (int)(saveProgressCur + saveProgressFactor * PackedDataReader.ReadDouble(3824)));
					}
					jpeg_error_mgr oErr = Crater.Call();
					jpeg_decompress_struct outdecompress = InstanceHolder112.Call(oErr);
					SelfHolder002.Invoke(outdecompress, imgStream);
					// Reads the strip's JPEG header. Its values feed the log line, the row buffer
					// size and the compressor setup.
					ReadResult rslt = StaticHolder029.Invoke(outdecompress, PackedDataReader.ReadInt32(3832) != 0);
					bool flag = Laurel.Invoke(outdecompress);
					object[] headerInfo = new object[PackedDataReader.ReadInt32(3836)];
					headerInfo[PackedDataReader.ReadInt32(3840)] = PackedStringReader.ReadString(15408);
					headerInfo[PackedDataReader.ReadInt32(3844)] = SingletonHolder130.Invoke(outdecompress);
					headerInfo[PackedDataReader.ReadInt32(3848)] = PackedStringReader.ReadString(15469);
					headerInfo[PackedDataReader.ReadInt32(3852)] = Vault.Invoke(outdecompress);
					headerInfo[PackedDataReader.ReadInt32(3856)] = PackedStringReader.ReadString(15534);
					headerInfo[PackedDataReader.ReadInt32(3860)] = DiagnosticsHolder.Invoke(outdecompress);
					DrawingHelper.LogMessage(SelfHolder006.Call(headerInfo));
					DrawingHelper.LogMessage(Mallet.Call(PackedStringReader.ReadString(15607), saveProgressInd));
					if ((int)Vantage.Invoke(outdecompress) == PackedDataReader.ReadInt32(3864))
					{
						DrawingHelper.LogMessage(PackedStringReader.ReadString(15624));
					}
					// The byte size of one scanline is the product of two header values. It sizes
					// the single row buffer below.
					int totRowSize = SingletonHolder130.Invoke(outdecompress) * DiagnosticsHolder.Invoke(outdecompress);
					// This block runs only when rowInd equals one set value. It copies decoded
					// header values into the compressor with the clamped quality, a density unit
					// and dpi. Later strips must match that format, since their rows go into the
					// same compressor.
					if (rowInd == PackedDataReader.ReadInt32(3868))
					{
						Upland.Invoke(compress, DiagnosticsHolder.Invoke(outdecompress));
						StaticHolder050.Invoke(compress, Vantage.Invoke(outdecompress));
						ThrottleHolder.Invoke(compress);
						InstanceHolder11.Invoke(compress, saveProgressInd, PackedDataReader.ReadInt32(3872) != 0);
						StaticHolder032.Invoke(compress, (DensityUnit)PackedDataReader.ReadInt32(3876));
						// dpi is a long cast to short, so values above 32767 wrap.
						InstanceHolder34.Invoke(compress, (short)dpi);
						Ironbar.Invoke(compress, (short)dpi);
						StaticHolder081.Invoke(compress, PackedDataReader.ReadInt32(3880) != 0);
						Valley.Invoke(compress, PackedDataReader.ReadInt32(3884) != 0);
					}
					DrawingHelper.EnsureLoaded();
					if (worker != null)
					{
						Thicket.Invoke(worker, (int)(saveProgressCur + saveProgressFactor * PackedDataReader.ReadDouble(3888)));
					}
					// One row buffer is reused for every scanline. Each pass reads a batch of rows
					// from the decoder and writes the buffer into the compressor, until the
					// decoder's scanline counter reaches the header's row total.
					byte[][] buffer = new byte[PackedDataReader.ReadInt32(3896)][];
					buffer[PackedDataReader.ReadInt32(3900)] = new byte[totRowSize];
					while (SingletonHolder037.Invoke(outdecompress) < Vault.Invoke(outdecompress))
					{
						int rowsIn = Undergrowth.Invoke(outdecompress, buffer, PackedDataReader.ReadInt32(3904));
						int rowsOut = InstanceHolder123.Invoke(compress, buffer, PackedDataReader.ReadInt32(3908));
					}
					SelfHolder028.Invoke(filestream);
					// The per-strip decoder and memory stream are finished here, and the reference
					// is cleared before the next strip.
					SelfHolder091.Invoke(outdecompress);
					InstanceHolder70.Invoke(outdecompress);
					InstanceHolder10.Invoke(imgStream);
					imgStream = null;
					if (worker != null)
					{
						Thicket.Invoke(worker, (int)(saveProgressCur + saveProgressFactor * PackedDataReader.ReadDouble(3912)));
					}
					SelfHolder028.Invoke(filestream);
					rowInd += PackedDataReader.ReadInt32(3920);
				}
				DrawingHelper.EnsureLoaded();
				// After the last strip, the compressor is finished and the file stream is handed
				// on, before the saved file name is logged.
				InstanceHolder85.Invoke(compress);
				InstanceHolder70.Invoke(compress);
				InstanceHolder10.Invoke(filestream);
				DrawingHelper.LogMessage(StreamHolder.Call(PackedStringReader.ReadString(15705), fileName));
			}
			catch (Exception ex)
			{
				this.detail = StaticHolder088.Invoke(ex);
				return PackedDataReader.ReadInt32(3924) != 0;
			}
			finally
			{
				if (filestream != null)
				{
					filestream.Dispose();
				}
			}
			return PackedDataReader.ReadInt32(3928) != 0;
		}

		/// <summary>
		/// Shows the progress value taken from the event, placed between two fixed strings.
		/// </summary>
		private void SaveWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			SingletonHolder022.Invoke(this.progressLabel, InstanceHolder43.Call(PackedStringReader.ReadString(15746), SelfHolder073.Invoke(e), PackedStringReader.ReadString(15767)));
		}

		/// <summary>
		/// Returns a packed boolean. PrintCmdExecuted stops when this is false. When either mosaic
		/// dimension exceeds the available value, it builds a message, shows a message box, and on
		/// one answer starts a process.
		/// </summary>
		private bool CheckDiskSpace()
		{
			long availDiskSpace = PriceTier.GetDurationFactor();
			if (this.collage.MosaicHeight > availDiskSpace || this.collage.MosaicWidth > availDiskSpace)
			{
				double preMosSizeMB = PriceTier.ComputeRatio(PackedDataReader.ReadInt32(3932), (ChoiceKind)PackedDataReader.ReadInt32(3936), this.collage.Generation);
				double availDiskSpaceMB = PriceTier.ComputeRatio(availDiskSpace, (ChoiceKind)PackedDataReader.ReadInt32(3940), this.collage.Generation);
				string dpiStr = InstanceHolder43.Call(PackedStringReader.ReadString(494), this.collage.Generation, PackedStringReader.ReadString(535));
				string append = PackedStringReader.ReadString(16003);
				object[] messageParts = new object[PackedDataReader.ReadInt32(3944)];
				messageParts[PackedDataReader.ReadInt32(3948)] = PackedStringReader.ReadString(16126);
				messageParts[PackedDataReader.ReadInt32(3952)] = (long)PackedDataReader.ReadInt32(3956);
				messageParts[PackedDataReader.ReadInt32(3960)] = PackedStringReader.ReadString(625);
				messageParts[PackedDataReader.ReadInt32(3964)] = availDiskSpace;
				messageParts[PackedDataReader.ReadInt32(3968)] = PackedStringReader.ReadString(640);
				messageParts[PackedDataReader.ReadInt32(3972)] = append;
				string message = SelfHolder006.Call(messageParts);
				MessageBoxResult result = StaticHolder106.Call(message, PackedStringReader.ReadString(16199), (MessageBoxButton)PackedDataReader.ReadInt32(3976), (MessageBoxImage)PackedDataReader.ReadInt32(3980));
				if ((int)result == PackedDataReader.ReadInt32(3984))
				{
					Process p = StaticHolder011.Call(PackedStringReader.ReadString(1536));
				}
				return PackedDataReader.ReadInt32(3988) != 0;
			}
			return PackedDataReader.ReadInt32(3992) != 0;
		}

		/// <summary>
		/// The steps run in order: the disk check, a refusal when the collage is initialized, a
		/// confirmation box, then StartSave with a built file name. A failed check, the initialized
		/// case or any other answer ends the handler early.
		/// </summary>
		private void PrintCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			if (!this.CheckDiskSpace())
			{
				return;
			}
			DrawingHelper.EnsureLoaded();
			if (this.collage.IsInitialized)
			{
				StaticHolder003.Call(this, PackedStringReader.ReadString(16822), PackedStringReader.ReadString(14442), (MessageBoxButton)PackedDataReader.ReadInt32(4080), (MessageBoxImage)PackedDataReader.ReadInt32(4084));
				return;
			}
			MessageBoxResult result = StaticHolder106.Call(PackedStringReader.ReadString(16895), PackedStringReader.ReadString(17251), (MessageBoxButton)PackedDataReader.ReadInt32(4088), (MessageBoxImage)PackedDataReader.ReadInt32(4092));
			if ((int)result != PackedDataReader.ReadInt32(4096))
			{
				return;
			}
			// The output name is combined from a base value, a fixed string, the same value that
			// SavePages reads into erMsg, and an extension string.
			string outFilename = InstanceHolder133.Call(CredentialHolder.Call(), PackedStringReader.ReadString(17276), StaticHolder140.Call().ToString(), PackedStringReader.ReadString(14783));
			this.StartSave(outFilename, PackedDataReader.ReadInt32(4104) != 0);
		}

		private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DrawingHelper.EnsureLoaded();
			StaticHolder042.Call(this);
		}

		private void HelpCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			StaticHolder011.Call(PackedStringReader.ReadString(17333));
		}

		private void UndoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Undo();
		}

		private void RedoCmdExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			this.Redo();
		}

		/// <summary>
		/// When allowClose is set, a flag is written to e at once and nothing else runs. When the
		/// collage isn't dragging, e is left untouched.
		/// </summary>
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (this.allowClose)
			{
				SingletonHolder057.Invoke(e, PackedDataReader.ReadInt32(4108) != 0);
				return;
			}
			if (this.collage.IsDragging)
			{
				// One answer writes a flag to e directly. A second answer first calls another
				// member with this window, then writes a flag. Any other answer returns with e
				// unchanged.
				MessageBoxResult result = this.ShowMessage();
				if ((int)result != PackedDataReader.ReadInt32(4112))
				{
					if ((int)result != PackedDataReader.ReadInt32(4116))
					{
						return;
					}
					StaticHolder061.Call(this, null, null);
					SingletonHolder057.Invoke(e, PackedDataReader.ReadInt32(4124) != 0);
				}
				else
				{
					SingletonHolder057.Invoke(e, PackedDataReader.ReadInt32(4128) != 0);
				}
			}
		}
	}
}
