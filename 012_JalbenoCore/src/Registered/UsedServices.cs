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
    public interface IPlanPermissionsSettingsService { }
    public interface IDailyScheduleService { }
}

namespace Jalbeno.Core.Plan
{
    public class PlanPermissionsSettingsService : Interfaces.IPlanPermissionsSettingsService { }
    public class DailyScheduleService : Interfaces.IDailyScheduleService { }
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
