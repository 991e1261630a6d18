/*
 * Sets up process-wide state for the WCF services. It opens a shared database connection held in
 * static members of ts_evt, and it builds a Unity container filled with service registrations.
 * Initialize runs each of these two steps under its own lock until that step first succeeds, so a
 * step that throws is tried again on a later call. InitializeContainer can also be called directly
 * with an existing container: it adds the logging extension and the service locator first, then
 * registers the services. GetFullDatabaseIdentifier opens a separate short-lived connection from
 * the same settings and closes it before returning.
 */
using Jalbeno.Core;
using Jalbeno.Core.Attachments;
using Jalbeno.Core.Channel;
using Jalbeno.Core.Composite;
using Jalbeno.Core.Documents;
using Jalbeno.Core.FieldConverter;
using Jalbeno.Core.FieldConverter.Converter;
using Jalbeno.Core.Forms;
using Jalbeno.Framework;
using Jalbeno.Core.Forms.Documents;
using Jalbeno.Core.Helpers;
using Jalbeno.Core.History;
using Jalbeno.Core.Interfaces;
using Jalbeno.Core.Mailing;
using Jalbeno.Core.Messaging;
using Jalbeno.Core.Messaging.Composite;
using Jalbeno.Core.Messaging.Interfaces;
using Jalbeno.Core.Plan;
using Jalbeno.Core.PlanGenerator;
using Jalbeno.Core.Sec.Composite;
using Jalbeno.Core.Services;
using Jalbeno.Core.Services.Attachments;
using Jalbeno.Core.Services.Common;
using Jalbeno.Core.Settings;
using Jalbeno.Core.Timings;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Contact;
using Jalbeno.DataClasses.Conveyor;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Interfaces;
using Jalbeno.DataClasses.Perso.DutyRosterPolicies;
using Jalbeno.DataClasses.Perso.Report;
using Jalbeno.DataClasses.Security;
using Jalbeno.DataClasses.Security.Entities;
using Jalbeno.DataClasses.Security.Entities.Interfaces;
using Jalbeno.Disposition;
using Jalbeno.Framework.Composite;
using Jalbeno.Framework.Composite.Events;
using Jalbeno.Framework.Composite.Ioc;
using Jalbeno.Framework.Converter;
using Jalbeno.Framework.Converter.Interfaces;
using Jalbeno.Framework.Interfaces;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.Framework.Threading.Extentions;
using Jalbeno.Kontakt;
using Jalbeno.Kontakt.Services;
using Jalbeno.Contract;
using Jalbeno.Dispo.WebCalendar;
using Jalbeno.Perso;
using Jalbeno.Perso.EinsatzPlan;
using Jalbeno.Perso.EinsatzPlan.DutyRosterPolicies;
using Jalbeno.Perso.FormulaInformation;
using Jalbeno.Perso.Services;
using Jalbeno.Perso.Services.Interfaces;
using Jalbeno.Disposition.Mail;
using Jalbeno.Dispo.Appointments;
using Jalbeno.Dispo.Cast;
using Jalbeno.Dispo.Activities;
using Jalbeno.Core.License;
using Jalbeno.Framework.Authentication.Entities.Interfaces;
using Jalbeno.Framework.Authentication.Services;
using Jalbeno.Core.Features;
using Jalbeno.Core.Helper;
using Jalbeno.Dispo.ActivityRequests;
using Jalbeno.Dispo.Plan;
using Jalbeno.Framework.Common;
using Jalbeno.Framework.Composite.Unity;
using Jalbeno.WCF.Common.Properties;
using Unity;
using Unity.Extension;
using Unity.Lifetime;

namespace Jalbeno.WCF.Common
{
    /// <summary>
    /// The class has no instance state. The two lock objects and the two flags below are static, so
    /// every caller in the AppDomain shares them.
    /// </summary>
    public static class Jalbenov4Utilities
    {
        /// <summary>
        /// Each initialization step has its own lock. Initialize takes the two locks one after the
        /// other and never nests them, so a slow database connect does not hold the container lock.
        /// </summary>
        private static readonly object DatabaseSyncObject = new object();
        private static readonly object ContainerSyncObject = new object();

        /// <summary>
        /// These flags are set only after their step returns, so if ConnectToJalbeno or
        /// InitializeContainer throws, the flag stays false and the next Initialize call tries that
        /// step again.
        /// </summary>
        private static bool isDatabaseInitialized;
        /// <summary>
        /// This flag is read and written only inside the ContainerSyncObject lock in Initialize. A
        /// direct call to InitializeContainer neither checks nor sets it.
        /// </summary>
        private static bool isContainerInitialized;

