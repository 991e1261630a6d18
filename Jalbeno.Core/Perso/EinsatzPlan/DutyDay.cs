using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.Framework.Tools;

namespace Jalbeno.Perso.EinsatzPlan
{
    /// <summary>
    /// A contract's day in the duty roster with its shifts.
    /// </summary>
    public interface IDataDienstplanEintrag
    {
        DateTime Date { get; }
        ts_DataContract Contract { get; }

        IEnumerable<IShift> AllShifts();
    }

    /// <summary>
    /// A duty roster entry: its work shifts, and the contract's casts of the day as one cast shift.
    /// </summary>
    public class DutyDay : IDataDienstplanEintrag
    {
        public DutyDay(ts_DataDutyRoster dataEntry)
        {
            DataEntry = dataEntry;
        }

        internal ts_DataDutyRoster DataEntry { get; }

        public DateTime Date => DataEntry.Date;
        public ts_DataContract Contract => DataEntry.Contract;
        public int ContractId => DataEntry.ContractId;
        public int DutyRosterId => DataEntry.DutyRosterId;
        public string Note => DataEntry.Note;
        public WorkShift[] WorkShifts => DataEntry.WorkShifts;

        /// <summary>
        /// Where the contract is served on the day.
        /// </summary>
        public ts_DataContractDepartment ContractDepartment => Contract.GetContractDepartment(new Date(Date));

        /// <summary>
        /// The working minutes of the work shifts.
        /// </summary>
        public int RegularWorkingTimeMinutes => WorkShifts.Sum(s => s.WorkingMinutes);

        /// <summary>
        /// The minutes of the activities the contract is cast in on the day.
        /// </summary>
        public int OtherWorkingMinutes => CastShifts().Sum(s => s.WorkingMinutes);

        /// <summary>
        /// The work shifts entered, by number, then the cast shift if there are casts.
        /// </summary>
        public IEnumerable<IShift> AllShifts() => WorkShifts.Where(s => !s.IsEmpty).Cast<IShift>().Concat(CastShifts());

        private IEnumerable<CastShift> CastShifts()
        {
            var casts = DataMapping.Load<ts_DataCast>(ts_evt.aktConnection,
                "contractid = @p0 AND NOT iscanceled AND activityid IN (SELECT activityid FROM ts_dataactivity WHERE date::date = @p1)",
                ContractId, Date.Date);
            return casts.Count == 0 ? Enumerable.Empty<CastShift>() : new[] { new CastShift(casts) };
        }
    }
}
