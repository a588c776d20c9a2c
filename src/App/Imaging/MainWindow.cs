/*
 * A dialog that collects a width, a height, a unit and a DPI value, and passes a PriceTier built
 * from them to its owner window. The constructor fills the boxes, and currentUnit is shared state
 * that must always name the unit the two size boxes are written in. When the unit selection
 * changes, changeUnit rewrites both values by going through a pixel count and then into the new
 * unit. ValidateInput runs when a box loses focus and again before Set_Click builds the PriceTier,
 * hands it to the owner and closes the dialog.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace App.Imaging {
    public partial class MainWindow : Window {
        /// <summary>
        /// The unit the width and height text is read in. Every conversion and validation reads the
        /// boxes through this value.
        /// </summary>
        private ChoiceKind currentUnit;

        public MainWindow(long width, long height, long dpi) {
            InitializeComponent();
            // currentUnit is set before the index. If this assignment raises SelectionChanged,
            // changeUnit sees no change and leaves the incoming values as they are, so they count
            // as CM.
            currentUnit = ChoiceKind.CM;
            UnitComboBox.SelectedIndex = 0;
            FirstValueBox.Text = width.ToString();
            SecondValueBox.Text = height.ToString();
            DigitsBox.Text = dpi.ToString();

            // Stays hidden until ValidateInput finds a problem.
            ErrorPanel.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Maps combo indices 0 to 4 to units. Any other index, such as -1 when nothing is
        /// selected, falls back to CM.
        /// </summary>
        private void changeUnit(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            ChoiceKind newUnit = ChoiceKind.CM;

            if (UnitComboBox.SelectedIndex == 0) {
                newUnit = ChoiceKind.CM;

            } else if (UnitComboBox.SelectedIndex == 1) {
                newUnit = ChoiceKind.INCH;

            } else if (UnitComboBox.SelectedIndex == 2) {
                newUnit = ChoiceKind.PIXEL;

            } else if (UnitComboBox.SelectedIndex == 3) {
                newUnit = ChoiceKind.FEET;

            } else if (UnitComboBox.SelectedIndex == 4) {
                newUnit = ChoiceKind.MM;
            }

            // A value is converted only when the unit really changes. The text is parsed, turned
            // into a pixel count with the old unit, then back into a size in the new unit. Each
            // box has its own try, so unreadable width text is left alone while the height is
            // still converted.
            if (newUnit != currentUnit) {
                double width = 0;
                double height = 0;
                long dpi = 0;
                try {
                    // The DPI text is parsed as a double and then truncated, so "150.9" becomes
                    // 150. If the value is outside 100 to 300, neither box is converted.
                    dpi = (int)Convert.ToDouble(DigitsBox.Text.Trim());
                    if (dpi >= 100 && dpi <= 300) {
                        try {
                            width = Convert.ToDouble(FirstValueBox.Text.Trim());
                            int widthPixels = PriceTier.ComputeAmount(width, currentUnit, dpi);
                            width = PriceTier.ComputeRatio(widthPixels, newUnit, dpi);
                            FirstValueBox.Text = DrawingHelper.FormatValue(width);
                        } catch (System.Exception) {
                        }
                        try {
                            height = Convert.ToDouble(SecondValueBox.Text.Trim());
                            int heightPixels = PriceTier.ComputeAmount(height, currentUnit, dpi);
                            height = PriceTier.ComputeRatio(heightPixels, newUnit, dpi);
                            SecondValueBox.Text = DrawingHelper.FormatValue(height);
                        } catch (System.Exception) {
                        }
                    }
                } catch (System.Exception) {
                }
            }

            // Recorded in every case, so later reads use the newly selected unit.
            currentUnit = newUnit;
        }

        private bool ValidateInput() {
            // Added to the end of every range message.
            string dpiRangeText = "     (100 - 300 DPI)";

            // Any earlier message is cleared so that a passing check shows a fresh result.
            MessageText.Text = "";
            ErrorPanel.Visibility = Visibility.Hidden;

            long maxDpi = 300;

            long dpi = 0;
            try {
                dpi = (int)Convert.ToDouble(DigitsBox.Text.Trim());

                if (dpi >= 100) {
                    if (dpi <= maxDpi) {
                        double width = 0;
                        double height = 0;
                        int widthPixels = 0;
                        int heightPixels = 0;

                        // Unparsable text leaves the pixel count at 0. That fails the below-1
                        // check, so bad input reports the allowed range.
                        try {
                            width = Convert.ToDouble(FirstValueBox.Text.Trim());
                            widthPixels = PriceTier.ComputeAmount(width, currentUnit, dpi);
                        } catch (System.Exception) {
                            // use 0.0 as default
                        }
                        try {
                            height = Convert.ToDouble(SecondValueBox.Text.Trim());
                            heightPixels = PriceTier.ComputeAmount(height, currentUnit, dpi);
                        } catch (System.Exception) {
                            // use 0.0 as default
                        }

                        // The lower bound shown to the user is 300 pixels expressed in the current
                        // unit. The upper bound is GetDurationFactor's pixel count converted the
                        // same way.
                        double minSize = PriceTier.ComputeRatio(300, currentUnit, dpi);

                        long maxPixels = PriceTier.GetDurationFactor();
                        double maxSize = PriceTier.ComputeRatio(maxPixels, currentUnit, dpi);

                        double minHeightSize = minSize;
                        double maxHeightSize = maxSize;

                        String dpiText = "     (" + dpi + " DPI)";

                        // The range is shown in pixels when the unit is PIXEL, and in the chosen
                        // unit otherwise.
                        if (widthPixels < 1 || widthPixels > maxPixels) {
                            if (currentUnit != ChoiceKind.PIXEL) {
                                MessageText.Text = "Width: " + DrawingHelper.FormatValue(minSize) + " " + PriceTier.KindName(currentUnit) + " to " + DrawingHelper.FormatValue(maxSize) + " " + PriceTier.KindName(currentUnit) + dpiText + dpiRangeText;
                            } else {
                                MessageText.Text = "Width: " + 1 + " - " + maxPixels + dpiRangeText;
                            }
                            ErrorPanel.Visibility = Visibility.Visible;
                            return false;
                        }
                        if (heightPixels < 1 || heightPixels > maxPixels) {
                            if (currentUnit != ChoiceKind.PIXEL) {
                                MessageText.Text = "Height: " + DrawingHelper.FormatValue(minHeightSize) + " " + PriceTier.KindName(currentUnit) + " to " + DrawingHelper.FormatValue(maxHeightSize) + " " + PriceTier.KindName(currentUnit) + dpiText + dpiRangeText;
                            } else {
                                MessageText.Text = "Height: " + 1 + " - " + maxPixels + dpiRangeText;
                            }
                            ErrorPanel.Visibility = Visibility.Visible;
                            return false;
                        }

                        // This is the success path, and the panel stays hidden. A label is chosen
                        // from the product of the pixel counts. For example, 1000 x 1000 =
                        // 1,000,000 gives "Image is small". A product of 186624 or less leaves the
                        // message empty.
                        MessageText.Text = "";
                        if (widthPixels * heightPixels > 52710000) {
                            MessageText.Text = "Image is extremely large";
                        } else if (widthPixels * heightPixels > 23194000) {
                            MessageText.Text = "Image is very large";
                        } else if (widthPixels * heightPixels > 6291456) {
                            MessageText.Text = "Image is large";
                        } else if (widthPixels * heightPixels > 2500000) {
                            MessageText.Text = "Image is medium";
                        } else if (widthPixels * heightPixels > 186624) {
                            MessageText.Text = "Image is small";
                        }

                        return true;
                    }
                }
                // Reached when the DPI is below 100 or above 300. The catch below covers DPI text
                // that does not parse.
                ErrorPanel.Visibility = Visibility.Visible;
                MessageText.Text = "DPI: " + 100 + " - " + maxDpi;
                return false;
            } catch (System.Exception) {
                ErrorPanel.Visibility = Visibility.Visible;
                MessageText.Text = "DPI: " + 100 + " - " + maxDpi;
                return false;
            }
        }

        private void Set_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Validates again so the values read below are known to be in range.
            if (!ValidateInput()) {
                return;
            }

            double width = 0;
            double height = 0;

            try {
                width = Convert.ToDouble(FirstValueBox.Text.Trim());
            } catch (System.Exception) {
                // use 0.0 as default
            }
            try {
                height = Convert.ToDouble(SecondValueBox.Text.Trim());
            } catch (System.Exception) {
                // use 0.0 as default
            }

            string photoSizeText = UnitTextBox.Text.Trim();

            // The label is cut to 8 characters and trimmed again, so "Poster Large" becomes
            // "Poster L".
            if (photoSizeText.Length > 8) {
                photoSizeText = photoSizeText.Substring(0, 8).Trim();
            }

            int dpi = (int)Convert.ToDouble(DigitsBox.Text.Trim());

            ChoiceKind unit = currentUnit;

            // The owner must be a MainWindow2, or the casts below throw. It receives the same
            // PriceTier for setup and for selection.
            PriceTier size = new PriceTier(width, height, unit, dpi, true, photoSizeText);

            ((MainWindow2)Owner).HandleSetupRequest(size);
            ((MainWindow2)Owner).SelectSize(size);

            // Set DialogResult on window
            DialogResult = true;
            // DialogResult is set before closing, so the caller of ShowDialog gets true.
            Close();
        }

        private void compareEditionsOpenWebpage(object sender, RoutedEventArgs e) {
            // Opens the edition comparison page in the system's default handler.
            Process.Start("https://www.vendor.example/compare");
        }

        private void upgradeEditionOpenWebpage(object sender, RoutedEventArgs e) {
            // Opens the upgrade page in the system's default handler.
            Process.Start("https://www.vendor.example/upgrade");
        }

        private void validateOn_LostFocus(object sender, RoutedEventArgs e) {
            // Called for its side effects on the message text and panel. The returned result is
            // not used.
            bool isValid = ValidateInput();
        }
    }

}
