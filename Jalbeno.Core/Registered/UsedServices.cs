// Services that Jalbenov4Utilities registers and the services resolve, with only the members the services
// call.

namespace Jalbeno.Core.Settings
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Web.Hosting;

    public interface ISettingsService
    {
        /// <summary>
        /// The folder under which the attachment services store their files.
        /// </summary>
        string AttachmentStorageRoot { get; }
    }

    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// The setting AttachmentStorageRoot of the web folder's Config/settings.attachmentservice.config; a
        /// relative path is relative to the web folder.
        /// </summary>
        public string AttachmentStorageRoot
        {
            get
            {
                var webDir = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
                var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(webDir, "Config", "settings.attachmentservice.config") };
                var settings = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None).AppSettings.Settings;
                return Path.Combine(webDir, settings["AttachmentStorageRoot"].Value);
            }
        }
    }
}

namespace Jalbeno.Core
{
    using System;
    using System.Drawing;

    public interface IColorService
    {
        /// <summary>
        /// The background colour (ARGB) of a day in a schedule.
        /// </summary>
        int GetDayBackColor(DateTime day);
    }

    /// <summary>
    /// Weekend days are grey, the others white.
    /// </summary>
    public class ColorService : IColorService
    {
        public int GetDayBackColor(DateTime day)
        {
            var isWeekend = day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday;
            return (isWeekend ? Color.LightGray : Color.White).ToArgb();
        }
    }
}

namespace Jalbeno.Core.Interfaces
{
    using System.IO;
    using Jalbeno.DataClasses.Plan;
    using Jalbeno.DataClasses.Security;
    using Jalbeno.Framework.Tools;

    public interface IPlanPermissionsSettingsService
    {
        /// <summary>
        /// True when a permission of the plan that is shown in the web, given to one of the user's groups or to
        /// the public, covers the whole period.
        /// </summary>
        bool IsUserAllowedToOutputSchedule(ts_DataUser user, ts_DataPlanLayout plan, Zeitraum period);
    }

    public interface IDailyScheduleService
    {
        /// <summary>
        /// The document of the daily schedule's days, as PDF or else in the current document format.
        /// </summary>
        Stream CreateDocumentForTheaWeb(DailySchedulePlanConfiguration configuration, bool pdf);
    }
}

namespace Jalbeno.Disposition
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Jalbeno.DataClasses;
    using Jalbeno.DataClasses.Dispo;
    using Jalbeno.DataClasses.Global;
    using Jalbeno.DataClasses.Perso;

    public interface ICastService
    {
        ts_DataCastStatus GetOrchestraCastStatusForScheduler();
        ts_DataCastStatus GetOrchestraCastStatusForRestrictedScheduler();
    }

    /// <summary>
    /// A scheduler with full rights casts for sure: the first cast status (by Sort) of type SureCast. One with
    /// restricted rights, who schedules through a duty roster, casts not yet for sure: the first of type NotCast.
    /// </summary>
    public class CastService : ICastService
    {
        public ts_DataCastStatus GetOrchestraCastStatusForScheduler() => GetFirstCastStatus(ts_DataCastStatus.CastStatusTyp.SureCast);

        public ts_DataCastStatus GetOrchestraCastStatusForRestrictedScheduler() => GetFirstCastStatus(ts_DataCastStatus.CastStatusTyp.NotCast);

        private static ts_DataCastStatus GetFirstCastStatus(ts_DataCastStatus.CastStatusTyp type)
        {
            return ts_evt.DataCache.GetMasterDataList<ts_DataCastStatus_C, ts_DataCastStatus>()
                .OrderBy(s => s.Sort)
                .First(s => s.CastStatus == type);
        }
    }

    public interface IActivityDepartmentInformationService
    {
        double GetShiftCount(ts_DataActivity activity, ts_DataDepartment department);
    }

    public class ActivityDepartmentInformationService : IActivityDepartmentInformationService
    {
        /// <summary>
        /// The shifts stored for the activity and the department; one when none are stored.
        /// </summary>
        public double GetShiftCount(ts_DataActivity activity, ts_DataDepartment department)
        {
            return DataMapping.Load<ts_DataActivityDepartmentInformation>(ts_evt.aktConnection,
                    "activityid = @p0 AND departmentid = @p1", activity.ActivityId, department.DepartmentId)
                .FirstOrDefault()?.ShiftCount ?? 1;
        }
    }

    public interface IDepartmentScheduleService
    {
        void SaveWorkAreaFilter(int userId, int departmentId, int[] selectedWorkAreaIds);

        /// <summary>
        /// The ids of the work areas the user selected in the department's schedule; null when none were saved.
        /// </summary>
        IEnumerable<int> GetWorkAreaFilter(int userId, int departmentId);
    }

    /// <summary>
    /// Keeps each user's work area filter per department as a setting owned by the user.
    /// </summary>
    public class DepartmentScheduleService : IDepartmentScheduleService
    {
        private const string SettingsModule = "DepartmentSchedule";

        public void SaveWorkAreaFilter(int userId, int departmentId, int[] selectedWorkAreaIds)
        {
            ts_DataSetting_C.SetGlobalSetting(SettingsModule, "WorkAreaFilter." + departmentId, userId.ToString(), string.Join(",", selectedWorkAreaIds));
        }

        public IEnumerable<int> GetWorkAreaFilter(int userId, int departmentId)
        {
            var value = (string)ts_DataSetting_C.GetGlobalSetting(SettingsModule, "WorkAreaFilter." + departmentId, userId.ToString(), null);
            return value?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);
        }
    }
}

