// Stand-in for the colour picker package, which is not served: a control that edits SelectedColor
// with one slider for each of its A, R, G and B channels, over a preview of the colour.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColorPicker
{
    public class ColorPickerControl : StackPanel
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color), typeof(ColorPickerControl),
            new PropertyMetadata(Colors.Black, (d, e) => ((ColorPickerControl)d).Show((Color)e.NewValue)));

        private readonly Border _preview = new Border { Height = 40, Margin = new Thickness(0, 0, 0, 6) };
        private readonly Slider[] _channels = new Slider[4];
        private bool _showing;

        public ColorPickerControl()
        {
            Children.Add(_preview);
            for (int i = 0; i < _channels.Length; i++)
            {
                _channels[i] = new Slider { Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                _channels[i].ValueChanged += (s, e) =>
                {
                    if (!_showing)
                        SelectedColor = Color.FromArgb((byte)_channels[0].Value, (byte)_channels[1].Value, (byte)_channels[2].Value, (byte)_channels[3].Value);
                };
                Children.Add(_channels[i]);
            }
            Show(SelectedColor);
        }

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        private void Show(Color color)
        {
            _showing = true;
            _preview.Background = new SolidColorBrush(color);
            _channels[0].Value = color.A;
            _channels[1].Value = color.R;
            _channels[2].Value = color.G;
            _channels[3].Value = color.B;
            _showing = false;
        }
    }
}
