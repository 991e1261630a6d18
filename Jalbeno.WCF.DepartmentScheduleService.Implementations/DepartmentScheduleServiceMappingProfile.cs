/*
 * Builds the AutoMapper configuration that turns the scheduling data-layer objects into the
 * service's data contracts, so that a mapper built from this profile can convert, for example, a
 * cast entry with its activity, person, role caption and status in one call. Nested members are
 * not converted inline: members such as WorkArea.Department, ContractData.Person or Cast.Activity
 * are filled by whichever other map here matches their source and target types, so the maps depend
 * on one another. Enum-like types are registered with bare CreateMap calls and rely on
 * AutoMapper's naming conventions. Beyond renamed members, the maps pick the first e-mail address,
 * build a combined role caption for multi-part productions and cut status times down to whole
 * minutes.
 */
using System;
using System.Drawing;
using System.Linq;
using AutoMapper;
using Jalbeno.Chor;
using Jalbeno.Core;
using Jalbeno.DataClasses;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.DataClasses.Perso;
using Jalbeno.DataClasses.Personal;
using Jalbeno.DataTypes.Enums;
using Jalbeno.Framework;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Enums;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts;

namespace Jalbeno.WCF.DepartmentScheduleService.Implementations
{
    /// <summary>
    /// Profile holding every source-to-contract map the department schedule service uses; it has no
    /// state of its own beyond the registered maps.
    /// </summary>
    public class DepartmentScheduleServiceMappingProfile : Profile
    {
        /// <summary>
        /// Fixed name under which AutoMapper registers this profile.
        /// </summary>
        public override string ProfileName => "DepartmentScheduleServiceMappingProfile";

