using System.Drawing;

namespace Jalbeno.Framework.Tools
{
    /// <summary>
    /// A background and a text colour; Color.Empty where none is set.
    /// </summary>
    public struct BackAndForeColor
    {
        public BackAndForeColor(Color backColor, Color foreColor)
        {
            BackColor = backColor;
            ForeColor = foreColor;
        }

        public Color BackColor { get; }
        public Color ForeColor { get; }

        public bool IsBackColorEmpty => BackColor.IsEmpty;
        public bool IsForeColorEmpty => ForeColor.IsEmpty;
    }
}
