/*
 * Builds a daily schedule document as a stream for a schedule id and a date range. It returns null
 * when the id is not a daily schedule or when the current user may not output it for that range.
 */
using System;
using System.IO;
using System.Linq;
using Jalbeno.Core;
using Jalbeno.Core.Interfaces;
using Jalbeno.Core.InversionOfControl;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Plan;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.SchedulesService.Implementations
{
    public class DocumentTools
    {
        [CanBeNull]
        public static Stream CreateDailyScheduleDocument(Contracts.DataContracts.Schedule schedule, DateTime start, DateTime end, PrintFileFormat format)
        {
            var dailySchedule = new ts_DataPlanLayout_C(ts_evt.aktConnection, schedule.Id).FirstOrDefault() as ts_DataDailySchedule;
            if (dailySchedule == null)
            {
                return null;
            }

            if (!Dependency.Resolve<IPlanPermissionsSettingsService>().IsUserAllowedToOutputSchedule(ts_evt.Security.User, dailySchedule, new Zeitraum(start, end)))
            {
                return null;
            }

            // The document starts at start and spans as many days as Zeitraum reports for the
            // range. The boolean passed on is true only for PDF.
            var configuration = new DailySchedulePlanConfiguration
            {
                DailySchedule = dailySchedule,
                Date = start,
                Days = new Zeitraum(start, end).NumDays
            };
            return Dependency.Resolve<IDailyScheduleService>().CreateDocumentForTheaWeb(configuration, format == PrintFileFormat.PDF);
        }
    }
}