        /// <summary>
        /// All maps are registered here at construction; AutoMapper resolves nested member maps by
        /// type pair once the configuration is built, so the order of the CreateMap calls does not
        /// matter.
        /// </summary>
        public DepartmentScheduleServiceMappingProfile()
        {
            CreateMap<ts_DataDepartment, Department>()
                .ForMember(x => x.DepartmentId, opt => opt.MapFrom(source => source.DepartmentId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name));

            CreateMap<ts_DataActivityType, ActivityType>()
                .ForMember(x => x.ActivityTypeId, opt => opt.MapFrom(source => source.ActivityTypeId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.ShortName, opt => opt.MapFrom(source => source.ShortName));

            CreateMap<ts_DataFormulaConfiguration, Formula>()
                .ForMember(x => x.Id, opt => opt.MapFrom(source => source.FormulaConfigurationId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.Code, opt => opt.MapFrom(source => source.Code));

            // Maps a contract as seen through its department link: contract-level fields come
            // through the Contract navigation, while the sort key and work area come from the link
            // row itself, so they are the values for that particular department.
            CreateMap<ts_DataContractDepartment, ContractData>()
                .ForMember(x => x.ContractId, opt => opt.MapFrom(source => source.ContractId))
                .ForMember(x => x.ContractType, opt => opt.MapFrom(source => source.Contract.ContractType))
                .ForMember(x => x.OrderKey, opt => opt.MapFrom(source => source.SortKey))
                .ForMember(x => x.Period, opt => opt.MapFrom(source => source.Contract.Period))
                .ForMember(x => x.Person, opt => opt.MapFrom(source => source.Contract.Person))
                .ForMember(x => x.WorkArea, opt => opt.MapFrom(source => source.WorkArea));

            // Maps a contract reached directly rather than through a department link, so sort key
            // and work area are taken from the first ContractsPerso entry; this expects at least
            // one entry, and with several, the one used depends on the collection's order.
            CreateMap<ts_DataContract, ContractData>()
                .ForMember(x => x.ContractId, opt => opt.MapFrom(source => source.ContractId))
                .ForMember(x => x.ContractType, opt => opt.MapFrom(source => source.ContractType))
                .ForMember(x => x.OrderKey, opt => opt.MapFrom(source => source.ContractsPerso.First().SortKey))
                .ForMember(x => x.Period, opt => opt.MapFrom(source => source.Period))
                .ForMember(x => x.Person, opt => opt.MapFrom(source => source.Person))
                .ForMember(x => x.WorkArea, opt => opt.MapFrom(source => source.ContractsPerso.First().WorkArea));

            // Department is converted by the department map above, and OrderIndex takes the
            // source's Sort value.
            CreateMap<ts_DataWorkArea, WorkArea>()
                .ForMember(x => x.WorkAreaId, opt => opt.MapFrom(source => source.WorkAreaId))
                .ForMember(x => x.Department, opt => opt.MapFrom(source => source.Department))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.OrderIndex, opt => opt.MapFrom(source => source.Sort));

            // Type is filled from the category enum through the bare category map registered next.
            CreateMap<ts_DataContractType, ContractType>()
                .ForMember(x => x.ContractTypeId, opt => opt.MapFrom(source => source.ContractTypeId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.Type, opt => opt.MapFrom(source => source.ContractTypesCategory));

            CreateMap<ts_DataContractType.ts_ContractTypesCategory, ContractTypeSubType>();

            // EmailAddress is the only member not copied straight across; it comes from
            // GetFirstMailAddress and is null when the person has no e-mail entry.
            CreateMap<ts_DataPerson, Common.Contracts.DataContracts.Person>()
                .ForMember(x => x.PersonId, opt => opt.MapFrom(source => source.PersonId))
                .ForMember(x => x.FirstName, opt => opt.MapFrom(source => source.FirstName))
                .ForMember(x => x.FirstNameCode, opt => opt.MapFrom(source => source.FirstNameCode))
                .ForMember(x => x.KeyName, opt => opt.MapFrom(source => source.KeyName))
                .ForMember(x => x.LastName, opt => opt.MapFrom(source => source.LastName))
                .ForMember(x => x.EmailAddress, opt => opt.MapFrom(source => GetFirstMailAddress(source)));

            // Activity and Person are converted by their own maps further down and above.
            CreateMap<ts_DataCast, Cast>()
                .ForMember(x => x.CastId, opt => opt.MapFrom(source => source.CastId))
                .ForMember(x => x.Activity, opt => opt.MapFrom(source => source.Activity))
                .ForMember(x => x.Person, opt => opt.MapFrom(source => source.Person))
                .ForMember(x => x.RoleName,
                    opt => opt.MapFrom(source =>
                        source.Activity.Production.IsMultiPart
                            ? source.Role.Name + " / " + source.Role.Production.Title
                            : source.Role.Name))
                .ForMember(x => x.Status, opt => opt.MapFrom(source => source.CastStatus));
            
            // Type is converted from the status enum through the bare map registered next.
            CreateMap<ts_DataCastStatus, CastStatus>()
                .ForMember(x => x.CastStatusId, opt => opt.MapFrom(source => source.CastStatusId))
                .ForMember(x => x.ForegroundColor, opt => opt.MapFrom(source => source.ForeColor))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.OrderIndex, opt => opt.MapFrom(source => source.Sort))
                .ForMember(x => x.ShortName, opt => opt.MapFrom(source => source.NameShort))
                .ForMember(x => x.Type, opt => opt.MapFrom(source => source.CastStatus));

            CreateMap<ts_DataCastStatus.CastStatusTyp, CastStatusTypeSubType>();

            // Status is flattened from the linked ActivityStatus row, and Type goes through the
            // activity type map; StageId takes LocationId, the same key the stage map uses for
            // Stage.StageId, so activities can be matched to stages.
            CreateMap<ts_DataActivity, Activity>()
                .ForMember(x => x.ActivityId, opt => opt.MapFrom(source => source.ActivityId))
                .ForMember(x => x.Date, opt => opt.MapFrom(source => source.Date))
                .ForMember(x => x.End, opt => opt.MapFrom(source => source.End))
                .ForMember(x => x.ProductionName, opt => opt.MapFrom(source => source.Title))
                .ForMember(x => x.StageId, opt => opt.MapFrom(source => source.LocationId))
                .ForMember(x => x.Start, opt => opt.MapFrom(source => source.Start))
                .ForMember(x => x.Status, opt => opt.MapFrom(source => source.ActivityStatus.Status))
                .ForMember(x => x.Type, opt => opt.MapFrom(source => source.ActivityType))
                .ForMember(x => x.ProductionId, opt => opt.MapFrom(source => source.ProductionId));

            CreateMap<ts_AuffStatus, ActivityStatus>();

            // Period map used by ContractData.Period and ActivityOrPeriodColumn.Period.
            CreateMap<Zeitraum, Common.Contracts.DataContracts.Period>()
                .ForMember(x => x.Start, opt => opt.MapFrom(source => source.Start))
                .ForMember(x => x.End, opt => opt.MapFrom(source => source.End));

            // Columns is a collection; each element is converted by the ActivityOrPeriodCol map
            // below.
            CreateMap<DayColSet, DayColumnSet>()
                .ForMember(x => x.BackgroundColor, opt => opt.MapFrom(source => source.BackColor))
                .ForMember(x => x.Columns, opt => opt.MapFrom(source => source.Cols))
                .ForMember(x => x.Day, opt => opt.MapFrom(source => source.Day));

            // Flattens the nested Colors object into separate back and fore color members.
            CreateMap<FontStyleAndColor, Common.Contracts.DataContracts.FontStyleAndColor>()
                .ForMember(x => x.BackColor, opt => opt.MapFrom(source => source.Colors.BackColor))
                .ForMember(x => x.ForeColor, opt => opt.MapFrom(source => source.Colors.ForeColor))
                .ForMember(x => x.FontStyle, opt => opt.MapFrom(source => source.FontStyle));

            // Each column reuses the style, activity and period maps, so a column converts
            // together with its activity and period.
            CreateMap<ActivityOrPeriodCol, ActivityOrPeriodColumn>()
                .ForMember(x => x.FontStyleAndColor, opt => opt.MapFrom(source => source.FontStyleAndColor))
                .ForMember(x => x.Activity, opt => opt.MapFrom(source => source.Activity))
                .ForMember(x => x.Caption, opt => opt.MapFrom(source => source.Caption))
                .ForMember(x => x.Period, opt => opt.MapFrom(source => source.Period));

            CreateMap<DayColSet, DayColumnSet>()
                .ForMember(x => x.BackgroundColor, opt => opt.MapFrom(source => source.BackColor))
                .ForMember(x => x.Columns, opt => opt.MapFrom(source => source.Cols))
                .ForMember(x => x.Day, opt => opt.MapFrom(source => source.Day));

            // Flattens CellStyle into separate color and font members; TextFragments is built
            // element by element from Text using the formatted text map that follows.
            CreateMap<TsCellSettings, CellData>()
                .ForMember(x => x.BackgroundColor, opt => opt.MapFrom(source => source.CellStyle.BackColor))
                .ForMember(x => x.ForegroundColor, opt => opt.MapFrom(source => source.CellStyle.ForeColor))
                .ForMember(x => x.FontStyle, opt => opt.MapFrom(source => source.CellStyle.FontStyle))
                .ForMember(x => x.TextFragments, opt => opt.MapFrom(source => source.Text));

            // Format is converted by the font format map below, which in turn uses the font info
            // map.
            CreateMap<Framework.FormattedText, Contracts.DataContracts.FormattedText>()
                .ForMember(x => x.Text, opt => opt.MapFrom(source => source.Text))
                .ForMember(x => x.Format, opt => opt.MapFrom(source => source.Format));

            CreateMap<Framework.FontFormat, Contracts.DataContracts.FontFormat>()
                .ForMember(x => x.Font, opt => opt.MapFrom(source => source.Font))
                .ForMember(x => x.BackgroundColor, opt => opt.MapFrom(source => source.BackColor))
                .ForMember(x => x.ForegroundColor, opt => opt.MapFrom(source => source.ForeColor));

            CreateMap<Framework.FontInfo, Contracts.DataContracts.FontInfo>()
                .ForMember(x => x.FontFamily, opt => opt.MapFrom(source => source.FontFamily))
                .ForMember(x => x.Size, opt => opt.MapFrom(source => source.Size))
                .ForMember(x => x.Bold, opt => opt.MapFrom(source => source.Bold))
                .ForMember(x => x.Italic, opt => opt.MapFrom(source => source.Italic))
                .ForMember(x => x.Underline, opt => opt.MapFrom(source => source.Underline))
                .ForMember(x => x.Capitalized, opt => opt.MapFrom(source => source.Capitalized))
                .ForMember(x => x.Strikeout, opt => opt.MapFrom(source => source.Strikeout));

            CreateMap<Framework.Enums.DefaultBoolean, Contracts.DataContracts.DefaultBoolean>();

            CreateMap<ts_DataRole, Role>()
                .ForMember(x => x.Id, opt => opt.MapFrom(source => source.RoleId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name));

            // StageId comes from LocationId, matching Activity.StageId.
            CreateMap<ts_DataLocation, Stage>()
                .ForMember(x => x.StageId, opt => opt.MapFrom(source => source.LocationId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.ShortName, opt => opt.MapFrom(source => source.ShortName))
                .ForMember(x => x.OrderIndex, opt => opt.MapFrom(source => source.Sort));

            // StatusTypeId takes ShiftTypeId, the same key PersonStatus.StatusTypeId is mapped
            // from, which links a person status to its type; BarColor comes from BlockBackColor.
            CreateMap<ts_DataAZTypen, StatusType>()
                .ForMember(x => x.StatusTypeId, opt => opt.MapFrom(source => source.ShiftTypeId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.Code, opt => opt.MapFrom(source => source.Code))
                .ForMember(x => x.OrderIndex, opt => opt.MapFrom(source => source.Sort))
                .ForMember(x => x.BackgroundColor, opt => opt.MapFrom(source => source.BackColor))
                .ForMember(x => x.BarColor, opt => opt.MapFrom(source => source.BlockBackColor));

            // Start and end dates are taken from the DateTime-valued source members, while times
            // are kept separately.
            CreateMap<ts_DataPersStatus, PersonStatus>()
                .ForMember(x => x.EndDate, opt => opt.MapFrom(source => source.EndDateDateTime))
                .ForMember(x => x.EndTime,
                    opt => opt.MapFrom(source =>
                        source.EndTime.HasValue
                            ? (TimeSpan?)new TimeSpan(source.EndTime.Value.Hour, source.EndTime.Value.Minute, 0)
                            : null))
                .ForMember(x => x.Note, opt => opt.MapFrom(source => source.Summary))
                .ForMember(x => x.PersonId, opt => opt.MapFrom(source => source.PersonId))
                .ForMember(x => x.StartDate, opt => opt.MapFrom(source => source.StartDateDateTime))
                .ForMember(x => x.StartTime,
                    opt => opt.MapFrom(source =>
                        source.StartTime.HasValue
                            ? (TimeSpan?)new TimeSpan(source.StartTime.Value.Hour, source.StartTime.Value.Minute, 0)
                            : null))
                .ForMember(x => x.Status, opt => opt.MapFrom(source => source.StatusStatus))
                .ForMember(x => x.StatusTypeId, opt => opt.MapFrom(source => source.ShiftTypeId));

        }

        /// <summary>
        /// Returns the DataValue of the first communication entry whose type medium is e-mail, in
        /// the order of ComEntries, or null when no entry matches.
        /// </summary>
        [CanBeNull]
        private static string GetFirstMailAddress(ts_DataPerson source)
        {
            return source.ComEntries
                .FirstOrDefault(c => c.CommunicationEntryType.Medium == ts_DataCommunicationType.KomTyp.Email)?.DataValue;
        }
    }
}
