using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.Core.InversionOfControl;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Perso.DutyRosterRelease;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.Perso.EinsatzPlan.DutyRosterPolicies;
using Unity;

namespace Jalbeno.Perso.EinsatzPlan
{
    /// <summary>
    /// A department's duty roster for a period: the entries of a roster type of some contracts, their
    /// permissions for a user, the period statuses, the warnings of the registered rules, and saving.
    /// </summary>
    public class DienstplanManager
    {
        private List<ts_DataDutyRoster> m_entries = new List<ts_DataDutyRoster>();
        private List<ts_DataDutyRosterPeriod> m_periods = new List<ts_DataDutyRosterPeriod>();
        private ts_DataRosterType m_rosterType;
        private ts_DataUser m_user;

        private DienstplanManager(ts_DataDepartment department)
        {
            Department = department;
        }

        public ts_DataDepartment Department { get; }

        /// <summary>
        /// A new manager of the department's duty roster; <paramref name="owner"/> (who works with it) is not
        /// needed here.
        /// </summary>
        public static DienstplanManager GetManager(ts_DataDepartment department, [CanBeNull] object owner) => new DienstplanManager(department);

        /// <summary>
        /// Loads the entries of the roster type of the contract departments' contracts on the days of the period,
        /// and the periods of the departments; permissions are those of <paramref name="user"/>. The day shown
        /// first and the two filters are not needed here.
        /// </summary>
        public void LoadData(Zeitraum period, ts_DataRosterType rosterType, DateTime firstDay, [CanBeNull] object workAreaFilter,
            IEnumerable<ts_DataContractDepartment> contractDepartments, [CanBeNull] object personFilter, ts_DataUser user)
        {
            var contractDepartmentList = contractDepartments.ToList();
            m_rosterType = rosterType;
            m_user = user;
            m_entries = new ts_DataDutyRoster_C(ts_evt.aktConnection, contractDepartmentList.Select(c => c.ContractId).Distinct(), period, rosterType);
            m_periods = new ts_DataDutyRosterPeriod_C(ts_evt.aktConnection,
                contractDepartmentList.Select(c => c.WorkArea.Department).Concat(new[] { Department }).Distinct());
        }

        /// <summary>
        /// The user's right on the contract's entry of the day: the right of the user's permission on the
        /// department the contract is served in that day, write on one's own contract where the department lets
        /// persons enter their own data.
        /// </summary>
        public GroupRight GetPermission(DateTime date, ts_DataContract contract)
        {
            var contractDepartment = contract.GetContractDepartment(new Date(date));
            if (contractDepartment == null)
            {
                return GroupRight.NoPermission;
            }

            var right = m_user.GetUserGroup(contractDepartment.WorkArea.Department.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Department)
                ?.HasWritePermission ?? GroupRight.NoPermission;
            return contractDepartment.CanCurrentUserWriteOwnData(m_user) ? GroupRight.ReadWrite : right;
        }

        public GroupRight GetPermission(DutyDay entry) => GetPermission(entry.Date, entry.Contract);

        /// <summary>
        /// The contract's entry of the day, or null. With <paramref name="forceReload"/> it is read again from the
        /// database, and a new one is made for the day when it has none, to be filled and saved.
        /// </summary>
        public DutyDay GetDienstplanEintrag(ts_DataContract contract, DateTime date, bool forceReload = false)
        {
            if (!forceReload)
            {
                var entry = m_entries.FirstOrDefault(e => e.ContractId == contract.ContractId && e.Date.Date == date.Date);
                return entry == null ? null : new DutyDay(entry);
            }

            var saved = new ts_DataDutyRoster_C(ts_evt.aktConnection, new[] { contract.ContractId }, new Zeitraum(date, date), m_rosterType).FirstOrDefault();
            if (saved == null)
            {
                saved = ts_evt.DataCache.GetDataNew<ts_DataDutyRoster_C, ts_DataDutyRoster>();
                saved.Date = date.Date;
                saved.Contract = contract;
            }

            return new DutyDay(saved);
        }

        /// <summary>
        /// The status of the department's duty roster period that holds the day, or null.
        /// </summary>
        public ts_DataDutyRosterPeriodStatus GetDutyRosterPeriodStatus(DateTime date, ts_DataDepartment department)
        {
            return m_periods.FirstOrDefault(p => p.DepartmentId == department.DepartmentId && p.Start.Date <= date.Date && date.Date <= p.End.Date)?.Status;
        }

        /// <summary>
        /// The warnings of every registered validation rule on the entry.
        /// </summary>
        public IList<IDutyRosterEntryWarning> GetWarnings(ts_DataContractDepartment contractDepartment, DutyDay entry)
        {
            return Dependency.Container.ResolveAll<IDutyRosterEntryValidationRule>().SelectMany(r => r.Validate(contractDepartment, entry)).ToList();
        }

        /// <summary>
        /// Saves the entry, with its shifts, in the manager's roster type.
        /// </summary>
        public void Save(DutyDay entry)
        {
            entry.DataEntry.RosterTypeId = m_rosterType.RosterTypeId;
            entry.DataEntry.Save();
        }
    }
}
