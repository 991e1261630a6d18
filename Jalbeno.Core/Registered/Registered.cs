// Services that Jalbenov4Utilities registers and no operation of this back end calls, in the namespaces
// that Jalbeno.WCF.Common imports.
using Jalbeno.Core.FieldConverter.Converter;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.Framework.Converter.Interfaces;

namespace Jalbeno.Core.License
{
    /// <summary>
    /// Declares no members, so LicenseManager meets it with an empty body and an instance offers no
    /// operations.
    /// </summary>
    public interface ILicenseManager { }
    public class LicenseManager : ILicenseManager { }
}

namespace Jalbeno.Core.Messaging.Interfaces
{
    /// <summary>
    /// An empty interface, implemented by WinFormsMessageService below.
    /// </summary>
    public interface IMessageService { }
}

namespace Jalbeno.Core.Messaging
{
    /// <summary>
    /// The qualified name is looked up from Jalbeno.Core.Messaging outward, so it reaches
    /// Jalbeno.Core.Messaging.Interfaces before Jalbeno.Core.Interfaces.
    /// </summary>
    public class WinFormsMessageService : Interfaces.IMessageService { }
}

namespace Jalbeno.Core.Commands
{
    /// <summary>
    /// ISecurityService and SecurityService hold nothing, so resolving the interface yields an
    /// object with no members.
    /// </summary>
    public interface ISecurityService { }
    public class SecurityService : ISecurityService { }
}

namespace Jalbeno.Core.Plan
{
    /// <summary>
    /// Each interface here pairs with a class of the same name without the leading I, and none of
    /// them has members.
    /// </summary>
    public interface IActivityBasedPlanService { }
    public class ActivityBasedPlanService : IActivityBasedPlanService { }

    public interface IPlanService { }
    public class PlanService : IPlanService { }
}

namespace Jalbeno.Core.PlanGenerator
{
    /// <summary>
    /// Another empty pair; the class adds nothing beyond implementing the interface.
    /// </summary>
    public interface IActivityBasedPlanGeneratorService { }
    public class ActivityBasedPlanGeneratorService : IActivityBasedPlanGeneratorService { }
}

namespace Jalbeno.Core.FieldConverter
{
    public interface IConverterFieldSettingsSerializerService { }
    /// <summary>
    /// The class name drops the Service suffix that its interface carries.
    /// </summary>
    public class ConverterFieldSettingsSerializer : IConverterFieldSettingsSerializerService { }
}

namespace Jalbeno.Core.FieldConverter.Converter
{
    public class ResourceObjectConverter { }
    /// <summary>
    /// An empty body satisfies IConverterFactory&lt;ts_DataResourceObject,
    /// ResourceObjectConverter&gt; only because that interface asks nothing the class must supply;
    /// ResourceObjectConverter itself has no members.
    /// </summary>
    public class ResourceObjectConverterFactory : IConverterFactory<ts_DataResourceObject, ResourceObjectConverter> { }
}

namespace Jalbeno.Core.Forms.Documents
{
    public interface IDocumentBuilder { }
    public class DocumentBuilder : IDocumentBuilder { }
}

namespace Jalbeno.Core.History
{
    public interface IHistoryService { }
    public class HistoryService : IHistoryService { }
}

namespace Jalbeno.Core.Services.Common
{
    public interface IProductionDepartmentInformationService { }
    public class ProductionDepartmentInformationService : IProductionDepartmentInformationService { }
}

namespace Jalbeno.Core.Services.Attachments
{
    /// <summary>
    /// One empty interface and class for each kind of attachment owner, from persons to templates;
    /// none declares how attachments are handled.
    /// </summary>
    public interface IPersonAttachmentToolsService { }
    public class PersonAttachmentToolsService : IPersonAttachmentToolsService { }
    public interface IOrderAttachmentToolsService { }
    public class OrderAttachmentToolsService : IOrderAttachmentToolsService { }
    public interface IResourceAttachmentToolsService { }
    public class ResourceAttachmentToolsService : IResourceAttachmentToolsService { }
    public interface IResourceContainerAttachmentToolsService { }
    public class ResourceContainerAttachmentToolsService : IResourceContainerAttachmentToolsService { }
    public interface IResourceObjectAttachmentToolsService { }
    public class ResourceObjectAttachmentToolsService : IResourceObjectAttachmentToolsService { }
    public interface IRoleJobStepAttachmentToolsService { }
    public class RoleJobStepAttachmentToolsService : IRoleJobStepAttachmentToolsService { }
    public interface IStageAttachmentToolsService { }
    public class StageAttachmentToolsService : IStageAttachmentToolsService { }
    public interface IProductionAttachmentToolsService { }
    public class ProductionAttachmentToolsService : IProductionAttachmentToolsService { }
    public interface IContractDocumentAttachmentToolsService { }
    public class ContractDocumentAttachmentToolsService : IContractDocumentAttachmentToolsService { }
    public interface ITravelStepAttachmentToolsService { }
    public class TravelStepAttachmentToolsService : ITravelStepAttachmentToolsService { }
    public interface ITemplateAttachmentToolsService { }
    public class TemplateAttachmentToolsService : ITemplateAttachmentToolsService { }
}

namespace Jalbeno.Core.Features
{
    /// <summary>
    /// Two empty feature pairs; FeatureService and UserFeatureService share nothing.
    /// </summary>
    public interface IFeatureService { }
    public class FeatureService : IFeatureService { }
    public interface IUserFeatureService { }
    public class UserFeatureService : IUserFeatureService { }
}

namespace Jalbeno.Contract
{
    /// <summary>
    /// Three empty pairs declared in Jalbeno.Contract rather than under Jalbeno.Core.
    /// </summary>
    public interface IContractService { }
    public class ContractService : IContractService { }
    public interface IContractDataService { }
    public class ContractDataService : IContractDataService { }
    public interface IContractExportManager { }
    public class ContractExportManager : IContractExportManager { }
}

namespace Jalbeno.Perso.Services
{
    public interface IPersStateService { }
    public class PersStateService : IPersStateService { }
    public interface ITimeAccountEntryDataService { }
    public class TimeAccountEntryDataService : ITimeAccountEntryDataService { }
    /// <summary>
    /// Interfaces.IWorkShiftDataService resolves to Jalbeno.Perso.Services.Interfaces, declared
    /// just below; unlike its neighbours, this class pairs with an interface in a separate
    /// namespace.
    /// </summary>
    public class WorkShiftDataService : Interfaces.IWorkShiftDataService { }
}

namespace Jalbeno.Perso.Services.Interfaces
{
    public interface IWorkShiftDataService { }
}

namespace Jalbeno.Perso.EinsatzPlan
{
    public interface IShiftService { }
    public class ShiftService : IShiftService { }
}

namespace Jalbeno.Perso.FormulaInformation
{
    /// <summary>
    /// Four formula information classes share this empty interface, so a collection of
    /// IFormulaInformation can hold any of them, though none of them adds members.
    /// </summary>
    public interface IFormulaInformation { }
    public class DifficultyBonusFormulaInformation : IFormulaInformation { }
    public class SalaryOfDayFormulaInformation : IFormulaInformation { }
    public class DebitReportFormulaInformation : IFormulaInformation { }
    public class ExtraTimeByRulesFormulaInformation : IFormulaInformation { }
    /// <summary>
    /// The repository pair declares nothing, so it stores and returns no formula information.
    /// </summary>
    public interface IFormulaInformationRepository { }
    public class FormulaInformationRepository : IFormulaInformationRepository { }
}
