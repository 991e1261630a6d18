/*
 * Declares the WCF operations of the department schedule: schedule data for a department or for
 * one contract over a Period, the castings of a contract in an activity with a check call beside
 * each add and delete, the saved work-area filter per department, a production-contract filter
 * switch and the printed schedule. Only PrintCast uses message contracts, because its answer is a
 * file stream.
 */
using System.ServiceModel;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.MessageContracts;

namespace Jalbeno.WCF.DepartmentScheduleService.Contracts.ServiceContracts
{
    /// <summary>
    /// The schedule of a department's contracts (who is cast in which role of which activity), its filters and
    /// rights, and the printed schedule.
    /// </summary>
    [ServiceContract]
    public interface IDepartmentScheduleService
    {
        [OperationContract]
        DepartmentScheduleData GetScheduleData(int departmentId, Period period);

        [OperationContract]
        DepartmentScheduleData GetScheduleDataForContract(int contractId, Period period);

        [OperationContract]
        CastableRole[] GetCastableRoles(int contractId, int activityId);

        [OperationContract]
        void SaveWorkAreaFilter(int departmentId, int[] selectedWorkAreaIds);

        [OperationContract]
        WorkAreaFilterItem[] GetWorkareaFilter(int departmentId);

        [OperationContract]
        PrintCastResponse PrintCast(PrintCastRequest request);

        [OperationContract]
        Cast[] GetCast(int activityId, int contractId);

        [OperationContract]
        void DeleteCast(int castId, int contractId);

        [OperationContract]
        OperationResult CanDeleteCast(int castId, int contractId);

        /// <summary>
        /// CanAddCast takes contractId before roleId, while AddCast below takes roleId before
        /// contractId, so a caller passing the same values to both must swap them.
        /// </summary>
        [OperationContract]
        OperationResult CanAddCast(int activityId, int contractId, int roleId);

        [OperationContract]
        bool GetProductionContractFilterEnabled();

        [OperationContract]
        void SetProductionContractFilterEnabled(bool isEnabled);

        [OperationContract]
        void AddCast(int activityId, int roleId, int contractId);

        [OperationContract]
        DepartmentWithSecurityInfo[] GetDepartmentsUserCanReadOrWrite();
    }
}