        /// <summary>
        /// Maps interfaces to implementations in the given container. Registrations with
        /// ContainerControlledLifetimeManager yield one shared instance per container.
        /// Registrations without a lifetime manager, such as IConverterContext, IValidationService
        /// and INotificationService, yield a new instance on each resolve. Named registrations let
        /// several implementations of one interface sit side by side.
        /// </summary>
        private static void InitializeServices(UnityContainer unityContainer)
        {
            // One extension object is registered under three interfaces. Code asking for any of
            // IContainerExtension, IContainerRegistry or IContainerProvider therefore gets the
            // same wrapper around this same container.
            UnityContainerExtension containerExtension = new UnityContainerExtension(unityContainer);
            unityContainer.RegisterInstance<IContainerExtension>(containerExtension);
            unityContainer.RegisterInstance<IContainerRegistry>(containerExtension);
            unityContainer.RegisterInstance<IContainerProvider>(containerExtension);

            // The license manager is registered as a per-container singleton, so every service
            // resolving ILicenseManager shares one instance.
            unityContainer.RegisterType<ILicenseManager, LicenseManager>(new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IMessageService, WinFormsMessageService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<Jalbeno.Core.Commands.ISecurityService, Jalbeno.Core.Commands.SecurityService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IActivityService, ActivityService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IActivityBasedPlanService, ActivityBasedPlanService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IActivityBasedPlanGeneratorService, ActivityBasedPlanGeneratorService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IConverterConditionSerializerService, ConverterConditionSerializerService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IPlanPermissionsSettingsService, PlanPermissionsSettingsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ISettingsService, SettingsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IColorService, ColorService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ISerializerService, XmlSerializerService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IConverterConditionSerializerService, ConverterConditionSerializerService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IConverterFieldSettingsSerializerService, ConverterFieldSettingsSerializer>(new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IPersStateService, PersStateService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IDocumentBuilder, DocumentBuilder>(new ContainerControlledLifetimeManager());
            //is a no-op stub in WCF
            unityContainer.RegisterType<Jalbeno.Core.Services.IFileService, NoOpFileService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IDailyScheduleService, DailyScheduleService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IAppointmentService, AppointmentService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IWebCalendarService, WebCalendarService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ICastService, CastService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IProductionDepartmentInformationService, ProductionDepartmentInformationService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IActivityDepartmentInformationService, ActivityDepartmentInformationService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IPlanService, PlanService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IDepartmentScheduleService, DepartmentScheduleService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IUserService, UserService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IActivityRequestNotifyingService, NoOpActivityRequestNotifyingService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IPlanPermissionsSettingsService, PlanPermissionsSettingsService>(new ContainerControlledLifetimeManager());
            // These grouping registrations are named and carry no lifetime manager. Each resolve
            // by name builds a new grouping, and Unity's ResolveAll returns one of each. No
            // unnamed IActivityListGrouping mapping is registered here.
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingProduction>("ActivityGroupingProduction");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingMonth>("ActivityGroupingMonth");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingDate>("ActivityGroupingDate");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingDayOfWeek>("ActivityGroupingDayOfWeek");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingSubscriptionsName>("ActivityGroupingSubscriptionsName");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingSubscriptionsSort>("ActivityGroupingSubscriptionsSort");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingSubSubscriptionsName>("ActivityGroupingSubSubscriptionsName");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingStages>("ActivityGroupingStages");
            unityContainer.RegisterType<IActivityListGrouping, ActivityGroupingStageGroups>("ActivityGroupingStageGroups");
            unityContainer.RegisterType<IHistoryService, HistoryService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ICastAndPersStatusPlanService, CastAndPersStatusPlanService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IActivityListCreator, ActivityListCreator>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IContractService, ContractService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IContractDataService, ContractDataService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ITimeAccountEntryDataService, TimeAccountEntryDataService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IServiceProxyWrapperFactory, ServiceProxyWrapperFactory>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IPersonAttachmentToolsService, PersonAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IOrderAttachmentToolsService, OrderAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IResourceAttachmentToolsService, ResourceAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IResourceContainerAttachmentToolsService, ResourceContainerAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IResourceObjectAttachmentToolsService, ResourceObjectAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IRoleJobStepAttachmentToolsService, RoleJobStepAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IStageAttachmentToolsService, StageAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IProductionAttachmentToolsService, ProductionAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IContractDocumentAttachmentToolsService, ContractDocumentAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ITravelStepAttachmentToolsService, TravelStepAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<ITemplateAttachmentToolsService, TemplateAttachmentToolsService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IContractExportManager, ContractExportManager>(new ContainerControlledLifetimeManager());

            // The event aggregator is a per-container singleton. Publishers and subscribers
            // resolved from this container reach the same instance and so see each other's events.
            unityContainer.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IDocumentOutputService, DocumentOutputService>(new ContainerControlledLifetimeManager());
            // The document compatibility modes are registered only by name, so a caller must pick
            // one by its registration name or enumerate them all.
            unityContainer.RegisterType<IDocumentCompatibilityMode, Office97To2003CompatibilityMode>("Office97To2003CompatibilityMode");
            unityContainer.RegisterType<IDocumentCompatibilityMode, Office2007To2013CompatibilityMode>("Office2007To2013CompatibilityMode");
            unityContainer.RegisterType<IDocumentCompatibilityMode, OpenOfficeCompatibilityMode>("OpenOfficeCompatibilityMode");
            unityContainer.RegisterType<IWorkShiftDataService, WorkShiftDataService>(new ContainerControlledLifetimeManager());

            unityContainer.RegisterType<IShell, NoOpShell>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IFeatureService, FeatureService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IUserFeatureService, UserFeatureService>(new ContainerControlledLifetimeManager());
            // Formula information entries are named registrations, while the repository registered
            // below is a singleton. Anything that enumerates IFormulaInformation through the
            // container sees all four entries.
            unityContainer.RegisterType<IFormulaInformation, DifficultyBonusFormulaInformation>("DifficultyBonusFormulaInformation");
            unityContainer.RegisterType<IFormulaInformation, SalaryOfDayFormulaInformation>("SalaryOfDayFormulaInformation");
            unityContainer.RegisterType<IFormulaInformation, DebitReportFormulaInformation>("DebitReportFormulaInformation");
            unityContainer.RegisterType<IFormulaInformation, ExtraTimeByRulesFormulaInformation>("ExtraTimeByRulesFormulaInformation");
            unityContainer.RegisterType<IFormulaInformationRepository, FormulaInformationRepository>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IWebCalendarDataProviderManager, WebCalendarDataProviderManager>(new ContainerControlledLifetimeManager());
            // Two named web calendar providers sit beside the singleton provider manager
            // registered just above. Each name resolves to its own provider type.
            unityContainer.RegisterType<IWebCalendarDataProvider, PublicActivityWebCalendarDataProvider>("PublicActivityWebCalendarDataProvider");
            unityContainer.RegisterType<IWebCalendarDataProvider, PersonalAppointmentsWebCalendarProvider>("PersonalAppointmentsWebCalendarProvider");
            unityContainer.RegisterType<IPersonAppointmentRepository, PersonAppointmentRepository>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<IShiftService, ShiftService>(new ContainerControlledLifetimeManager());
            unityContainer.RegisterType<Jalbeno.Perso.DutyRosterRelease.IDutyRosterReleaseService, Jalbeno.Perso.DutyRosterRelease.DutyRosterReleaseService>(new ContainerControlledLifetimeManager());
            // The validation rule names carry a "Jalbeno." prefix, unlike the other named
            // registrations, so lookups by name must include it.
            unityContainer.RegisterType<IDutyRosterEntryValidationRule, DutyRosterSumValueValidationRule>("Jalbeno.DutyRosterSumValueValidationRule");
            unityContainer.RegisterType<IDutyRosterEntryValidationRule, AccountValueValidationRule>("Jalbeno.AccountValueValidationRule");
            unityContainer.RegisterType<IDutyRosterEntryValidationRule, DutyRosterShiftInDefaultPeriodValueValidationRule>("Jalbeno.DutyRosterShiftInDefaultPeriodValueValidationRule");
            // IConverterContext has no lifetime manager, so each resolve, including each
            // constructor injection, gets a fresh context rather than a shared one.
            unityContainer.RegisterType<IConverterContext, ConverterContext>();
            // The factory is registered against one closed generic interface. Only that exact
            // pairing of ts_DataResourceObject and ResourceObjectConverter resolves to
            // ResourceObjectConverterFactory.
            unityContainer.RegisterType<IConverterFactory<ts_DataResourceObject, ResourceObjectConverter>, ResourceObjectConverterFactory>(new ContainerControlledLifetimeManager());
            // The validation and notification services are transient here, so each resolve builds
            // a new instance, unlike most of the services above.
            unityContainer.RegisterType<IValidationService, ValidationService>();
            unityContainer.RegisterType<INotificationService, NotificationService>();
        }

        /// <summary>
        /// Adds the logging extension to the container and then calls InitializeServiceLocator on
        /// it. InitializeContainer runs this before any service registration, so the extension is
        /// already in place when InitializeServices starts.
        /// </summary>
        private static void InitializeUnityContainer(UnityContainer unityContainer)
        {
            unityContainer.AddNewExtension<LogExtension>();
            unityContainer.InitializeServiceLocator();
        }

        /// <summary>
        /// Assigns the shared connection and then the security object to static members of ts_evt,
        /// replacing any earlier values. If the TsDBA constructor throws, neither assignment
        /// happens and the exception reaches Initialize, which leaves isDatabaseInitialized false.
        /// </summary>
        private static void ConnectToJalbeno()
        {
            ts_evt.aktConnection = new TsDBA(GetConnectionInfo());
            ts_evt.Security = new ts_Security();
        }
        
        /// <summary>
        /// Builds a new ConnectionInfo from the application settings on every call. The shared
        /// connection and GetFullDatabaseIdentifier therefore read the same server, database, user
        /// and password values. The UseSSPI setting is mapped onto UseIntegratedSecurity.
        /// </summary>
        private static ConnectionInfo GetConnectionInfo()
        {
            return new ConnectionInfo
            {
                DatabaseName = Jalbeno.WCF.Common.Properties.Settings.Default.Database,
                ServerName = Jalbeno.WCF.Common.Properties.Settings.Default.Server,
                UserName = Jalbeno.WCF.Common.Properties.Settings.Default.User,
                Password = Jalbeno.WCF.Common.Properties.Settings.Default.Password,
                UseIntegratedSecurity = Jalbeno.WCF.Common.Properties.Settings.Default.UseSSPI
            };
        }

        /// <summary>
        /// Callers may call this repeatedly and from several threads. Each flag is checked and set
        /// inside its own lock, so the first caller runs the step and concurrent callers wait, then
        /// see the flag set and skip it. The database step always comes first. If it throws, the
        /// exception propagates and the container step does not run on that call.
        /// </summary>
        public static void Initialize()
        {
            lock (DatabaseSyncObject)
            {
                if (!isDatabaseInitialized)
                {
                    ConnectToJalbeno();
                    // The flag is set only after ConnectToJalbeno returns without throwing.
                    isDatabaseInitialized = true;
                }
            }

            lock (ContainerSyncObject)
            {
                if (!isContainerInitialized)
                {
                    // Passing null makes InitializeContainer create a new container. This class
                    // keeps no reference to that container.
                    InitializeContainer(null);
                    isContainerInitialized = true;
                }
            }
        }

        /// <summary>
        /// Fills a container with the logging extension, the service locator and all service
        /// registrations. When the argument is null, a new container is created and used. This
        /// method does not consult isContainerInitialized, so each direct call runs the whole setup
        /// again on whichever container it is given.
        /// </summary>
        public static void InitializeContainer(UnityContainer unityContainer)
        {
            if (unityContainer == null)
            {
                unityContainer = new UnityContainer();
            }

            InitializeUnityContainer(unityContainer);
            // Services are registered only after InitializeUnityContainer has added the extension
            // and the service locator to this container.
            InitializeServices(unityContainer);
        }

        /// <summary>
        /// Returns the identifier reported by a connection it opens itself, independent of
        /// ts_evt.aktConnection, so it can be called whether or not Initialize has run. A null
        /// identifier becomes an empty string. The connection is closed on every path, including
        /// when the lookup throws.
        /// </summary>
        public static string GetFullDatabaseIdentifier()
        {
            var connectionInfo = GetConnectionInfo();

            // dba starts as null so that, if the constructor throws, the finally block skips
            // CloseConnection instead of calling it on a missing object.
            TsDBA dba = null;
            try
            {
                // The false argument is passed to the TsDBA constructor here. The shared
                // connection in ConnectToJalbeno is built without it.
                dba = new TsDBA(connectionInfo, false);
                // Callers never receive null here. For example, a null identifier comes back as
                // "".
                return dba.GetFullDatabaseIdentifier() ?? string.Empty;
            }
            finally
            {
                // Any exception from closing is swallowed. It cannot replace the value being
                // returned or an exception already thrown by the lookup.
                try
                {
                    dba?.CloseConnection();
                }
                catch
                {
                    // ignored
                }
            }
        }
    }
}
