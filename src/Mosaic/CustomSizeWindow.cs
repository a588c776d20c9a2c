/*
 * A dialog for entering a custom print size as width, height, unit, resolution and a name.
 * Changing the unit converts the typed width and height through a whole pixel count at the typed
 * resolution. ValidateInput runs when a box loses focus and again before Set. It checks the
 * resolution range and each side's pixel range, then shows either a generation-time hint or a
 * range error. Set builds a PrintSize and passes it to the owning MainWindow, which adds it and
 * selects it.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mosaic
{
	public partial class CustomSizeWindow : Window
	{
		/// <summary>
		/// The unit that the width and height boxes are currently written in. Both conversion and
		/// validation read the boxes in this unit.
		/// </summary>
		private MeasureUnit currentUnit;

		public CustomSizeWindow(int width, int height, int resolution)
		{
			InitializeComponent();
			currentUnit = MeasureUnit.Pixels;
			// Index 3 maps to Pixels in changeUnit, which matches currentUnit above.
			unitComboBox.SelectedIndex = 3;
			widthBox.Text = string.Concat(width);
			heightBox.Text = string.Concat(height);
			resolutionBox.Text = string.Concat(resolution);
			errorPanel.Visibility = Visibility.Hidden;
		}

		private void changeUnit(object sender, SelectionChangedEventArgs e)
		{
			// Any index outside 0–3, such as -1 when nothing is selected, falls back to Pixels.
			MeasureUnit newUnit = MeasureUnit.Pixels;
			if (unitComboBox.SelectedIndex == 0)
			{
				newUnit = MeasureUnit.Inches;
			}
			else if (unitComboBox.SelectedIndex == 1)
			{
				newUnit = MeasureUnit.Centimeters;
			}
			else if (unitComboBox.SelectedIndex == 2)
			{
				newUnit = MeasureUnit.Millimeters;
			}
			else if (unitComboBox.SelectedIndex == 3)
			{
				newUnit = MeasureUnit.Pixels;
			}
			if (newUnit != currentUnit)
			{
				double width = 0.0;
				double height = 0.0;
				int resolution = 36;
				try
				{
					// The resolution text is parsed as a double and truncated, so "300.7" becomes
					// 300. If the resolution is out of range or cannot be parsed, both boxes keep
					// their numbers.
					resolution = (int)double.Parse(resolutionBox.Text.Trim());
					if (resolution >= 36 && resolution <= 600)
					{
						try
						{
							// Each box converts on its own, so a value that cannot be parsed
							// leaves only that box unchanged. The value passes through an integer
							// pixel count, so the new text reflects that count rather than the
							// exact typed number.
							width = double.Parse(widthBox.Text.Trim());
							int widthPixels = PrintSize.ToPixels(width, currentUnit, resolution);
							width = PrintSize.FromPixels(widthPixels, newUnit, resolution);
							widthBox.Text = GeometryHelpers.FormatNumber(width);
						}
						catch (Exception)
						{
						}
						try
						{
							height = double.Parse(heightBox.Text.Trim());
							int heightPixels = PrintSize.ToPixels(height, currentUnit, resolution);
							height = PrintSize.FromPixels(heightPixels, newUnit, resolution);
							heightBox.Text = GeometryHelpers.FormatNumber(height);
						}
						catch (Exception)
						{
						}
					}
				}
				catch (Exception)
				{
				}
			}
			// This is set even when conversion was skipped, so any unconverted numbers are
			// afterwards read in the new unit.
			currentUnit = newUnit;
		}

		/// <summary>
		/// Returns true only when the resolution is 36–600 and both sides come to 64 through
		/// GetMaxDimension() pixels. Every call first hides the error panel.
		/// </summary>
		private bool ValidateInput()
		{
			string editionSuffix = " for your edition of TalleTro.";
			messageText.Foreground = Brushes.White;
			errorPanel.Visibility = Visibility.Hidden;
			int maxResolution = 600;
			int resolution = 36;
			try
			{
				resolution = (int)double.Parse(resolutionBox.Text.Trim());
				if (resolution >= 36 && resolution <= maxResolution)
				{
					double width = 0.0;
					double height = 0.0;
					int widthPixels = 0;
					int heightPixels = 0;
					// A side that fails to parse keeps 0 pixels, so it fails the 64-pixel check
					// and shows the range message.
					try
					{
						width = double.Parse(widthBox.Text.Trim());
						widthPixels = PrintSize.ToPixels(width, currentUnit, resolution);
					}
					catch (Exception)
					{
					}
					try
					{
						height = double.Parse(heightBox.Text.Trim());
						heightPixels = PrintSize.ToPixels(height, currentUnit, resolution);
					}
					catch (Exception)
					{
					}
					// The pixel limits are converted into the current unit, so the error messages
					// quote ranges the user can type.
					double minSize = PrintSize.FromPixels(64, currentUnit, resolution);
					int maxPixels = PrintSize.GetMaxDimension();
					double maxSize = PrintSize.FromPixels(maxPixels, currentUnit, resolution);
					double minHeight = minSize;
					double maxHeight = maxSize;
					string resolutionSuffix = " at a resolution of " + resolution + " pixels/inch";
					// Width is checked first, so when both sides are out of range only the width
					// message appears.
					if (widthPixels >= 64 && widthPixels <= maxPixels)
					{
						if (heightPixels >= 64 && heightPixels <= maxPixels)
						{
							messageText.Foreground = Brushes.White;
							// The total pixel count selects a time hint. For example, 4000×3000 is
							// 12,000,000, which exceeds 9,000,000 but not 16,000,000, so the
							// 2-minute message is shown.
							if (widthPixels * heightPixels > 100000000)
							{
								messageText.Text = "Your final mosaic may take upto 45 minutes to generate";
							}
							else if (widthPixels * heightPixels > 49000000)
							{
								messageText.Text = "Your final mosaic may take upto 15 minutes to generate";
							}
							else if (widthPixels * heightPixels > 36000000)
							{
								messageText.Text = "Your final mosaic may take upto 10 minutes to generate";
							}
							else if (widthPixels * heightPixels > 16000000)
							{
								messageText.Text = "Your final mosaic may take upto 5 minutes to generate";
							}
							else if (widthPixels * heightPixels > 9000000)
							{
								messageText.Text = "Your final mosaic may take upto 2 minutes to generate";
							}
							else
							{
								// At 9,000,000 pixels or fewer, any earlier hint is cleared.
								messageText.Text = "";
							}
							return true;
						}
						if (currentUnit != MeasureUnit.Pixels)
						{
							messageText.Text = "Height should lie between " + GeometryHelpers.FormatNumber(minHeight) + " " + PrintSize.UnitName(currentUnit) + " and " + GeometryHelpers.FormatNumber(maxHeight) + " " + PrintSize.UnitName(currentUnit) + resolutionSuffix + editionSuffix;
						}
						else
						{
							messageText.Text = "Height should lie between " + 64 + "px and " + maxPixels + "px" + editionSuffix;
						}
						errorPanel.Visibility = Visibility.Visible;
						return false;
					}
					if (currentUnit != MeasureUnit.Pixels)
					{
						messageText.Text = "Width should lie between " + GeometryHelpers.FormatNumber(minSize) + " " + PrintSize.UnitName(currentUnit) + " and " + GeometryHelpers.FormatNumber(maxSize) + " " + PrintSize.UnitName(currentUnit) + resolutionSuffix + editionSuffix;
					}
					else
					{
						messageText.Text = "Width should lie between " + 64 + "px and " + maxPixels + "px" + editionSuffix;
					}
					errorPanel.Visibility = Visibility.Visible;
					return false;
				}
				// Reached when the resolution parses but falls outside 36–600. The catch below
				// shows the same text when it does not parse.
				errorPanel.Visibility = Visibility.Visible;
				messageText.Text = "Resolution should lie between " + 36 + "pixels/inch and " + maxResolution + "pixels/inch.";
				return false;
			}
			catch (Exception)
			{
				errorPanel.Visibility = Visibility.Visible;
				messageText.Text = "Resolution should lie between " + 36 + "pixels/inch and " + maxResolution + "pixels/inch.";
				return false;
			}
		}

		private void Set_Click(object sender, RoutedEventArgs e)
		{
			// Set revalidates because the boxes may have changed without losing focus.
			if (!ValidateInput())
			{
				return;
			}
			double width = 0.0;
			double height = 0.0;
			try
			{
				// A parse failure here would leave 0, but validation has just accepted this text.
				width = double.Parse(widthBox.Text.Trim());
			}
			catch (Exception)
			{
			}
			try
			{
				height = double.Parse(heightBox.Text.Trim());
			}
			catch (Exception)
			{
			}
			string name = nameBox.Text.Trim();
			if (name.Length > 25)
			{
				// The name is cut to 25 characters and trimmed again, which removes spaces the cut
				// leaves at the end.
				name = name.Substring(0, 25).Trim();
			}
			// This parse is not guarded because ValidateInput just accepted this text.
			int resolution = (int)double.Parse(resolutionBox.Text.Trim());
			// The Owner must be a MainWindow. The new size is added first and then made current.
			PrintSize size = new PrintSize(width, height, currentUnit, resolution, true, name);
			((MainWindow)base.Owner).AddCollageSize(size);
			((MainWindow)base.Owner).ChangeCollageSizeTo(size);
			base.DialogResult = true;
			Close();
		}

		private void compareEditionsOpenWebpage(object sender, RoutedEventArgs e)
		{
			// Opens the edition-comparison page with the system's default handler.
			Process.Start("https://www.photo-tiles.example/compare-editions.html?utm_source=winapp&utm_medium=tm3winapp");
		}

		private void upgradeEditionOpenWebpage(object sender, RoutedEventArgs e)
		{
			// Opens the upgrade page with the system's default handler.
			Process.Start("https://www.photo-tiles.example/upgrade.html?utm_source=winapp&utm_medium=tm3winapp#edition");
		}

		private void validateOn_LostFocus(object sender, RoutedEventArgs e)
		{
			// Called only to refresh the messages; the result is ignored.
			ValidateInput();
		}
	}
}
