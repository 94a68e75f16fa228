/*
 * Converts between Color and a 24-bit RGB int by masking off the alpha byte, then restoring it as
 * fully opaque.
 */
using System.Drawing;

namespace UtilsStandard
{
    public static class GraphExtensions
    {

        public static int ToRgb(Color color)
		{
			return color.ToArgb() & 0xFFFFFF;
		}

		public static Color FromRgb(int rgb)
		{
			return Color.FromArgb(rgb | unchecked((int)0xFF000000));
		}
    }
}
