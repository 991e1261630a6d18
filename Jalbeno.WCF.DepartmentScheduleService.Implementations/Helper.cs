/*
 * Decides what a user may do with department schedule data, based on the department permission
 * record the user holds whose owner group matches the relevant department's owner group. The
 * permission level comes from HasWritePermission: NoPermission denies, HasWritePermission grants
 * full access, and HasMutliPermission grants access only through work areas marked writable in the
 * XML Options string. The cast add and delete checks load the user's department permissions from
 * ts_evt.aktConnection and pass the matching record to the private HasWritePermission.
 * GetOrchestraSecurityOptions deserializes the Options string, and GetManageableInstrumentGroups
 * turns its work area ids into cached work area objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalbeno.DataClasses;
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
    public static class Helper
    {
        /// <summary>
        /// Builds the client-facing view of one department. CanRead is true for any level other
        /// than NoPermission, while CanWrite is true only for full HasWritePermission.
        /// ManageableInstrumentGroups is set only when Options is non-empty, and then only to the
        /// ids of writable work areas.
        /// </summary>
        public static DepartmentWithSecurityInfo GetDepartmentWithSecurityInfo(ts_DataPermission userGroup, ts_DataDepartment orchestra)
        {
            var item = new DepartmentWithSecurityInfo() { Name = orchestra.Name, DepartmentId = orchestra.DepartmentId };
            var orchestraSecurityOptions = String.IsNullOrEmpty(userGroup.Options) ? null : ts_Serialization.DeserializeFromXmlString<OrchestraSecurityOptions>(userGroup.Options);

            item.CanRead = userGroup.HasWritePermission != GroupRight.NoPermission;
            item.CanWrite = userGroup.HasWritePermission == GroupRight.HasWritePermission;
            if (orchestraSecurityOptions != null)
            {
                item.ManageableInstrumentGroups = orchestraSecurityOptions.WorkAreaPermissions.Where(n => n.IsWritable).Select(n => n.WorkAreaId).ToArray();
            }

            return item;
        }

        public static bool UserCanAddCast([NotNull] ts_DataUser user, [NotNull] ts_DataDepartment department, [NotNull] ts_DataContract contract)
        {
            // Picks the first permission whose owner group equals the department's owner group.
            // Both sides are compared as ts_DataClass. If nothing matches, userGroup stays null
            // and the check returns false.
            var userGroup = new ts_DataPermission_C(ts_evt.aktConnection, user, ts_DataPermission.ts_PermissionArea.Department).FirstOrDefault(g => (ts_DataClass)g.OwnerGroup == (ts_DataClass)department.OwnerGroup);
            return HasWritePermission(userGroup, contract);
        }

        /// <summary>
        /// A null group or NoPermission gives false. For HasMutliPermission, at least one writable
        /// work area must match a work area of one of the contract's ContractsPerso entries. For
        /// example, if work area 5 is writable and the contract has an entry in work area 5, the
        /// result is true; if the contract's only entry is in work area 7, it is false. Every other
        /// level falls through to true.
        /// </summary>
        private static bool HasWritePermission([CanBeNull] ts_DataPermission userGroup, [NotNull] ts_DataContract contract)
        {
            if (userGroup == null)
            {
                return false;
            }
            if (userGroup.HasWritePermission == GroupRight.NoPermission)
            {
                return false;
            }
            else if (userGroup.HasWritePermission == GroupRight.HasMutliPermission)
            {
                //allow adding cast to person with selected instrumentgroup access
                var orchestraSecurityOptions = GetOrchestraSecurityOptions(userGroup);
                // Without options or a permission list, a multi-permission user has no writable
                // work area, so access is denied.
                if (orchestraSecurityOptions == null || orchestraSecurityOptions.WorkAreaPermissions == null)
                {
                    return false;
                }
                else
                {
                    var canAddCast = orchestraSecurityOptions
                        .WorkAreaPermissions
                        .Any(n => n.IsWritable && contract.ContractsPerso.Any(nn => nn.WorkAreaId == n.WorkAreaId));

                    if (!canAddCast)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static bool UserCanAddCast([NotNull] ts_DataUser user, [NotNull] ts_DataContract contract, [CanBeNull] out ts_DataPermission userGroup)
        {
            // Matches a permission whose owner group equals the owner group of the department
            // behind any of the contract's work areas. If the contract spans several departments,
            // only the first matching permission in collection order is checked. The out parameter
            // receives that permission, or null when none matches.
            userGroup = new ts_DataPermission_C(ts_evt.aktConnection, user, ts_DataPermission.ts_PermissionArea.Department)
                .FirstOrDefault(g => contract.ContractsPerso.Any(n => (ts_DataClass)n.WorkArea.Department.OwnerGroup == (ts_DataClass)g.OwnerGroup));
            return HasWritePermission(userGroup, contract);
        }

        public static bool UserCanAddCast([NotNull] ts_DataUser user, [NotNull] ts_DataContract contract)
        {
            // Discards the matched permission and keeps only the yes/no answer.
            return UserCanAddCast(user, contract, out _);
        }

        /// <summary>
        /// Full write permission allows deleting any cast whatever its status. Otherwise, a user
        /// who passes the add check may delete only casts whose status is Free. A user who fails
        /// the add check may not delete at all.
        /// </summary>
        public static bool UserCanDeleteCast([NotNull] ts_DataUser user, [NotNull] ts_DataContract contract, [NotNull] Jalbeno.DataClasses.Dispo.ts_DataCast cast)
        {
            var userGroup = new ts_DataPermission_C(ts_evt.aktConnection, user, ts_DataPermission.ts_PermissionArea.Department)
                .FirstOrDefault(g => contract.ContractsPerso.Any(n => (ts_DataClass)n.WorkArea.Department.OwnerGroup == (ts_DataClass)g.OwnerGroup));

            if (userGroup == null)
            {
                return false;
            }
            if (userGroup.HasWritePermission == GroupRight.HasWritePermission)
            {
                //allow changing of casts
                return true;
            }
            //if the user is allowed to add cast, he's also allowed to delete "free" casts
            if (HasWritePermission(userGroup, contract))
            {
                if (cast.CastStatus.CastStatus != Jalbeno.DataClasses.Dispo.ts_DataCastStatus.CastStatusTyp.Free)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the same rule as the overload above, but to the Cast data contract, whose status
        /// is read from Status.Type instead of CastStatus.
        /// </summary>
        public static bool UserCanDeleteCast([NotNull] ts_DataUser user, [NotNull] ts_DataContract contract, [NotNull] Cast cast)
        {
            var userGroup = new ts_DataPermission_C(ts_evt.aktConnection, user, ts_DataPermission.ts_PermissionArea.Department)
                .FirstOrDefault(g => contract.ContractsPerso.Any(n => (ts_DataClass)n.WorkArea.Department.OwnerGroup == (ts_DataClass)g.OwnerGroup));

            if (userGroup == null)
            {
                return false;
            }
            if (userGroup.HasWritePermission == GroupRight.HasWritePermission)
            {
                //allow changing of casts
                return true;
            }
            //if the user is allowed to add cast, he's also allowed to delete "free" casts
            if (HasWritePermission(userGroup, contract))
            {
                if (cast.Status.Type != CastStatusTypeSubType.Free)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null both for a missing group and for empty Options, so callers must handle null
        /// either way.
        /// </summary>
        [CanBeNull]
        public static OrchestraSecurityOptions GetOrchestraSecurityOptions([CanBeNull] ts_DataPermission userGroup)
        {
            if (userGroup == null)
            {
                return null;
            }
            else if (String.IsNullOrEmpty(userGroup.Options))
            {
                return null;
            }
            else
            {
                return ts_Serialization.DeserializeFromXmlString<OrchestraSecurityOptions>(userGroup.Options);
            }
        }

        /// <summary>
        /// Never returns null. The result is empty when there are no options or no permission list.
        /// Otherwise it looks up every listed work area id in the data cache, whether or not that
        /// area is writable, unlike the IsWritable filter used for ManageableInstrumentGroups.
        /// </summary>
        [NotNull]
        public static IEnumerable<ts_DataWorkArea> GetManageableInstrumentGroups([CanBeNull] ts_DataPermission userGroup)
        {
            var orchestraSecurityOptions = GetOrchestraSecurityOptions(userGroup);
            if (orchestraSecurityOptions == null || orchestraSecurityOptions.WorkAreaPermissions == null)
            {
                return Enumerable.Empty<ts_DataWorkArea>();
            }
            else
            {
                return ts_evt.DataCache.GetDataByPrimaryKeysOrDefault<ts_DataWorkArea_C, ts_DataWorkArea>(
                    orchestraSecurityOptions.WorkAreaPermissions.Select(n => n.WorkAreaId));
            }
        }
    }
}
