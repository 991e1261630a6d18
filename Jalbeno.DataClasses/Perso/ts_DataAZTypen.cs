/*
 * Shift-type row plus its collection, which calls Load in its constructor and so is filled before
 * the caller gets it.
 */
using Jalbeno.DataClasses.Connection;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A shift type (Arbeitszeittyp); colours are ARGB values.
    /// </summary>
    public partial class ts_DataAZTypen : ts_DataClass
    {
        [PrimaryKey]
        public int ShiftTypeId { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int Sort { get; set; }
        /// <summary>
        /// ARGB packed into a signed int: any colour with an alpha of 128 or more is negative, e.g.
        /// opaque white 0xFFFFFFFF is stored as -1.
        /// </summary>
        public int BackColor { get; set; }
        public int BlockBackColor { get; set; }
    }

    public partial class ts_DataAZTypen_C : ts_DataCollection<ts_DataAZTypen>
    {
        public ts_DataAZTypen_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
