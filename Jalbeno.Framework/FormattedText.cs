using Jalbeno.Framework.Enums;

namespace Jalbeno.Framework
{
    /// <summary>
    /// A piece of text with its format.
    /// </summary>
    public class FormattedText
    {
        public string Text { get; set; }

        public FontFormat Format { get; set; } = new FontFormat();
    }

    /// <summary>
    /// Font and colours of a text; colours are ARGB values, 0 for none.
    /// </summary>
    public class FontFormat
    {
        public FontInfo Font { get; set; } = new FontInfo();

        public int BackColor { get; set; }

        public int ForeColor { get; set; }
    }

    public class FontInfo
    {
        public string FontFamily { get; set; }

        public float Size { get; set; }

        public DefaultBoolean Bold { get; set; }

        public DefaultBoolean Italic { get; set; }

        public DefaultBoolean Underline { get; set; }

        public DefaultBoolean Capitalized { get; set; }

        public DefaultBoolean Strikeout { get; set; }
    }
}
