// Services that Jalbenov4Utilities registers and the services resolve. Each part fills in the members it
// calls.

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
