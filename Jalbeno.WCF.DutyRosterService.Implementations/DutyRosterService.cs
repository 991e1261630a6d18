/*
 * Exposes a WCF service for reading and editing Perso duty roster entries, printing a department's
 * roster as a PDF, and setting the status of a roster week. Every public operation first calls
 * GetInitializeAndGetUser, which initializes the framework and loads the calling user from the
 * thread principal. Department access comes from the user's permission groups. Reads and writes go
 * through a DienstplanManager built by one of the GetManagerByContract overloads; it loads the
 * data and answers permission, warning and status queries. Outgoing DTOs are built from DutyDay
 * objects, incoming DTOs are mapped back onto cached rows before DienstplanManager.Save, and the
 * saved entry is re-validated so the caller receives current warnings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Threading;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Perso.DutyRosterPolicies;
using Jalbeno.DataClasses.Perso.DutyRosterRelease;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Aspose.Word.TsDocumentExporter;
using Jalbeno.Framework.Authentication;
using Jalbeno.Framework.Document;
using Jalbeno.Framework.Extensions;
using Jalbeno.Framework.GridManager;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.MessageContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.ServiceContracts;
using Jalbeno.WCF.Common.Properties;
using Jalbeno.Perso.EinsatzPlan;
using Jalbeno.Core;
using Jalbeno.Core.Documents;
using Jalbeno.Core.Forms.Documents;
using Jalbeno.Core.InversionOfControl;
using Jalbeno.Perso.DutyRosterRelease;
using Jalbeno.Perso.Print;
using OperationResult = Jalbeno.WCF.Common.Contracts.DataContracts.OperationResult;

namespace Jalbeno.WCF.DutyRosterService.Implementations
{
    /// <summary>
    /// One service instance serves all calls concurrently. The class holds no instance fields, so
    /// each call keeps its state in locals and resolves the user afresh. Required ASP.NET
    /// compatibility means the host must enable that mode.
    /// </summary>
    [ServiceBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        InstanceContextMode = InstanceContextMode.Single
    )]
    [AspNetCompatibilityRequirements(
        RequirementsMode = AspNetCompatibilityRequirementsMode.Required
    )]
    public class DutyRosterService : IDutyRosterService
    {
        /// <summary>
        /// Prints one department's roster from the requested start for the requested number of
        /// weeks. MaxDate is set to the end of the department's latest released period, so the
        /// print is bounded by what has been released.
        /// </summary>
        public CreateDutyRosterPrintResponse CreateDutyRosterPrint(
            CreateDutyRosterPrintRequest request
        )
        {
            var user = GetInitializeAndGetUser();

            // An unknown department id and a department without Perso permission raise the same
            // exception, so the caller cannot tell the two cases apart.
            var departmentToPrint = GetDepartmentsWithPermission(user)
                .FirstOrDefault(d =>
                    d.DepartmentId == request.CreateDutyRosterPrintParameter.DepartmentId
                );

            if (departmentToPrint == null)
            {
                throw new Exception("Unknown department or permission denied.");
            }

            // Max over the nullable periods yields null when the department has no released period
            // at all, which the next check turns into an error.
            var lastReleasePeriod = new ts_DataDutyRosterPeriod_C(
                    ts_evt.aktConnection,
                    new[] { departmentToPrint }
                )
                .Where(p => p.Status.IsReleasedStatus)
                .Select(p => p.Period as Zeitraum?)
                .Max();

            if (!lastReleasePeriod.HasValue)
            {
                throw new Exception("Permission denied.");
            }

            var startDate = request.CreateDutyRosterPrintParameter.PeriodStart;
            // The length is clamped to at least one week, so a requested length of 0 or -3 prints
            // one week.
            var lengthInWeeks = Math.Max(1, request.CreateDutyRosterPrintParameter.PeriodLength);
            var endDate = lastReleasePeriod.Value.End;

            var document = new DutyRosterDocumentBuilder(
                    Jalbeno.Core.InversionOfControl.Dependency.Resolve<DocumentOutputService>()
                )
                .CreateDocument(
                    new RosterDocumentBuilderConfiguration(startDate, lengthInWeeks)
                    {
                        Departments = new List<ts_DataDepartment> { departmentToPrint },
                        Layout = null, // take default from database
                        PrintFullHeaderOnEachPage =
                            request.CreateDutyRosterPrintParameter.PrintTableHeaderOnEachPage,
                        PrintMultipleDepartmentsAsOne = false, // not supported
                        ShowOnlyTeamLeader = null,
                        EintragArt = ts_DataRosterType_C.GetArbeitsplan(),
                        MaxDate = endDate,
                    }
                );

            TsDocumentToAsposeWordsPdfExporter exporter =
                new TsDocumentToAsposeWordsPdfExporter();

            // The stream is returned inside the response as FileByteStream, so it must stay open
            // here and is not wrapped in a using block.
            MemoryStream stream = new MemoryStream();
            exporter.Save(document, stream);
            // Reset the position always here.
            // Otherwise you will get sometimes nearly half empty PDFs.
            stream.Seek(0, SeekOrigin.Begin);

            return new CreateDutyRosterPrintResponse
            {
                CreateFileResultMetaData = new CreateFileResultMetaData
                {
                    FileMetaData = new FileMetaData
                    {
                        FileName = "dutyroster.pdf",
                        FileType = "application/pdf",
                    },
                    OperationResult = OperationResult.Succeeded(),
                },
                FileByteStream = stream,
            };
        }

        /// <summary>
        /// Returns only departments the user may access that have at least one released period.
        /// LastReleasedWeek is the end of the latest released period, and PrintPeriod comes from
        /// the print layout.
        /// </summary>
        public Department[] GetDepartments()
        {
            var user = GetInitializeAndGetUser();

            var departmentsToUse = GetDepartmentsWithPermission(user);

            // Departments without any released period get no key in this lookup, so the filter
            // below drops them.
            var releaseStatusLookup = new ts_DataDutyRosterPeriod_C(
                    ts_evt.aktConnection,
                    departmentsToUse
                )
                .Where(p => p.Status.IsReleasedStatus)
                .GroupBy(p => p.Department)
                .ToDictionary(g => g.Key, g => g.Select(p => p.Period as Zeitraum?).Max());

            return departmentsToUse
                .Where(d => releaseStatusLookup.ContainsKey(d) && releaseStatusLookup[d].HasValue)
                .Select(d => new Department
                {
                    Name = d.Name,
                    Id = d.DepartmentId,
                    LastReleasedWeek = releaseStatusLookup[d].Value.End,
                    PrintPeriod = GetPrintPeriodFromLayout(d),
                })
                .ToArray();
        }

        /// <summary>
        /// Uses the department's own print layout, or else the first print layout in the master
        /// data cache. The result is Month only when a layout exists and has MonthPeriod set;
        /// otherwise it is Week, including when no layout exists.
        /// </summary>
        private DutyRosterPrintPeriod GetPrintPeriodFromLayout(ts_DataDepartment department)
        {
            var layout =
                department.DutyRosterPrintLayout
                ?? ts_evt
                    .DataCache.GetMasterDataList<
                        ts_DataDutyRosterPrintLayout_C,
                        ts_DataDutyRosterPrintLayout
                    >()
                    .FirstOrDefault();

            return layout != null && layout.MonthPeriod
                ? DutyRosterPrintPeriod.Month
                : DutyRosterPrintPeriod.Week;
        }

        /// <summary>
        /// A contract qualifies only if its owner group is in the Perso module, it overlaps the
        /// period, and it has a contract department for the period. In addition, the department's
        /// PermissionDataEntry must be above OwnData, or the user must be able to write both own
        /// data and own regular data in that contract department.
        /// </summary>
        private static bool FilterContract(
            ts_DataContract contract,
            DatePeriod period,
            ts_DataUser user
        )
        {
            if (contract.OwnerGroup.Modul != ts_Module.Perso || !contract.DatePeriod.OverlapsWith(period))
            {
                return false;
            }

            var contractDepartment = contract.GetContractDepartment(period);
            if (contractDepartment == null)
            {
                return false;
            }

            return contractDepartment.WorkArea.Department.PermissionDataEntry > ts_PermissionDataEntry.OwnData
                || (
                    contractDepartment.CanCurrentUserWriteOwnData(user)
                    && contractDepartment.CanCurrentUserWriteOwnRegularData(user)
                );
        }

        /// <summary>
        /// Builds at most one DTO per day of the period for the person. Each day uses the best
        /// contract covering it, and a day is skipped when no contract covers it, the contract has
        /// no department that day, or the user has no permission for it.
        /// </summary>
        public DutyRosterEntryDTO[] GetDutyRosterEntriesByPerson(
            Common.Contracts.DataContracts.Period period,
            int personId,
            bool addEntriesForEmptyDays
        )
        {
            var datePeriod = DatePeriod.GetDatePeriodFromDateTime(period.Start, period.End);

            var user = GetInitializeAndGetUser();

            var contracts = ts_evt
                .DataCache.GetDataByPrimaryKey<ts_DataPerson_C, ts_DataPerson>(personId)
                .Contracts.Where(n => FilterContract(n, datePeriod, user))
                .ToList();

            // Returning early keeps contracts.First() in GetManagerByContract from running on an
            // empty list.
            if (contracts.Count == 0)
            {
                return [];
            }

            // One manager is loaded for the whole period with the contract departments of all
            // filtered contracts. Its Department comes from the first contract, and the status
            // lookup below uses that department for every day.
            var manager = GetManagerByContract(
                contracts,
                new Zeitraum(period.Start, period.End),
                user
            );

            var result = new List<DutyRosterEntryDTO>(datePeriod.TotalDays);

            foreach (var day in datePeriod.Days)
            {
                var date = day.ToDateTime();

                // When several contracts cover a day, a primary contract wins because true sorts
                // first in descending order; ties go to the lowest ContractId. Example:
                // non-primary contracts 12 and 7 give 7, but if 12 is primary it gives 12.
                var contract = contracts
                    .Where(n => n.DatePeriod.ContainsDate(day))
                    .OrderByDescending(n => n.IsPrimaryContract)
                    .ThenBy(n => n.ContractId) // to keep the same order (no non deterministic contract overwriting)
                    .FirstOrDefault();

                if (contract == null)
                {
                    continue;
                }

                var contractDepartment = contract.GetContractDepartment(day);
                if (contractDepartment == null)
                {
                    continue;
                }

                // A day without permission produces nothing, even when addEntriesForEmptyDays asks
                // for placeholders.
                var permissionForDay = manager.GetPermission(date, contract);
                if (permissionForDay == GroupRight.NoPermission)
                {
                    continue;
                }

                var dutyEntry = manager.GetDienstplanEintrag(contract, date);
                var canEdit = permissionForDay == GroupRight.ReadWrite;

                var periodStatus = manager.GetDutyRosterPeriodStatus(
                    date,
                    manager.Department
                );

                // For a day without a stored entry, this adds a placeholder with empty
                // ShiftEntries and no DutyRosterEntryId; SaveDutyRosterEntry treats a missing id
                // as a new row. Without the flag, such days are skipped.
                if (dutyEntry == null && addEntriesForEmptyDays)
                {
                    result.Add(
                        new DutyRosterEntryDTO
                        {
                            Date = date,
                            ContractId = contract.ContractId,
                            ShiftEntries = [],
                            IsEditable = canEdit,
                            StatusName = periodStatus?.Name,
                        }
                    );
                }
                else if (dutyEntry != null)
                {
                    var warnings = manager.GetWarnings(contractDepartment, dutyEntry);
                    var dto = CreateDutyRosterEntry(dutyEntry, warnings, canEdit);
                    dto.StatusName = periodStatus?.Name;
                    result.Add(dto);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Flattens the day entries into shifts. With the flag, each day that has no shifts yields
        /// one synthetic shift starting at the day's date, keyed "Date" followed by the date in
        /// yyyy-MM-dd form, with no End. Without the flag, days without shifts contribute nothing.
        /// </summary>
        public ShiftEntryDTO[] GetShiftsByPerson(
            Common.Contracts.DataContracts.Period period,
            int personId,
            bool addShiftsForEmptyDays
        )
        {
            return GetDutyRosterEntriesByPerson(period, personId, addShiftsForEmptyDays)
                .SelectMany(n =>
                    (addShiftsForEmptyDays && n.ShiftEntries.Length == 0)
                        ? new[]
                        {
                            new ShiftEntryDTO
                            {
                                Date = n.Date,
                                ShiftEntryKey = "Date" + (n.Date.ToString("yyyy-MM-dd")),
                                Start = n.Date,
                                ContractId = n.ContractId,
                                IsEditable = n.IsEditable,
                            },
                        }
                        : n.ShiftEntries
                )
                .ToArray();
        }

        /// <summary>
        /// The framework must be initialized before any cache access, which is why every public
        /// operation calls this first. It throws when the current principal carries no user id.
        /// </summary>
        private ts_DataUser GetInitializeAndGetUser()
        {
            Jalbenov4Utilities.Initialize();
            var userId = Thread.CurrentPrincipal.Identity.GetUserId();

            if (!userId.HasValue)
                throw new ApplicationException("Die Benutzer ID konnte nicht ermittelt werden");

            return ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<ts_DataUser_C, ts_DataUser>(
                userId.Value
            );
        }

        /// <summary>
        /// Loads one stored roster row by id and builds a manager for the week of its date. It
        /// throws when the user has no permission; otherwise it returns the entry with its
        /// warnings.
        /// </summary>
        public DutyRosterEntryDTO GetDutyRosterEntriesById(int rosterEntryId)
        {
            var user = GetInitializeAndGetUser();

            var dr = new DutyDay(
                ts_evt.DataCache.GetDataByPrimaryKey<ts_DataDutyRoster_C, ts_DataDutyRoster>(
                    rosterEntryId
                )
            );

            var dpm = GetManagerByContract(dr.Contract, dr.Date, user);

            var permission = dpm.GetPermission(dr);
            if (permission == GroupRight.NoPermission)
            {
                throw new Exception("Permission denied.");
            }

            var canEdit = permission == GroupRight.ReadWrite;

            return CreateDutyRosterEntry(dr, dpm.GetWarnings(dr.ContractDepartment, dr), canEdit);
        }

        /// <summary>
        /// Day-level ValidationInfos carry every warning, while each shift DTO receives only the
        /// warnings that apply to it.
        /// </summary>
        private DutyRosterEntryDTO CreateDutyRosterEntry(
            DutyDay dr,
            IList<IDutyRosterEntryWarning> warnings,
            bool isEditable
        ) =>
            new DutyRosterEntryDTO
            {
                Date = dr.Date,
                DutyRosterEntryId = dr.DutyRosterId,
                OtherWorkingMinutes = dr.OtherWorkingMinutes,
                RegularWorkingMinutes = dr.RegularWorkingTimeMinutes,
                ValidationInfos = warnings
                    .Select(n => new ValidationInfoDTO(n.Text) { Priority = n.Priority })
                    .ToArray(),
                ShiftEntries = GetShiftEntryDTO(dr, warnings, isEditable).ToArray(),
                IsEditable = isEditable,
                ContractId = dr.ContractId,
                Note = dr.Note,
            };

        /// <summary>
        /// Lazy iterator over all shifts of the day. previousEndTime carries the end of the prior
        /// shift, so a work shift without its own start begins where the previous shift ended, and
        /// the first one begins at the day's date.
        /// </summary>
        private IEnumerable<ShiftEntryDTO> GetShiftEntryDTO(
            IDataDienstplanEintrag dr,
            IList<IDutyRosterEntryWarning> warnings,
            bool isEditable
        )
        {
            DateTime? previousEndTime = null;
            foreach (var shift in dr.AllShifts())
            {
                var shiftEntryDTO = CreateShiftEntryDTO(
                    dr.Date,
                    dr.Contract?.ContractId,
                    shift,
                    previousEndTime,
                    isEditable
                );
                previousEndTime = shift.End;
                // A warning is attached to a shift only if it is a DutyRosterEntryWarning whose
                // ShiftIndex is -1, meaning all shifts, or equals the zero-based position.
                // shift.Shift is one-based, so shift 2 matches ShiftIndex 1. Other warning types
                // appear only at day level.
                shiftEntryDTO.ValidationInfos = warnings
                    .Where(w =>
                        w is DutyRosterEntryWarning dew
                        && (dew.ShiftIndex == -1 || dew.ShiftIndex == shift.Shift - 1)
                    )
                    .Select(n => new ValidationInfoDTO(n.Text) { Priority = n.Priority })
                    .ToArray();
                yield return shiftEntryDTO;
            }
        }

        private ShiftEntryDTO CreateShiftEntryDTO(
            DateTime date,
            int? contractId,
            IShift shift,
            DateTime? previousEndTime,
            bool isEditable
        )
        {
            // Empty colors are sent as null rather than Color.Empty; CreateWorkShift maps null
            // back to Color.Empty on save.
            var shiftEntryDTO = new ShiftEntryDTO
            {
                ContractId = contractId,
                Date = date,
                End = shift.End,
                Note = shift.Note,
                WorkingMinutes = shift.WorkingMinutes,
                BackColor = shift.Colors.IsBackColorEmpty ? null : shift.Colors.BackColor,
                ForeColor = shift.Colors.IsForeColorEmpty ? null : shift.Colors.ForeColor,
                IsEditable = isEditable,
            };

            if (shift is WorkShift workShift)
            {
                // Work shift keys combine the roster row id and the zero-based slot; for example,
                // roster row 42, second shift gives "WS42-1".
                shiftEntryDTO.ShiftEntryKey =
                    "WS" + workShift.DailyEntry.DutyRosterId + "-" + (shift.Shift - 1);
                shiftEntryDTO.NoteBackColor = workShift.NoteColors.IsBackColorEmpty
                    ? null
                    : workShift.NoteColors.BackColor;
                shiftEntryDTO.NoteForeColor = workShift.NoteColors.IsForeColorEmpty
                    ? null
                    : workShift.NoteColors.ForeColor;
                shiftEntryDTO.ShiftTypeName = workShift.ShiftType?.Name;
                shiftEntryDTO.ShiftTypeId = (workShift.ShiftType == null)
                    ? null
                    : workShift.ShiftType.ShiftTypeId;
                if (workShift.Start != null)
                {
                    shiftEntryDTO.Start = workShift.Start.Value;
                }
                else
                {
                    // Without its own start time, the shift starts at the previous shift's end, or
                    // at the day's date for the first shift.
                    shiftEntryDTO.Start = previousEndTime ?? date;
                }
            }
            else if (shift is CastShift castShift)
            {
                // Cast shift keys join all cast ids; casts 5 and 9 give "CS5_CS9". Start is not
                // set for these shifts.
                shiftEntryDTO.ShiftEntryKey = castShift.Casts.JoinToString("_", cn => $"CS{cn.CastId}");
                shiftEntryDTO.ActivityCastInformation = castShift.DisplayString;
            }

            return shiftEntryDTO;
        }

        /// <summary>
        /// Maps an incoming DTO onto a new cached row when DutyRosterEntryId is null, or onto the
        /// stored row otherwise. The contract argument is used when given; otherwise the contract
        /// is loaded by ContractId.
        /// </summary>
        private DutyDay CreateDutyRosterEntry(
            DutyRosterEntryDTO dr,
            [CanBeNull] ts_DataContract contract
        )
        {
            var dataEntry = dr.DutyRosterEntryId == null
                ? ts_evt.DataCache.GetDataNew<ts_DataDutyRoster_C, ts_DataDutyRoster>()
                : ts_evt.DataCache.GetDataByPrimaryKey<ts_DataDutyRoster_C, ts_DataDutyRoster>(
                    dr.DutyRosterEntryId.Value
                );
            // Only new rows take the date from the DTO; existing rows keep their stored date.
            if (dr.DutyRosterEntryId == null)
            {
                dataEntry.Date = dr.Date;
            }
            var dutyEntry = new DutyDay(dataEntry);

            if (dr.ContractId == null)
            {
                throw new ApplicationException("No Contract");
            }

            if (contract == null)
            {
                contract = ts_evt.DataCache.GetDataByPrimaryKey<ts_DataContract_C, ts_DataContract>(
                    dr.ContractId.Value
                );
            }
            dataEntry.Contract = contract;
            dataEntry.Note = dr.Note;

            // There are exactly three shift slots, filled by position. With one DTO shift, slot 0
            // is written and slots 1 and 2 are cleared; any DTO shifts beyond the third are
            // ignored.
            for (var n = 0; n < 3; n++)
            {
                if (dr.ShiftEntries.Length <= n)
                {
                    dataEntry.WorkShifts[n].ClearShift(true, true);
                    continue;
                }

                CreateWorkShift(dataEntry.WorkShifts[n], dr.ShiftEntries[n]);
            }

            return dutyEntry;
        }

        /// <summary>
        /// Only the time-of-day parts of Start and End are used, anchored to source.Date. An End
        /// not after Start rolls to the next day, so 22:00 to 06:00 ends at 06:00 the following
        /// day, and equal times span 24 hours.
        /// </summary>
        private void CreateWorkShift(WorkShift target, ShiftEntryDTO source)
        {
            if (source.End != null)
            {
                if (source.Start.TimeOfDay >= source.End.Value.TimeOfDay)
                {
                    target.Period = new Zeitraum(
                        source.Date.Date.Add(source.Start.TimeOfDay),
                        source.Date.Date.AddDays(1).Add(source.End.Value.TimeOfDay)
                    );
                }
                else
                {
                    target.Period = new Zeitraum(
                        source.Date.Date.Add(source.Start.TimeOfDay),
                        source.Date.Date.Add(source.End.Value.TimeOfDay)
                    );
                }
            }
            else
            {
                // Without an End the period is cleared, even if Start is set.
                target.Period = null;
            }

            target.WorkingMinutes = source.WorkingMinutes;
            target.ColorsRaw = new BackAndForeColor(
                source.BackColor ?? Color.Empty,
                source.ForeColor ?? Color.Empty
            );
            target.NoteColors = new BackAndForeColor(
                source.NoteBackColor ?? Color.Empty,
                source.NoteForeColor ?? Color.Empty
            );

            // Without a shift type id, the type comes from BasicCache.GetTimeAccountByChar(null).
            if (source.ShiftTypeId.HasValue)
            {
                target.ShiftType =
                    ts_evt.DataCache.GetDataByPrimaryKeyOrDefault<
                        ts_DataAZTypen_C,
                        ts_DataAZTypen
                    >(source.ShiftTypeId.Value);
            }
            else
            {
                target.ShiftType = ts_evt.BasicCache.GetTimeAccountByChar(null);
            }

            target.Note = source.Note;
        }

        /// <summary>
        /// Rereads warnings and permission from the manager, so the returned DTO reflects the entry
        /// as just saved.
        /// </summary>
        private DutyRosterEntryDTO Validate(DienstplanManager dpm, DutyDay dutyEntry)
        {
            var warnings = dpm.GetWarnings(dutyEntry.ContractDepartment, dutyEntry);

            var canEdit = dpm.GetPermission(dutyEntry) == GroupRight.ReadWrite;
            return CreateDutyRosterEntry(dutyEntry, warnings, canEdit);
        }

        /// <summary>
        /// The contract is loaded once and passed to CreateDutyRosterEntry so it is not fetched
        /// twice. The manager is loaded for the week of the entry date; the entry is saved and then
        /// re-validated.
        /// </summary>
        public DutyRosterEntryDTO SaveDutyRosterEntry(DutyRosterEntryDTO entry)
        {
            var user = GetInitializeAndGetUser();

            if (entry.ContractId == null)
            {
                throw new ApplicationException("No Contract");
            }

            var contract = GetContractById(entry.ContractId.Value);

            var dutyEntry = CreateDutyRosterEntry(entry, contract);

            var dpm = GetManagerByContract(contract, entry.Date, user);

            dpm.Save(dutyEntry);

            return Validate(dpm, dutyEntry);
        }

        /// <summary>
        /// Loads the stored entry with forceReload, so the shift is applied to current data. A new
        /// key picks the first empty slot, converting its one-based Shift to a zero-based index, or
        /// -1 when none is free; otherwise the index comes from the key. The shift is written only
        /// when the index is not negative.
        /// </summary>
        private DutyDay GetDutyEntryByShiftDTO(
            ShiftEntryDTO shiftEntry,
            out int index,
            out DienstplanManager dpm
        )
        {
            var user = GetInitializeAndGetUser();

            if (shiftEntry.ContractId == null)
            {
                throw new ApplicationException("No Contract");
            }

            var contract = GetContractById(shiftEntry.ContractId.Value);

            dpm = GetManagerByContract(contract, shiftEntry.Date, user);

            var dutyEntry = dpm.GetDienstplanEintrag(
                contract,
                shiftEntry.Date,
                forceReload: true
            );

            var shiftKey = new ShiftKey(shiftEntry.ShiftEntryKey);

            if (shiftKey.IsNew)
            {
                var emptyShift = dutyEntry.WorkShifts.FirstOrDefault(n => n.IsEmpty);
                if (emptyShift != null)
                {
                    index = emptyShift.Shift - 1;
                }
                else
                {
                    index = -1;
                }
            }
            else
            {
                index = shiftKey.ShiftIndex;
            }

            if (index >= 0)
            {
                CreateWorkShift(dutyEntry.WorkShifts[index], shiftEntry);
            }

            return dutyEntry;
        }

        /// <summary>
        /// A negative index means all slots are taken. After saving, the shift at the same index is
        /// returned, or the last listed shift when fewer are listed. For example, with index 2 but
        /// two listed shifts, element 1 is returned.
        /// </summary>
        public ShiftEntryDTO SaveShift(ShiftEntryDTO shiftEntry)
        {
            var dutyEntry = GetDutyEntryByShiftDTO(shiftEntry, out var index, out var dpm);
            if (index < 0)
            {
                throw new ApplicationException("All shifts of the day are taken.");
            }

            dpm.Save(dutyEntry);

            var dr = Validate(dpm, dutyEntry);
            if (dr.ShiftEntries.Length <= index)
            {
                return Validate(dpm, dutyEntry).ShiftEntries[dr.ShiftEntries.Length - 1];
            }
            return Validate(dpm, dutyEntry).ShiftEntries[index];
        }

        /// <summary>
        /// Requires write permission on the department's owner group. Unlike the other operations,
        /// a missing department, missing permission or unknown status id returns IsSuccessful false
        /// instead of throwing.
        /// </summary>
        public SetDutyRosterPeriodStatusResponse SetDutyRosterPeriodStatus(
            SetDutyRosterPeriodStatusRequest request
        )
        {
            var user = GetInitializeAndGetUser();
            var releaseService = Dependency.Resolve<IDutyRosterReleaseService>();

            var department = ts_evt.DataCache.GetDataByPrimaryKey<
                ts_DataDepartment_C,
                ts_DataDepartment
            >(request.SetDutyRosterPeriodStatusParameter.DepartmentId);

            if (department == null
                || user.GetUserGroup(department.OwnerGroupId, ts_DataPermission.ts_PermissionArea.Department)?.HasWriteRight != true)
            {
                return new SetDutyRosterPeriodStatusResponse { IsSuccessful = false };
            }

            var periodStatus = ts_evt.DataCache.GetDataByPrimaryKey<
                ts_DataDutyRosterPeriodStatus_C,
                ts_DataDutyRosterPeriodStatus
            >(request.SetDutyRosterPeriodStatusParameter.PeriodStatusId);

            if (periodStatus == null)
            {
                return new SetDutyRosterPeriodStatusResponse { IsSuccessful = false };
            }

            var result = releaseService.SetPeriodStatus(
                department,
                new Zeitraum(request.SetDutyRosterPeriodStatusParameter.PeriodStart, 7),
                periodStatus
            );

            return new SetDutyRosterPeriodStatusResponse { IsSuccessful = result.Success };
        }

        /// <summary>
        /// Loads the manager for the YearWeek containing the date, with only this contract's
        /// department for that week, using the Arbeitsplan roster type and the given user for
        /// permissions.
        /// </summary>
        private DienstplanManager GetManagerByContract(
            ts_DataContract contract,
            DateTime date,
            ts_DataUser userContext
        )
        {
            var yearWeek = new YearWeek(date);
            var contractDepartment = contract.GetContractDepartment(yearWeek.DatePeriod);

            var manager = DienstplanManager.GetManager(
                contractDepartment.WorkArea.Department,
                null
            );

            manager.LoadData(
                yearWeek.Period,
                ts_DataRosterType_C.GetArbeitsplan(),
                yearWeek.Period.Start,
                null,
                new[] { contractDepartment },
                null,
                userContext
            );

            return manager;
        }

        /// <summary>
        /// Loads the manager for an arbitrary period. The manager's department comes from the first
        /// contract, so the sequence must not be empty.
        /// </summary>
        private DienstplanManager GetManagerByContract(
            IEnumerable<ts_DataContract> contracts,
            Zeitraum period,
            ts_DataUser userContext
        )
        {
            var dienstplanManager = DienstplanManager.GetManager(
                contracts.First().GetContractDepartment(period).WorkArea.Department,
                null
            );

            dienstplanManager.LoadData(
                period,
                ts_DataRosterType_C.GetArbeitsplan(),
                period.Start,
                null,
                contracts.Select(n => n.GetContractDepartment(period)),
                null,
                userContext
            );

            return dienstplanManager;
        }

        private ts_DataContract GetContractById(int contractId)
        {
            return ts_evt.DataCache.GetDataByPrimaryKey<ts_DataContract_C, ts_DataContract>(
                contractId
            );
        }

        /// <summary>
        /// Collects the owner groups in which the user holds Department-area permission, keeping
        /// only Perso groups, then returns the Perso departments owned by those groups. The HashSet
        /// makes each department check a single lookup.
        /// </summary>
        private IList<ts_DataDepartment> GetDepartmentsWithPermission(ts_DataUser user)
        {
            var userGroupsWithPermission = new ts_DataPermission_C(
                    ts_evt.aktConnection,
                    user,
                    ts_DataPermission.ts_PermissionArea.Department
                )
                .Where(g => g.OwnerGroup.Modul == ts_Module.Perso)
                .Select(g => g.OwnerGroupId)
                .ToHashSet();

            return new ts_DataDepartment_C(ts_evt.aktConnection, false, ts_Module.Perso)
                .Where(d => userGroupsWithPermission.Contains(d.OwnerGroupId))
                .ToList();
        }

        /// <summary>
        /// WCF calls a public static Configure(ServiceConfiguration) on the service class to set up
        /// endpoints in code; here this is done for HTTP from the shared settings.
        /// </summary>
        public static void Configure(ServiceConfiguration config)
        {
            config.ConfigureServiceForHttp<IDutyRosterService>(Settings.Default);
        }
    }
}
