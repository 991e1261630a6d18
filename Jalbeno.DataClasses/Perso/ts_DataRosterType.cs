using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A kind of duty roster entries; IsArbeitsplan marks the work plan, the entries worked.
    /// </summary>
    public partial class ts_DataRosterType : ts_DataClass
    {
        public int RosterTypeId { get; set; }
        public string Name { get; set; }
        public bool IsArbeitsplan { get; set; }
    }

    public partial class ts_DataRosterType_C : ts_DataCollection<ts_DataRosterType>
    {
        public ts_DataRosterType_C(TsDBA connection) : base(connection)
        {
            Load();
        }

        public static ts_DataRosterType GetArbeitsplan() => new ts_DataRosterType_C(ts_evt.aktConnection).First(t => t.IsArbeitsplan);
    }

    /// <summary>
    /// A layout of the printed duty roster: by month (MonthPeriod) or by week.
    /// </summary>
    public partial class ts_DataDutyRosterPrintLayout : ts_DataClass
    {
        public int DutyRosterPrintLayoutId { get; set; }
        public string Name { get; set; }
        public bool MonthPeriod { get; set; }
    }

    public partial class ts_DataDutyRosterPrintLayout_C : ts_DataCollection<ts_DataDutyRosterPrintLayout>
    {
        public ts_DataDutyRosterPrintLayout_C(TsDBA connection) : base(connection)
        {
            Load();
        }
    }
}
