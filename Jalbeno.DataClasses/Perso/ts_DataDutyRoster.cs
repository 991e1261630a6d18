using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A contract's duty roster entry of a day in a roster type: a note and three work shift slots.
    /// </summary>
    public partial class ts_DataDutyRoster : ts_DataClass
    {
        private WorkShift[] m_workShifts;

        public int DutyRosterId { get; set; }
        public int ContractId { get; set; }
        public int RosterTypeId { get; set; }
        public DateTime Date { get; set; }
        public string Note { get; set; }

        public ts_DataContract Contract
        {
            get => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataContract_C, ts_DataContract>(ContractId);
            set => ContractId = value.ContractId;
        }

        /// <summary>
        /// The three work shift slots (Shift 1 to 3); an empty one where no shift is entered.
        /// </summary>
        public WorkShift[] WorkShifts => m_workShifts ?? (m_workShifts = LoadWorkShifts());

        private WorkShift[] LoadWorkShifts()
        {
            var saved = IsNew ? new List<WorkShift>() : DataMapping.Load<WorkShift>(Connection ?? ts_evt.aktConnection, "dutyrosterid = @p0", DutyRosterId);
            return Enumerable.Range(1, 3)
                .Select(n => saved.FirstOrDefault(s => s.Shift == n) ?? new WorkShift { Shift = n, IsNew = true })
                .Select(s =>
                {
                    s.DailyEntry = this;
                    return s;
                })
                .ToArray();
        }

        /// <summary>
        /// Saves the entry and its shifts; the rows of shifts that became empty are deleted.
        /// </summary>
        public override bool Save()
        {
            base.Save();
            foreach (var shift in WorkShifts)
            {
                if (!shift.IsEmpty)
                {
                    shift.DutyRosterId = DutyRosterId;
                    shift.Save();
                }
                else if (!shift.IsNew)
                {
                    shift.Delete();
                    shift.IsNew = true;
                }
            }

            return true;
        }
    }

    public partial class ts_DataDutyRoster_C : ts_DataCollection<ts_DataDutyRoster>
    {
        /// <summary>
        /// The entries of the roster type for the contracts on the days of the period.
        /// </summary>
        public ts_DataDutyRoster_C(TsDBA connection, IEnumerable<int> contractIds, Zeitraum period, ts_DataRosterType rosterType) : base(connection)
        {
            Load("contractid = ANY(@p0) AND date::date BETWEEN @p1 AND @p2 AND rostertypeid = @p3",
                contractIds.ToArray(), period.Start.Date, period.End.Date, rosterType.RosterTypeId);
        }
    }
}
