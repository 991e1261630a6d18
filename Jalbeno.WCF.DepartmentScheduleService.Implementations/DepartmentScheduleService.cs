/*
 * Exposes the department schedule to service clients. It builds a month grid of day and activity
 * columns against department contracts, with per-contract formula results, and lets callers list,
 * check, add and delete casts for one contract on one activity. Every operation resolves the
 * calling user from the thread principal and loads data through ts_evt, either from DataCache or
 * from a fresh query. Helpers such as GetFilteredWorkAreas and GetProductionContractFilterEnabled
 * are also public operations, so they repeat the user lookup. The scheduling operations share one
 * pattern: build a DepartmentTimePlanManager, then convert its results into contract types through
 * the injected mapper. The Can* checks mirror the rules that DeleteCast and AddCast enforce.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using AutoMapper;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.Threading;
using Jalbeno.Chor;
using Jalbeno.Chor.Forms;
using Jalbeno.Collective;
using Jalbeno.Core;
using Jalbeno.Core.Documents;
using Jalbeno.Core.Interfaces;
using Jalbeno.Core.InversionOfControl;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Connection;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Formulas;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;
using Jalbeno.DataClasses.Util;
using Jalbeno.DataTypes;
using Jalbeno.DataTypes.Utilities;
using Jalbeno.Disposition;
using Jalbeno.Framework;
using Jalbeno.Framework.Authentication;
using Jalbeno.Framework.Document;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.MessageContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.ServiceContracts;
using Activity = Jalbeno.DataClasses.Dispo.ts_DataActivity;
using ActivityOrPeriodColumn = Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts.ActivityOrPeriodColumn;
using Department = Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts.Department;
using IDepartmentScheduleService = Jalbeno.WCF.DepartmentScheduleService.Contracts.ServiceContracts.IDepartmentScheduleService;
using OperationResult = Jalbeno.WCF.Common.Contracts.DataContracts.OperationResult;
using Role = Jalbeno.DataClasses.Dispo.ts_DataRole;
using WorkAreaFilterItem = Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts.WorkAreaFilterItem;

namespace Jalbeno.WCF.DepartmentScheduleService.Implementations
{
    /// <summary>
    /// PerCall gives each request a new instance, so nothing on the instance outlives one call
    /// except what the constructor injects. Required ASP.NET compatibility means the host must run
    /// with that mode enabled, or the service cannot be activated.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerCall)]
    [AspNetCompatibilityRequirements(
        RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class DepartmentScheduleService : IDepartmentScheduleService
    {
        /// <summary>
        /// Converts ts_Data entities and time plan objects into the service's contract types; every
        /// mapping in this class goes through it.
        /// </summary>
        private readonly IMapper m_mapper;

        /// <summary>
        /// The mapper comes from the container that builds this per-call instance, and it is the
        /// only state the instance holds.
        /// </summary>
        public DepartmentScheduleService(IMapper mapper)
        {
            m_mapper = mapper;
        }

        /// <summary>
        /// Builds the full schedule grid for one department over the requested period, using the
        /// caller's saved work area filter and contract filter setting. Formula results, cell texts
        /// and work area needs all come from one DepartmentTimePlanManager, so they describe the
        /// same columns and contracts.
        /// </summary>
        public DepartmentScheduleData GetScheduleData(int departmentId, Period period)
        {
            // The identity can yield no user id; the lookup below then finds no user, and the call
            // fails with a fault.
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            // Called before any ts_evt lookup in this method, so the cache and connection used
            // below are ready.
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            // An unknown user becomes a FaultException, so the client receives a SOAP fault rather
            // than an unhandled error.
            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            var department = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataDepartment_C, ts_DataDepartment>(departmentId);

            if (department == null)
            {
                throw new FaultException("Unknown Department or Access denied.");
            }

            // Zeitraum is built straight from the request bounds, and the same Period object is
            // echoed back in the result.
            var periodClass = new Zeitraum(period.Start, period.End);

            var viewSettings = Dependency.Resolve<OrchestraCastViewSettings>();
            var colorService = Dependency.Resolve<IColorService>();
            var activityDepartmentInformationService = Dependency.Resolve<IActivityDepartmentInformationService>();
            var castService = Dependency.Resolve<ICastService>();

            // The caller's stored preference ("1" means on) decides whether the time plan manager
            // applies its production contract filter.
            var useContractFilter = GetProductionContractFilterEnabled();
            // Holds only the work areas the caller has ticked. If the caller has no write
            // permission on the department, this list is empty.
            var filteredWorkAreas = GetFilteredWorkAreas(departmentId);

            var settings = new CollectivDispositionSettings
            {
                EnsembleCastDisplayStyle = EnsembleCastDisplayStyle.ShowByApparentInstrument
            };

            // With no production and no activity type restriction, every activity of the
            // department in the period is considered. Cancelled casts and buffer days are left
            // out, and the layout is monthly.
            var timePlanManager = new DepartmentTimePlanManager(
                department: department,
                castFuncs: castService,
                period: periodClass,
                production: null,
                settings: settings,
                filteredWorkareas: filteredWorkAreas,
                useProdContractFilter: useContractFilter,
                useBufferDays: false,
                showCancelledCasts: false, 
                useMonthView: true,
                showFullName: false,
                activityTypes: null,
                userSettings: null,
                colorService: colorService,
                activityDepartmentInformationService: activityDepartmentInformationService);

            // Formulas are calculated against this model, so they see the same period, department
            // and cast-per-contract grouping that the grid shows.
            var evalModel = new CastCountingFormulaModel
            {
                Period = timePlanManager.Period,
                ContractsWithCasts = timePlanManager.GetCastByContract(),
                Department = timePlanManager.Department
            };

            // FormulaResults starts empty and is filled below. Contracts and DayColumns are mapped
            // now, so the lists and the grid keys below describe the same manager state.
            var data = new DepartmentScheduleData
            {
                Period = period,
                Department = m_mapper.Map<ts_DataDepartment, Department>(department),
                Contracts = m_mapper.Map<IList<ts_DataContractDepartment>, List<ContractData>>(timePlanManager.CastPerAuffManager.Contracts),
                DayColumns = m_mapper.Map<DayColSet[], List<DayColumnSet>>(timePlanManager.DayCols),
                FormulaResults = new Dictionary<Tuple<ContractData, Formula>, FormulaResult>()
            };

            // The web-specific formula list takes priority. The department's general list is used
            // only when the web list is null.
            var formulaConfigurations = department.WebFormulaConfigurations ?? department.FormulaConfigurations;

            // For each formula, results are produced per contract. A pair (contract, formula) gets
            // an entry only when its value is non-zero.
            foreach (var formulaConfiguration in formulaConfigurations)
            {
                // Reset comes before Calculate on every request. The order matters because
                // GetValue and GetFormat below read what Calculate produced for this evalModel.
                formulaConfiguration.Formula.Reset();
                formulaConfiguration.Formula.Calculate(evalModel, formulaConfiguration.FormulaParameter);
                var formulaData = m_mapper.Map<IFormulaConfiguration, Formula>(formulaConfiguration);
                foreach (var contractWithCasts in evalModel.ContractsWithCasts)
                {
                    var value = Convert.ToDouble(
                        formulaConfiguration.Formula.GetValue(contractWithCasts.Key));

                    var format = formulaConfiguration.Formula.GetFormat(
                        contractWithCasts.Key,
                        formulaConfiguration.FormulaParameter);

                    // Zero values are left out, so clients must read a missing key as zero.
                    if (value != 0)
                    {
                        var contractData = m_mapper.Map<ts_DataContract, ContractData>(contractWithCasts.Key);

                        // "#.##" keeps at most two decimals with no trailing zeros: 2.456 gives
                        // "2.46", 3.0 gives "3" and 0.5 gives ".5". Color is set only when the
                        // formula's format has a non-empty fore colour. Add throws if an equal key
                        // is already present.
                        data.FormulaResults.Add(Tuple.Create(contractData, formulaData), new FormulaResult
                        {
                            Value = value.ToString("#.##"),
                            Color = !format.ForeColor.IsEmptyColor() ? format.ForeColor.ToArgb() : (int?)null,
                        });
                    }
                }
            }

            // The formula list is mapped once after the loop, so it contains every configured
            // formula, even those with no non-zero result.
            data.Formulas = m_mapper.Map<IList<IFormulaConfiguration>, List<Formula>>(formulaConfigurations);

            // One entry per (column, contract) pair. The grid is dense, so a department with 31
            // day columns of 3 columns each and 40 contracts yields 3,720 cells.
            data.ScheduledData = new Dictionary<Tuple<ActivityOrPeriodColumn, ContractData>, CellData>();

            // Columns are mapped again for each key here, so the keys come from separate Map calls
            // from those in DayColumns above.
            foreach (var day in timePlanManager.DayCols)
            {
                foreach (var col in day.Cols)
                {
                    var colData = m_mapper.Map<ActivityOrPeriodCol, ActivityOrPeriodColumn>(col);
                    foreach (var contract in timePlanManager.CastPerAuffManager.Contracts)
                    {
                        var contractData = m_mapper.Map<ts_DataContractDepartment, ContractData>(contract);
                        // CastTextFunction returns the cell settings for this column and contract.
                        // Its result is mapped directly into the cell payload.
                        var text = timePlanManager.CastTextFunction(col, contract, true);
                        var textData = m_mapper.Map<TsCellSettings, CellData>(text);
                        data.ScheduledData.Add(Tuple.Create(colData, contractData), textData);
                    }
                }
            }

            // The manager's keys are rebuilt as plain tuples of their first two parts, and only
            // the first part of each value is kept. ToDictionary throws if two source keys share
            // the same pair.
            data.WorkAreaNeeds = timePlanManager.WorkAreaNeedsDict
                .ToDictionary(
                    keySelector: t => Tuple.Create(t.Key.Item1, t.Key.Item2),
                    elementSelector: t => t.Value.Item1);

            return data;
        }

        /// <summary>
        /// Turns the caller's saved work area selection for a department into work area entities.
        /// Through GetWorkareaFilter it inherits that method's faults for an unknown user or
        /// department and its empty result when the caller cannot write.
        /// </summary>
        private IEnumerable<ts_DataWorkArea> GetFilteredWorkAreas(int departmentId)
        {
            // If the caller has saved no filter, GetWorkareaFilter marks every manageable work
            // area as selected, so all of them pass here.
            var workAreaIds = GetWorkareaFilter(departmentId)
                    .Where(f => f.IsSelected)
                    .Select(f => f.WorkAreaId)
                    .ToArray();

            return ts_evt.DataCache.GetDataByPrimaryKeysOrDefault<
                ts_DataWorkArea_C, ts_DataWorkArea>(workAreaIds);
        }

        /// <summary>
        /// Same grid as GetScheduleData, but limited to the single work area of one contract's
        /// department assignment in the period. Read permission on that department is checked here.
        /// </summary>
        public DepartmentScheduleData GetScheduleDataForContract(int contractId, Period period)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            // The contract is queried by id through a new collection on the active connection, not
            // taken from DataCache, and the first match is used.
            var contract = (
                from departmentContract in new ts_DataContract_C(ts_evt.aktConnection, contractId)
                select departmentContract
            ).FirstOrDefault();

            if (contract == null)
            {
                throw new FaultException("Unknown Contract or Access denied.");
            }

            var periodClass = new Zeitraum(period.Start, period.End);
            // The department assignment is looked up for the requested period, so the department
            // and work area follow whatever assignment applies then.
            var contractDepartment = contract.GetContractDepartment(periodClass);

            // A missing assignment and a lack of read permission give the same fault, so the
            // client cannot tell which one applied.
            if (contractDepartment == null
                || !OrchesterDepartmentPermissionHelper.GetDepartmentWithSecurityInfo(user, contractDepartment.WorkArea.Department).CanRead)
            {
                throw new FaultException("Unknown ContractDepartment or Access denied.");
            }

            var viewSettings = Dependency.Resolve<OrchestraCastViewSettings>();
            var castService = Dependency.Resolve<ICastService>();

            // The caller's saved work area selection is ignored here; only the contract's own work
            // area is shown.
            var filteredWorkAreas = new[] { contractDepartment.WorkArea };

            var useContractFilter = GetProductionContractFilterEnabled();
            var colorService = Dependency.Resolve<IColorService>();
            var activityDepartmentInformationService = Dependency.Resolve<IActivityDepartmentInformationService>();

            var settings = new CollectivDispositionSettings
            {
                EnsembleCastDisplayStyle = EnsembleCastDisplayStyle.ShowByApparentInstrument
            };

            var timePlanManager = new DepartmentTimePlanManager(
                department: contractDepartment.WorkArea.Department,
                castFuncs: castService,
                period: periodClass,
                production: null,
                settings: settings,
                filteredWorkareas: filteredWorkAreas,
                useProdContractFilter: useContractFilter,
                useBufferDays: false,
                showCancelledCasts: false,
                useMonthView: true,
                showFullName: false,
                activityTypes: null,
                userSettings: null,
                colorService: colorService,
                activityDepartmentInformationService: activityDepartmentInformationService);

            var evalModel = new CastCountingFormulaModel
            {
                Period = timePlanManager.Period,
                ContractsWithCasts = timePlanManager.GetCastByContract(),
                Department = timePlanManager.Department
            };

            var data = new DepartmentScheduleData
            {
                Period = period,
                Department = m_mapper.Map<ts_DataDepartment, Department>(contractDepartment.WorkArea.Department),
                Contracts = m_mapper.Map<IList<ts_DataContractDepartment>, List<ContractData>>(timePlanManager.CastPerAuffManager.Contracts),
                DayColumns = m_mapper.Map<DayColSet[], List<DayColumnSet>>(timePlanManager.DayCols),
                FormulaResults = new Dictionary<Tuple<ContractData, Formula>, FormulaResult>()
            };

            // This variant reads only the department's FormulaConfigurations, with no web-specific
            // list.
            var formulaConfigurations = timePlanManager.Department.FormulaConfigurations;

            foreach (var formulaConfiguration in formulaConfigurations)
            {
                formulaConfiguration.Formula.Reset();
                formulaConfiguration.Formula.Calculate(evalModel, formulaConfiguration.FormulaParameter);
                var formulaData = m_mapper.Map<IFormulaConfiguration, Formula>(formulaConfiguration);
                foreach (var contractWithCasts in evalModel.ContractsWithCasts)
                {
                    var value = Convert.ToDouble(
                        formulaConfiguration.Formula.GetValue(contractWithCasts.Key));

                    var format = formulaConfiguration.Formula.GetFormat(
                        contractWithCasts.Key,
                        formulaConfiguration.FormulaParameter);

                    if (value != 0)
                    {
                        var contractData = m_mapper.Map<ts_DataContract, ContractData>(contractWithCasts.Key);

                        data.FormulaResults.Add(Tuple.Create(contractData, formulaData), new FormulaResult
                        {
                            Value = value.ToString("#.##"),
                            Color = !format.ForeColor.IsEmptyColor() ? format.ForeColor.ToArgb() : (int?)null,
                        });
                    }
                }
            }

            data.Formulas = m_mapper.Map<IList<IFormulaConfiguration>, List<Formula>>(formulaConfigurations);

            // Same dense (column, contract) grid as in GetScheduleData, built over the contracts
            // of the single filtered work area.
            data.ScheduledData = new Dictionary<Tuple<ActivityOrPeriodColumn, ContractData>, CellData>();

            foreach (var day in timePlanManager.DayCols)
            {
                foreach (var col in day.Cols)
                {
                    var colData = m_mapper.Map<ActivityOrPeriodCol, ActivityOrPeriodColumn>(col);
                    foreach (var contractD in timePlanManager.CastPerAuffManager.Contracts)
                    {
                        var contractData = m_mapper.Map<ts_DataContractDepartment, ContractData>(contractD);
                        var text = timePlanManager.CastTextFunction(col, contractD, true);
                        var textData = m_mapper.Map<TsCellSettings, CellData>(text);
                        data.ScheduledData.Add(Tuple.Create(colData, contractData), textData);
                    }
                }
            }

            data.WorkAreaNeeds = timePlanManager.WorkAreaNeedsDict
                .ToDictionary(
                    keySelector: t => Tuple.Create(t.Key.Item1, t.Key.Item2),
                    elementSelector: t => t.Value.Item1);
            
            return data;
        }
        
        /// <summary>
        /// Lists the roles in the activity's production and season that the contract's person can
        /// take on and is not already cast in. Each role is marked as contractual or not, and shows
        /// whether the caller may create the cast.
        /// </summary>
        public CastableRole[] GetCastableRoles(int contractId, int activityId)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            var activity = (
                from contractActivity in new ts_DataActivity_C(ts_evt.aktConnection, activityId)
                select contractActivity
            ).FirstOrDefault();

            if (activity == null)
            {
                throw new FaultException("The specified activity was not found.");
            }

            var contract = (
                from departmentContract in new ts_DataContract_C(ts_evt.aktConnection, contractId)
                select departmentContract
            ).FirstOrDefault();

            if (contract == null)
            {
                throw new FaultException("The specified contract was not found.");
            }

            // The department assignment is taken at the activity's Date2, so the department used
            // for shift counting is the one valid on that day.
            var contractDepartment = contract.GetContractDepartment(activity.Date2);

            if (contractDepartment == null)
            {
                throw new FaultException("Unknown ContractDepartment or Access denied.");
            }

            // Candidate roles are limited to the activity's production and season in the Chor
            // module.
            var roles = new ts_DataRole_C(ts_evt.aktConnection, new RoleFilter
            {
                Production = activity.Production,
                Season = activity.Season,
                Modul = ts_Module.Chor
            });

            // Every qualification the person holds. A role is available only if the person has all
            // of its required qualifications.
            var personQualifications = contract.Person.Qualifications.Select(q => q.Qualification);
            // Only the qualifications listed on this contract. They decide IsContractual below and
            // do not decide availability.
            var contractQualifications = contract.PersonQualifications.Select(q => q.Qualification).ToHashSet();
            // A role with an empty QualificationSet is a subset of anything, so it is always
            // available. Example: a role needing {A, B} is excluded for a person holding only {A}.
            var availableRoles = roles.Where(r => r.QualificationSet.IsSubsetOf(personQualifications));
            var activityDepartmentInformationService = Dependency.Resolve<IActivityDepartmentInformationService>();
            var department = contractDepartment.WorkArea.Department;

            // Cancelled and cover casts are loaded too, so the filter below can decide which of
            // them still block a role.
            var existingCasts = new ts_DataCast_C(ts_evt.aktConnection, new CastFilter(activity)
            {
                Person = contract.Person,
                WithCanceledCast = true,
                WithCover = true
            });

            // A cast tied to a different contract does not block roles for this contract, but a
            // cast with no contract does. A cancelled cast still blocks when it counts for more
            // than zero shifts.
            var existingCastsWithShifts = existingCasts.Where(c =>
            {
                if (c.ContractId.HasValue)
                {
                    if (c.ContractId.Value != contractId)
                    {
                        return false;
                    }
                }

                // An explicit CreditableValue wins over the computed shift count. Example: a
                // cancelled cast with CreditableValue 0.5 still blocks its role, while one with no
                // value and a computed count of 0 is ignored.
                var shiftCount = c.CreditableValue ?? activityDepartmentInformationService.GetShiftCount(c.Activity, department);
                if (c.IsCanceled && shiftCount <= 0d)
                {
                    return false;
                }

                return true;
            }).ToList();

            // Role ids already taken by the person on this activity. Duplicate roles across casts
            // collapse into one entry.
            var existingCastLookup = new HashSet<int>(existingCastsWithShifts.Select(c => c.RoleId));

            var possibleRoles = availableRoles;
            // When no casts remain, the extra filter is skipped. The result would be the same
            // either way.
            if (existingCastsWithShifts.Count > 0)
            {
                possibleRoles = possibleRoles.Where(r => !existingCastLookup.Contains(r.RoleId));
            }

            // Item1 of the permission tuple decides whether creation is allowed. The same flag is
            // copied to every returned role.
            var creationProhibited = !OrchesterDepartmentPermissionHelper.HasDutyRosterWritePermission(user, contract, activity.Date2).Item1;

            // IsContractual is true when the role needs no qualification or shares one with the
            // contract. Example: a role needing {A}, a person with {A, B} and a contract listing
            // {B} gives an available role that is not contractual. For multi-part productions the
            // name becomes "Role / Title".
            return possibleRoles.Select(r => new CastableRole
            {
                ContractId = contractId,
                IsContractual = r.QualificationSet.Count == 0 || r.QualificationSet.Overlaps(contractQualifications),
                Id = r.RoleId,
                Name = activity.Production.IsMultiPart ? $"{r.Name} / {r.Production.Title}" : r.Name,
                CreationProhibited = creationProhibited,
            }).ToArray();
        }

        /// <summary>
        /// Stores the caller's work area selection for a department through the disposition
        /// service. GetWorkareaFilter and GetScheduleData then read it back.
        /// </summary>
        public void SaveWorkAreaFilter(int departmentId, int[] selectedWorkAreaIds)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            
            // Without a user id the call does nothing and raises no fault.
            if (userId.HasValue)
            {
                Dependency.Resolve<Jalbeno.Disposition.IDepartmentScheduleService>()
                    .SaveWorkAreaFilter(userId.Value, departmentId, selectedWorkAreaIds);
            }
        }
        
        /// <summary>
        /// Returns the work areas the caller may manage in a department, each flagged as selected
        /// or not from the caller's saved filter. The result is sorted by Sort and then by Name.
        /// </summary>
        public WorkAreaFilterItem[] GetWorkareaFilter(int departmentId)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            var department = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataDepartment_C, ts_DataDepartment>(departmentId);

            if (department == null)
            {
                throw new FaultException("Unknown Department");
            }

            // The permission entry is matched on the department's owner group within the Orchester
            // permission area. Only the first match is used.
            var manageDataPermission = Enumerable.FirstOrDefault(
                source: new ts_DataPermission_C(ts_evt.aktConnection,
                    user, ts_DataPermission.ts_PermissionArea.Orchester),
                predicate: g => g.OwnerGroup == department.OwnerGroup);

            // No matching entry, or write permission Denied, gives an empty list instead of a
            // fault. GetScheduleData then sees no selected work areas.
            if (manageDataPermission == null || 
                manageDataPermission.HasWritePermission == ts_DataPermission.ts_PermissionValue.Denied)
            {
                return [];
            }

            // The candidate list comes from the work areas the caller may manage, not from all
            // work areas of the department.
            var manageableWorkareas = OrchesterDepartmentPermissionHelper.GetManageableInstrumentGroups(user, department);
            // A null saved filter is kept as null so that every work area counts as selected. An
            // empty saved filter is different: it selects none.
            var activatedWorkareas = (Dependency.Resolve<Jalbeno.Disposition.IDepartmentScheduleService>().GetWorkAreaFilter(userId.Value, departmentId) )?.ToHashSet();

            return manageableWorkareas
                .OrderBy(i => i.Sort)
                .ThenBy(i => i.Name)
                .Select(i => new WorkAreaFilterItem
                {
                    WorkAreaId = i.WorkAreaId,
                    WorkAreaName = i.Name,
                    IsSelected = activatedWorkareas == null || activatedWorkareas.Contains(i.WorkAreaId),                    
                })
                .ToArray();
        }

        /// <summary>
        /// Renders the department schedule for the requested period and work area filter into a
        /// document in the requested file format. The file comes back as a stream with its
        /// metadata.
        /// </summary>
        public PrintCastResponse PrintCast(PrintCastRequest request)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            // The department is queried directly rather than taken from DataCache.
            var department = (from d in new ts_DataDepartment_C(ts_evt.aktConnection, request.PrintCastParameter.DepartmentId) select d).FirstOrDefault();

            if (department == null)
            {
                throw new FaultException(
                    string.Format("Orchester mit der ID {0} ist nicht vorhanden.", request.PrintCastParameter.DepartmentId));
            }

            var periodClass = new Zeitraum(request.PrintCastParameter.Start, request.PrintCastParameter.End);

            var viewSettings = Dependency.Resolve<OrchestraCastViewSettings>();
            var castService = Dependency.Resolve<ICastService>();

            var filteredWorkAreas = GetFilteredWorkAreas(request.PrintCastParameter.DepartmentId);

            var settings = new CollectivDispositionSettings
            {
                EnsembleCastDisplayStyle = EnsembleCastDisplayStyle.ShowByApparentInstrument
            };

            // The print build turns off the production contract filter and passes no colour or
            // department information service.
            var timePlanManager = new DepartmentTimePlanManager(
                department: department,
                castFuncs: castService,
                period: periodClass,
                production: null,
                settings: settings,
                filteredWorkareas: filteredWorkAreas,
                useProdContractFilter: false,
                useBufferDays: false,
                showCancelledCasts: false,
                useMonthView: true,
                showFullName: false,
                activityTypes: null,
                userSettings: null,
                colorService: null,
                activityDepartmentInformationService: null);

            // The stream is handed to the response as FileByteStream and is not disposed here.
            var stream = new MemoryStream();
            var document = Dependency.Resolve<DepartmentTimePlanPrinter>().CreateDocument(timePlanManager, null);
            // The exporter is chosen by the requested file format under the current compatibility
            // mode of the output service. The same exporter later supplies the file metadata.
            var exporter = Dependency.Resolve<IDocumentOutputService>().GetCurrentCompatibilityMode().GetTsDocumentExporter(request.PrintCastParameter.FileFormat);

            exporter.Save(document, stream);
            // The stream is rewound after writing, so the reader starts at the first byte instead
            // of at the end.
            stream.Seek(0, SeekOrigin.Begin);

            // The file metadata is built from the base name "schedule". Success is always true
            // here, because every failure above throws a fault.
            return new PrintCastResponse
            {
                CreateFileResultMetaData = new CreateFileResultMetaData
                {
                    FileMetaData = exporter.GetFileMetaData("schedule"),
                    OperationResult = new OperationResult
                    {
                        Success = true
                    },
                },
                FileByteStream = stream
            };
        }

        /// <summary>
        /// Returns the person's casts on one activity that still matter for this contract. Each is
        /// flagged read-only when the caller may not delete it.
        /// </summary>
        public Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts.Cast[] GetCast(int activityId, int contractId)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            var activity = (
                from contractActivity in new ts_DataActivity_C(ts_evt.aktConnection, activityId)
                select contractActivity
            ).FirstOrDefault();

            if (activity == null)
            {
                throw new FaultException("Unknown activity");
            }

            var contract = (
                from departmentContract in new ts_DataContract_C(ts_evt.aktConnection, contractId)
                select departmentContract
            ).FirstOrDefault();

            if (contract == null)
            {
                throw new FaultException("Unknown contract");
            }

            // The department is found through the contract's assignment at the activity's Date2,
            // as in GetCastableRoles.
            var contractDepartment = contract.GetContractDepartment(activity.Date2);

            if (contractDepartment == null)
            {
                throw new FaultException("Unknown ContractDepartment or Access denied.");
            }

            var activityDepartmentInformationService = Dependency.Resolve<IActivityDepartmentInformationService>();
            var department = contractDepartment.WorkArea.Department;

            // Casts are filtered by the contract's person id, passed as a string. Cancelled and
            // cover casts are included so the filter below can decide.
            var casts = new ts_DataCast_C(ts_evt.aktConnection, new CastFilter(activity)
            {
                WithCover = true,
                WithCanceledCast = true,
                PersonIds = contract.PersonId.ToString()
            });

            // Same rule as in GetCastableRoles: casts for another contract are dropped, and
            // cancelled casts count only when their shift value is above zero.
            var filteredCasts = casts.Where(c =>
            {
                if (c.ContractId.HasValue)
                {
                    if (c.ContractId.Value != contractId)
                    {
                        return false;
                    }
                }
                var shiftCount = c.CreditableValue ?? activityDepartmentInformationService.GetShiftCount(c.Activity, department);
                if (c.IsCanceled && shiftCount <= 0d)
                {
                    return false;
                }

                return true;
            });

            // The filter is lazy and runs when the mapper enumerates it. Only mapped casts get the
            // flag in the loop below.
            var results = m_mapper.Map<IEnumerable<ts_DataCast>, Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts.Cast[]>(filteredCasts);
            
            // IsReadOnly uses the deletion check at the activity's Date2, so a cast the caller
            // cannot delete is shown as not editable.
            foreach (var result in results)
            {
                result.IsReadOnly = !OrchesterDepartmentPermissionHelper.UserCanDeleteCast(user, contract, result, activity.Date2);
            }
                
            return results;
        }

        /// <summary>
        /// Deletes a cast for a contract after the same checks as CanDeleteCast. A failed check is
        /// raised as a fault carrying that check's message.
        /// </summary>
        public void DeleteCast(int castId, int contractId)
        {
            var canDeleteCast = CanDeleteCast(castId, contractId);

            if (!canDeleteCast.Success)
            {
                throw new FaultException(canDeleteCast.Message);
            }
            
            // The cast is loaded again after the check. If it no longer exists, the call returns
            // without error.
            var cast = (
                from contractCast in new ts_DataCast_C(ts_evt.aktConnection, castId)
                select contractCast
            ).FirstOrDefault();

            if (cast != null)
            {
                cast.Delete();
            }
        }

        /// <summary>
        /// Reports as an OperationResult, not a fault, whether the caller may delete the cast. The
        /// same failures DeleteCast would raise come back as messages.
        /// </summary>
        public OperationResult CanDeleteCast(int castId, int contractId)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                return OperationResult.Failed("Unknown User");
            }

            var cast = (
                from contractCast in new ts_DataCast_C(ts_evt.aktConnection, castId)
                select contractCast
            ).FirstOrDefault();

            if (cast == null)
            {
                return OperationResult.Failed("Unknown Cast");
            }

            var contract = (
                from departmentContract in new ts_DataContract_C(ts_evt.aktConnection, contractId)
                select departmentContract
            ).FirstOrDefault();

            if (contract == null)
            {
                return OperationResult.Failed("Unknown Contract");
            }

            // This overload takes the cast entity and no date, unlike the one in GetCast.
            if (!OrchesterDepartmentPermissionHelper.UserCanDeleteCast(user, contract, cast))
            {
                return OperationResult.Failed("Not Authorized for this operation");
            }

            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Checks in order: user, activity, contract, role, then the duplicate test, then
        /// permission. The result is an OperationResult with the first failure's message, and the
        /// order matches AddCast's faults.
        /// </summary>
        public OperationResult CanAddCast(int activityId, int contractId, int roleId)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                return OperationResult.Failed("Unknown User");
            }

            var activity = (
                from contractActivity in new ts_DataActivity_C(ts_evt.aktConnection, activityId)
                select contractActivity
            ).FirstOrDefault();

            if (activity == null)
            {
                return OperationResult.Failed("Unknown Activity");
            }

            var contract = (
                from departmentContract in new ts_DataContract_C(ts_evt.aktConnection, contractId)
                select departmentContract
            ).FirstOrDefault();

            if (contract == null)
            {
                return OperationResult.Failed("Unknown Contract");
            }

            var role = (
                from roleQry in new ts_DataRole_C(ts_evt.aktConnection, roleId)
                select roleQry
            ).FirstOrDefault();

            if (role == null)
            {
                return OperationResult.Failed("Unknown Role");
            }

            // Any existing cast of this person in this role on the activity counts, whatever its
            // status.
            var alreadyCasted = activity.Cast.Any(c => c.RoleId == roleId && c.PersonId == contract.PersonId);
            if (alreadyCasted)
            {
                return OperationResult.Failed("Already Casted");
            }

            // Only Item1 of the permission tuple is checked here. Item2 matters only when AddCast
            // chooses the cast status.
            if (!OrchesterDepartmentPermissionHelper.HasDutyRosterWritePermission(user, contract, activity.Date2).Item1)
            {
                return OperationResult.Failed("Not Authorized for this operation");
            }

            return OperationResult.Succeeded();
        }

        /// <summary>
        /// Reads the caller's production contract filter flag. It is stored as a global setting
        /// keyed by module, item and the user id as the owner.
        /// </summary>
        public bool GetProductionContractFilterEnabled()
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            // The module and item names must match those in SetProductionContractFilterEnabled, or
            // the two methods would read and write different settings.
            const string userSettingsItem = "ProductionContractFilterEnabled";
            const string userSettingsModule = "DepartmentSchedule";
            var userSettingsOwner = userId.ToString();

            // A missing setting falls back to "0", so the filter is off until the user turns it
            // on.
            var value = (string)ts_DataSetting_C.GetGlobalSetting(
                module: userSettingsModule,
                item: userSettingsItem,
                owner: userSettingsOwner,
                defVal: "0");

            // Only the exact string "1" means enabled. Any other stored value reads as false.
            return "1" == value;
        }

        /// <summary>
        /// Writes the caller's production contract filter flag as "1" or "0" under the same key
        /// that GetProductionContractFilterEnabled reads.
        /// </summary>
        public void SetProductionContractFilterEnabled(bool isEnabled)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            const string userSettingsItem = "ProductionContractFilterEnabled";
            const string userSettingsModule = "DepartmentSchedule";
            var userSettingsOwner = userId.ToString();

            ts_DataSetting_C.SetGlobalSetting(
                module: userSettingsModule,
                item: userSettingsItem,
                owner: userSettingsOwner,
                value: isEnabled ? "1" : "0");
        }

        /// <summary>
        /// Creates a cast of the contract's person in the given role on the activity, after the
        /// same checks as CanAddCast. Failures are raised as faults instead of returned results.
        /// </summary>
        public void AddCast(int activityId, int roleId, int contractId)
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                throw new FaultException("Unknown User");
            }

            var activity = (
                from contractActivity in new ts_DataActivity_C(ts_evt.aktConnection, activityId)
                select contractActivity
            ).FirstOrDefault();

            if (activity == null)
            {
                throw new FaultException("Unknown Activity");
            }
            
            var contract = (
                from departmentContract in new ts_DataContract_C(ts_evt.aktConnection, contractId)
                select departmentContract
            ).FirstOrDefault();

            if (contract == null)
            {
                throw new FaultException("Unknown Contract");
            }
            
            var role = (
                from roleQry in new ts_DataRole_C(ts_evt.aktConnection, roleId)
                select roleQry
            ).FirstOrDefault();

            if (role == null)
            {
                throw new FaultException("Unknown Role");
            }

            var alreadyCasted = activity.Cast.Any(c => c.RoleId == roleId && c.PersonId == contract.PersonId);
            if (alreadyCasted)
            {
                throw new FaultException("Person already casted in that role");
            }
            
            // Both parts of the tuple are used: Item1 gates the operation, and Item2 selects the
            // cast status below.
            var permission = OrchesterDepartmentPermissionHelper.HasDutyRosterWritePermission(user, contract, activity.Date2);
            if (!permission.Item1)
            {
                throw new FaultException("Operation denied.");
            }

            // GetNew creates the cast already tied to this activity and role. Person, contract,
            // status and user are filled in before saving.
            var cast = new ts_DataCast_C(ts_evt.aktConnection, -1)
                .GetNew(data: activity, role: role);

            var castService = Dependency.Resolve<ICastService>();
            if (!permission.Item2)
            {
                // UI Restrictions means no regular scheduling, but scheduling over a duty roster, so set cast status appropriate
                cast.CastStatus = castService.GetOrchestraCastStatusForRestrictedScheduler();
            }
            else
            {
                cast.CastStatus = castService.GetOrchestraCastStatusForScheduler();
            }

            // The user context is set before Save, together with the person and contract.
            cast.Person = contract.Person;
            cast.Contract = contract;
            cast.UserContext = user;
            cast.Save();
        }

        /// <summary>
        /// Lists the Chor departments the caller belongs to through an Orchester user group, each
        /// with its read and write flags.
        /// </summary>
        public DepartmentWithSecurityInfo[] GetDepartmentsUserCanReadOrWrite()
        {
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();
            Jalbenov4Utilities.Initialize();

            var user = ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                ts_DataUser_C, ts_DataUser>(userId);

            if (user == null)
            {
                // An unknown user gets an empty list here, where the other operations raise a
                // fault.
                return [];
            }

            // All departments of the Chor module are queried, and membership is filtered in code
            // below.
            var qry = new ts_DataDepartment_C(ts_evt.aktConnection, false, ts_Module.Chor);

            List<DepartmentWithSecurityInfo> ret = new();

            foreach (var department in qry)
            {
                // A department is skipped when the caller has no user group for its owner group in
                // the Orchester area.
                if (user.GetUserGroup(
                    ownerGroupId: department.OwnerGroupId,
                    permissionArea: ts_DataPermission.ts_PermissionArea.Orchester) == null)
                {
                    continue;
                }

                // Only membership is checked here, so a listed department may still show no read
                // or write access in its security info.
                ret.Add(OrchesterDepartmentPermissionHelper.GetDepartmentWithSecurityInfo(user, department));
            }

            return ret.ToArray();
        }

        /// <summary>
        /// WCF calls this public static Configure method when it hosts the service. HTTP bindings
        /// and behaviors are set up from the shared common settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            Configuration.ConfigureServiceForHttp<IDepartmentScheduleService>(config, Jalbeno.WCF.Common.Properties.Settings.Default);
        }
    }
}
