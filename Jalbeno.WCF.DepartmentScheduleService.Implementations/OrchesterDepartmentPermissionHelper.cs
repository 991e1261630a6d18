using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Orchester;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts;

namespace Jalbeno.WCF.DepartmentScheduleService.Implementations
{
    public static class OrchesterDepartmentPermissionHelper
    {
        public static DepartmentWithSecurityInfo GetDepartmentWithSecurityInfo(ts_DataUser user, ts_DataDepartment department)
        {
            var result = new DepartmentWithSecurityInfo {Name = department.Name, DepartmentId = department.DepartmentId};

            var userGroup = GetFirstOrchesterPermissionGroup(user, department);

            // Without a matching permission group the result carries only the name and id, with no
            // read or write rights.
            if (userGroup == null)
                return result;

            result.CanRead = true;

            if (userGroup.HasWriteRight)
            {
                result.CanWrite = true;
                // Full write access makes every work area of the department manageable.
                result.ManageableInstrumentGroups = department.Arbeitsbereiche.Select(n => n.WorkAreaId).ToArray();
            }
            else
            {
                var orchesterSettings = GetOrchestraSecurityOptions(userGroup);

                if (orchesterSettings != null)
                {
                    // Read-only groups get only the work areas listed in their options, whether
                    // writable or not; without options the list stays null.
                    result.ManageableInstrumentGroups = orchesterSettings.WorkAreaPermissions.Select(n => n.WorkAreaId).ToArray();
                }
            }

            return result;
        }

        /// <summary>
        /// Liefert die Instrumentengruppen, die der angemeldete User editieren darf.
        /// </summary>
        [NotNull]
        public static IEnumerable<ts_DataWorkArea> GetManageableInstrumentGroups(ts_DataUser user, ts_DataDepartment department)
        {
            var departmentWithSecurityInfo = GetDepartmentWithSecurityInfo(user, department);

            // A null list means read-only without options, which gives an empty sequence rather
            // than null.
            if (departmentWithSecurityInfo.ManageableInstrumentGroups != null)
                return ts_evt.DataCache.GetDataByPrimaryKeysOrDefault<ts_DataWorkArea_C, ts_DataWorkArea>(departmentWithSecurityInfo.ManageableInstrumentGroups);
            return Enumerable.Empty<ts_DataWorkArea>();
        }

        private static bool HasWritePermission([CanBeNull] ts_DataPermission userGroup, ts_DataContract contract)
        {
            // Kein Rechte-Objekt vorhanden? Dann natürlich auch kein Schreibrecht
            if (userGroup == null)
                return false;

            // Hier gibt es das (oder die in bestimmten Bereichen) verantwortliche Gruppe
            if (userGroup.HasWriteRight)
                return true; // Vollzugriff

            // Nicht vollzugriff 
            var orchestraSecurityOptions = GetOrchestraSecurityOptions(userGroup);
            if (orchestraSecurityOptions?.WorkAreaPermissions == null)
            {
                return false;
            }

            // Partial write access needs a writable work area permission that matches a work area
            // of one of the contract's personnel entries; a contract with none of them gets false.
            return orchestraSecurityOptions.WorkAreaPermissions.Any(n => n.IsWritable
                                                && contract.ContractsPerso.Any(nn => nn.WorkAreaId == n.WorkAreaId));
        }

        /// <summary>
        /// Prüft, ob der angemeldete Anwender Schreibrechte auf eine Abteilung hat.
        /// </summary>
        public static (bool hasWriteRight, bool hasFullWriteRight) HasDutyRosterWritePermission(ts_DataUser user, ts_DataContract contract, Date date)
        {
            // A contract with no department on the given date yields neither read nor write
            // rights.
            var department = contract.GetContractDepartment(date)?.WorkArea.Department;

            if (department == null)
                return (false, false);

            var userGroup = GetFirstOrchesterPermissionGroup(user, department);

            if (userGroup != null)
            {
                if (userGroup.HasWriteRight)
                    return (true, true);

                // Without full write access, the first flag means write access through a matching
                // work area, and the second flag stays false, so callers treat this as partial
                // rights.
                return (HasWritePermission(userGroup, contract), false);
            }

            return (false, false);
        }

        [CanBeNull]
        private static ts_DataPermission GetFirstOrchesterPermissionGroup(ts_DataUser user, ts_DataDepartment department)
        {
            var userGroup = user.GetUserGroup(department.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Orchester);

            // A direct entry on the user wins over group memberships only when it is not
            // inherited.
            if (userGroup != null && !userGroup.IsInherited)
            {
                return userGroup;
            }

            // Jetzt prüfen, ob irgendeine Gruppe / User vorhanden ist, die Eintrag für den OwnerGroupId hat
            foreach (ts_DataUser grp in user.MemberOfGroups)
            {
                userGroup = grp.GetUserGroup(department.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Orchester);
                
                if (userGroup != null)
                {
                    // An inherited entry, or one reached through a member group, counts only when
                    // it grants full write access or carries options; an empty read-only entry is
                    // skipped and the next group is tried.
                    if (userGroup.HasWriteRight || !string.IsNullOrEmpty(userGroup.Options))
                    {
                        return userGroup;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Checks whether the current user can delete the cast.
        /// </summary>
        public static bool UserCanDeleteCast(ts_DataUser user, ts_DataContract contract, ts_DataCast cast)
        {
            return UserCanDeleteCast(user, contract, cast.Activity.Date2, (CastStatusTypeSubType)cast.CastStatus.CastStatus);
        }

        /// <summary>
        /// Checks whether the current user can delete the cast.
        /// </summary>
        public static bool UserCanDeleteCast(ts_DataUser user, ts_DataContract contract, Cast cast, Date date)
        {
            return UserCanDeleteCast(user, contract, date, cast.Status.Type);
        }

        /// <summary>
        /// Checks whether the current user can delete the cast.
        /// </summary>
        public static bool UserCanDeleteCast(ts_DataUser user, ts_DataContract contract, Date date, CastStatusTypeSubType status)
        {
            var (hasWriteRight, hasFullWriteRight) = HasDutyRosterWritePermission(user, contract, date);

            if (hasFullWriteRight)
                return true;

            if (hasWriteRight)
            {
                if (status == CastStatusTypeSubType.NotCast)
                    return true;

                // With only partial rights, a cast whose own status is SureCast is not deleted.
                return status != CastStatusTypeSubType.SureCast;
            }

            return false;
        }

        [CanBeNull]
        private static OrchestraSecurityOptions GetOrchestraSecurityOptions([CanBeNull] ts_DataPermission userGroup)
        {
            // Null or empty options give null instead of deserializing, so callers must handle a
            // missing settings object.
            if (userGroup == null || string.IsNullOrEmpty(userGroup.Options))
                return null;
            return ts_Serialization.DeserializeFromXmlString<OrchestraSecurityOptions>(userGroup.Options);
        }
    }
}
