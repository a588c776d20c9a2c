// Stand-in for the third-party colour picker ColorPickerControl.ColorPickerDialog, which is not
// available here: a small dialog built in code with A, R, G, B sliders, a swatch and OK/Cancel.
// It has only the members the program calls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ColorPickerControl
{
    public class ColorPickerDialog : Window
    {
        private readonly Slider[] sliders = new Slider[4];
        private readonly Rectangle swatch = new Rectangle { Width = 64, Height = 64, Stroke = Brushes.Gray, Margin = new Thickness(0, 0, 12, 0) };
        private Color startingColor = Colors.Black;

        public ColorPickerDialog()
        {
            Title = "Color";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel rows = new StackPanel();
            string[] names = { "A", "R", "G", "B" };
            for (int i = 0; i < sliders.Length; i++)
            {
                Slider slider = new Slider { Minimum = 0, Maximum = 255, Width = 200, TickFrequency = 1, IsSnapToTickEnabled = true, VerticalAlignment = VerticalAlignment.Center };
                slider.ValueChanged += (s, e) => swatch.Fill = new SolidColorBrush(CurrentColor());
                TextBlock value = new TextBlock { Width = 30, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
                value.SetBinding(TextBlock.TextProperty, new Binding("Value") { Source = slider, StringFormat = "0" });
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                row.Children.Add(new TextBlock { Text = names[i], Width = 16, VerticalAlignment = VerticalAlignment.Center });
                row.Children.Add(slider);
                row.Children.Add(value);
                rows.Children.Add(row);
                sliders[i] = slider;
            }

            Button okButton = new Button { Content = "OK", IsDefault = true, Padding = new Thickness(12, 2, 12, 2) };
            okButton.Click += (s, e) => { SelectedColor = CurrentColor(); DialogResult = true; };
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, Padding = new Thickness(12, 2, 12, 2), Margin = new Thickness(8, 0, 0, 0) };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel top = new StackPanel { Orientation = Orientation.Horizontal };
            top.Children.Add(swatch);
            top.Children.Add(rows);
            StackPanel content = new StackPanel { Margin = new Thickness(12) };
            content.Children.Add(top);
            content.Children.Add(buttons);
            Content = content;

            StartingColor = startingColor;
        }

        public Color StartingColor
        {
            get { return startingColor; }
            set
            {
                startingColor = value;
                sliders[0].Value = value.A;
                sliders[1].Value = value.R;
                sliders[2].Value = value.G;
                sliders[3].Value = value.B;
                SelectedColor = value;
            }
        }

        public Color SelectedColor { get; private set; }

        private Color CurrentColor()
        {
            return Color.FromArgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value, (byte)sliders[3].Value);
        }
    }
}