namespace Jalbeno.Perso.EinsatzPlan.DutyRosterPolicies
{
    using System.Collections.Generic;
    using System.Linq;
    using Jalbeno.DataClasses.Perso;

    /// <summary>
    /// A rule a duty roster entry is checked against; each breach is a warning.
    /// </summary>
    public interface IDutyRosterEntryValidationRule
    {
        IEnumerable<IDutyRosterEntryWarning> Validate(ts_DataContractDepartment contractDepartment, DutyDay entry);
    }

    /// <summary>
    /// The work of a day adds up to at most 10 hours.
    /// </summary>
    public class DutyRosterSumValueValidationRule : IDutyRosterEntryValidationRule
    {
        public IEnumerable<IDutyRosterEntryWarning> Validate(ts_DataContractDepartment contractDepartment, DutyDay entry)
        {
            if (entry.RegularWorkingTimeMinutes + entry.OtherWorkingMinutes > 600)
            {
                yield return new DutyRosterEntryWarning("More than 10 hours of work on the day.", 2, -1);
            }
        }
    }

    /// <summary>
    /// Each work shift is booked on a shift type (time account).
    /// </summary>
    public class AccountValueValidationRule : IDutyRosterEntryValidationRule
    {
        public IEnumerable<IDutyRosterEntryWarning> Validate(ts_DataContractDepartment contractDepartment, DutyDay entry) =>
            entry.WorkShifts.Where(s => !s.IsEmpty && s.ShiftTypeId == null)
                .Select(s => new DutyRosterEntryWarning($"Shift {s.Shift} has no shift type.", 1, s.Shift - 1));
    }

    /// <summary>
    /// Each work shift lies in the days the contract is served in the work area.
    /// </summary>
    public class DutyRosterShiftInDefaultPeriodValueValidationRule : IDutyRosterEntryValidationRule
    {
        public IEnumerable<IDutyRosterEntryWarning> Validate(ts_DataContractDepartment contractDepartment, DutyDay entry) =>
            entry.WorkShifts.Where(s => s.Period.HasValue
                                        && (s.Period.Value.Start.Date < contractDepartment.Start.Date || s.Period.Value.End.Date > contractDepartment.End.Date))
                .Select(s => new DutyRosterEntryWarning($"Shift {s.Shift} lies outside the contract's days in the work area.", 1, s.Shift - 1));
    }
}
