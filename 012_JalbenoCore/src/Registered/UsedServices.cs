// Services that Jalbenov4Utilities registers and the services resolve. Each part fills in the members it
// calls.

namespace Jalbeno.Core.Settings
{
    public interface ISettingsService { }
    public class SettingsService : ISettingsService { }
}

namespace Jalbeno.Core
{
    public interface IColorService { }
    public class ColorService : IColorService { }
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
    public interface ICastService { }
    public class CastService : ICastService { }

    public interface IActivityDepartmentInformationService { }
    public class ActivityDepartmentInformationService : IActivityDepartmentInformationService { }

    public interface IDepartmentScheduleService { }
    public class DepartmentScheduleService : IDepartmentScheduleService { }
}

namespace Jalbeno.Perso.EinsatzPlan.DutyRosterPolicies
{
    public interface IDutyRosterEntryValidationRule { }
    public class DutyRosterSumValueValidationRule : IDutyRosterEntryValidationRule { }
    public class AccountValueValidationRule : IDutyRosterEntryValidationRule { }
    public class DutyRosterShiftInDefaultPeriodValueValidationRule : IDutyRosterEntryValidationRule { }
}
