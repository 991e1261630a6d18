using System.Drawing;

namespace Jalbeno.DataTypes.Utilities
{
    public static class ColorExtensions
    {
        /// <summary>
        /// True for Color.Empty, the colour of "no colour".
        /// </summary>
        public static bool IsEmptyColor(this Color color) => color.IsEmpty;
    }
}
