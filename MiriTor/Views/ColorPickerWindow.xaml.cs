/*
 * Modal dialog seeded with a starting colour. SelectedColor is assigned only in the OK handler, so
 * callers should read it only after ShowDialog returns true; after Cancel it keeps its default
 * value.
 */
using System.Windows;
using System.Windows.Media;
using ColorPicker;

namespace MiriTor.Views;

public partial class ColorPickerWindow : Window
{
    public Color SelectedColor { get; private set; }

    public ColorPickerWindow(Color initialColor)
    {
        InitializeComponent();

        // PickerControl가 초기화된 후에 SelectedColor 설정
        this.PickerControl.SelectedColor = initialColor;
    }

    private void OkButton_Click(object sender, RoutedEventArgs e)
    {
        SelectedColor = this.PickerControl.SelectedColor;
        DialogResult = true;
        Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
