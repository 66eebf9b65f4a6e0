using System.Globalization;
using System.Windows.Media;

namespace MiriTor.Common
{
    public static class Utils
    {
        /// <summary>
        /// Reads a colour as SaveSettings writes it, ARGB hex such as "ff008000", or by its name.
        /// </summary>
        public static Color ToMediaColorbyName(string name)
        {
            bool isHex = uint.TryParse(name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _);
            return (Color)System.Windows.Media.ColorConverter.ConvertFromString(isHex ? "#" + name : name);
        }

        public static System.Drawing.Color ToDrawingColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
