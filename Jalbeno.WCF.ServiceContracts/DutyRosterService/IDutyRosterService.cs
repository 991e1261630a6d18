using System.ServiceModel;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.MessageContracts;

namespace Jalbeno.WCF.DutyRosterService.Contracts.ServiceContracts
{
    /// <summary>
    /// A person's duty roster entries and shifts (read and written), the departments with a released duty
    /// roster, their period status and their printed duty roster. An operation that fails unexpectedly faults
    /// with a <see cref="ServiceException"/>.
    /// </summary>
    [ServiceContract]
    public interface IDutyRosterService
    {
        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        CreateDutyRosterPrintResponse CreateDutyRosterPrint(CreateDutyRosterPrintRequest request);

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        Department[] GetDepartments();

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        DutyRosterEntryDTO[] GetDutyRosterEntriesByPerson(Period period, int personId, bool addEntriesForEmptyDays);

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        ShiftEntryDTO[] GetShiftsByPerson(Period period, int personId, bool addShiftsForEmptyDays);

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        DutyRosterEntryDTO GetDutyRosterEntriesById(int rosterEntryId);

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        DutyRosterEntryDTO SaveDutyRosterEntry(DutyRosterEntryDTO entry);

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        ShiftEntryDTO SaveShift(ShiftEntryDTO shiftEntry);

        [OperationContract]
        [FaultContract(typeof(ServiceException))]
        SetDutyRosterPeriodStatusResponse SetDutyRosterPeriodStatus(SetDutyRosterPeriodStatusRequest request);
    }
}
