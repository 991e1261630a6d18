using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Tools;

namespace Jalbeno.DataClasses.Perso
{
    /// <summary>
    /// A person's employment contract, from Start to End; in which work area it is served over time is in its
    /// contract departments (ContractsPerso).
    /// </summary>
    public partial class ts_DataContract : ts_DataClass
    {
        public int ContractId { get; set; }
        public int PersonId { get; set; }
        public int ContractTypeId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public Zeitraum Period => new Zeitraum(Start, End);

        public ts_DataPerson Person => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataPerson_C, ts_DataPerson>(PersonId);

        public ts_DataContractType ContractType => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataContractType_C, ts_DataContractType>(ContractTypeId);

        /// <summary>
        /// The qualifications of the person that the contract is for.
        /// </summary>
        public List<ts_DataPersonQualification> PersonQualifications =>
            DataMapping.Load<ts_DataPersonQualification>(ts_evt.aktConnection, "contractid = @p0", ContractId);

        /// <summary>
        /// The contract's contract departments, by start.
        /// </summary>
        public List<ts_DataContractDepartment> ContractsPerso =>
            DataMapping.Load<ts_DataContractDepartment>(ts_evt.aktConnection, "contractid = @p0", ContractId).OrderBy(c => c.Start).ToList();

        /// <summary>
        /// The first contract department whose days meet those of the period, or null.
        /// </summary>
        public ts_DataContractDepartment GetContractDepartment(Zeitraum period)
        {
            return ContractsPerso.FirstOrDefault(c => c.Start.Date <= period.End.Date && c.End.Date >= period.Start.Date);
        }

        public ts_DataContractDepartment GetContractDepartment(Date date)
        {
            return GetContractDepartment(new Zeitraum(date.ToDateTime(), date.ToDateTime()));
        }

        public int? OwnerGroupId { get; set; }

        /// <summary>
        /// On a day that several contracts of a person cover, the primary one counts.
        /// </summary>
        public bool IsPrimaryContract { get; set; }

        public ts_DataOwnerGroup OwnerGroup => ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataOwnerGroup_C, ts_DataOwnerGroup>(OwnerGroupId);

        public DatePeriod DatePeriod => DatePeriod.GetDatePeriodFromDateTime(Start, End);

        public ts_DataContractDepartment GetContractDepartment(DatePeriod period) => GetContractDepartment(period.ToZeitraum());
    }

    public partial class ts_DataContract_C : ts_DataCollection<ts_DataContract>
    {
        public ts_DataContract_C(TsDBA connection, int contractId) : base(connection)
        {
            LoadByKey(contractId);
        }
    }
}
