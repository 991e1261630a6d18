using System;
using System.Collections.Generic;
using System.Drawing;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.Framework;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Chor
{
    /// <summary>
    /// The columns of one day of a time plan. Colours are ARGB values, 0 for none.
    /// </summary>
    public class DayColSet
    {
        public DateTime Day { get; set; }
        public int BackColor { get; set; }
        public List<ActivityOrPeriodCol> Cols { get; } = new List<ActivityOrPeriodCol>();
    }

    /// <summary>
    /// A column of a time plan: an activity and its period.
    /// </summary>
    public class ActivityOrPeriodCol
    {
        public ts_DataActivity Activity { get; set; }
        public string Caption { get; set; }
        public Zeitraum Period { get; set; }
        public FontStyleAndColor FontStyleAndColor { get; } = new FontStyleAndColor();
    }

    public class FontStyleAndColor
    {
        public ColorPair Colors { get; } = new ColorPair();
        public FontStyle FontStyle { get; set; }
    }

    public class ColorPair
    {
        public int BackColor { get; set; }
        public int ForeColor { get; set; }
    }

    /// <summary>
    /// The content of a cell of a time plan: its style and its text in formatted pieces.
    /// </summary>
    public class TsCellSettings
    {
        public CellStyle CellStyle { get; } = new CellStyle();
        public List<FormattedText> Text { get; } = new List<FormattedText>();
    }

    public class CellStyle
    {
        public int BackColor { get; set; }
        public int ForeColor { get; set; }
        public FontStyle FontStyle { get; set; }
    }
}
