using System.Drawing;
using System.Runtime.Serialization;

namespace Jalbeno.WCF.Common.Contracts.DataContracts
{
    /// <summary>
    /// Colours (ARGB values, 0 for none) and font style of a text.
    /// </summary>
    [DataContract]
    public class FontStyleAndColor
    {
        [DataMember]
        public int BackColor { get; set; }

        [DataMember]
        public int ForeColor { get; set; }

        [DataMember]
        public FontStyle FontStyle { get; set; }
    }
}
