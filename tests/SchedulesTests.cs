/*
 * Tests the schedule helpers DataTools and DocumentTools in the test process rather than through a
 * service. The constructor points ts_evt at the fixture's database, gives it a new ts_Security,
 * and builds the dependency container once, so the helpers read the rows the tests insert. Plan
 * and Permit insert plan layouts and their sharing rows, with periods given as day offsets from
 * Day. Group and User create signed-in users through the fixture. The tests check which plans a
 * user sees, how a plan layout becomes a Schedule, and what a daily schedule PDF contains.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using Jalbeno.Core.InversionOfControl;
using Jalbeno.DataClasses.Global;
using Jalbeno.DataClasses.Plan;
using Jalbeno.DataClasses.Security;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.SchedulesService.Contracts.DataContracts;
using Jalbeno.WCF.SchedulesService.Implementations;
using Xunit;
using Type = Jalbeno.DataClasses.Plan.ts_DataPlanLayout.PlanLayoutType;

namespace Jalbeno.Tests
{
    /// <summary>
    /// The schedule helpers have no service: they are called in this process, set up as
    /// Jalbenov4Utilities.Initialize sets up a service, against the fixture's database.
    /// </summary>
    [Collection("Host")]
    public class SchedulesTests
    {
        /// <summary>
        /// Every permitted period and activity date below is an offset from this day.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2031, 3, 2);
        private readonly HostFixture m_host;

        public SchedulesTests(HostFixture host)
        {
            m_host = host;
            // These are static, so every test instance sets the same values again before the
            // helpers read them.
            ts_evt.aktConnection = host.Db.Connection;
            ts_evt.Security = new ts_Security();
            // The container is built only once per process. Later instances find it set and skip
            // this step.
            if (Dependency.Container == null)
            {
                Jalbenov4Utilities.InitializeContainer(null);
            }
        }

        /// <summary>
        /// Stores no plan settings XML when settings is null. productionRequired is written to both
        /// the master and the activity settings. Which of the two a Schedule reflects depends on
        /// the plan type, as the conversion test shows.
        /// </summary>
        private int Plan(Type type, PlanSettings settings = null, bool productionRequired = false) =>
            m_host.Db.Insert("ts_dataplanlayout", new
            {
                name = "Plan " + type, planartid = type, plansettingsxml = settings == null ? null : ts_Serialization.SerializeToXmlString(settings),
                masterplansettingsxml = ts_Serialization.SerializeToXmlString(new MasterPlanSettings { WithProductionFilter = productionRequired }),
                activitysettingsxml = ts_Serialization.SerializeToXmlString(new ActivityPlanSettings { OnlyProductionFilter = productionRequired })
            });

        /// <summary>
        /// A null group makes the row apply to every user. By default the permitted period runs
        /// from Day to Day plus 30.
        /// </summary>
        private void Permit(int plan, int? group, SharingStatus status, int firstDay = 0, int lastDay = 30) =>
            m_host.Db.Insert("ts_dataplanlayoutpermission",
                new { planlayoutid = plan, userid = group, publishinweb = status, start = Day.AddDays(firstDay), end = Day.AddDays(lastDay) });

        /// <summary>
        /// A new group and a new user in it.
        /// </summary>
        private (int GroupId, ts_DataUser Member) Group()
        {
            // A unique group name keeps memberships from other tests and runs out of this group.
            var group = "Schedules" + Guid.NewGuid().ToString("N");
            var member = User(group);
            // CreateUser made the group row when it added the member, so its id is read back by
            // login name.
            return (m_host.Db.Scalar<int>("SELECT userid FROM ts_datauser WHERE loginname = @p0", group), member);
        }

        /// <summary>
        /// Creates and signs in the user through the fixture, then loads it through
        /// ts_evt.DataCache as the helpers expect.
        /// </summary>
        private ts_DataUser User(params string[] groups) =>
            ts_evt.DataCache.GetDataByPrimaryKey<ts_DataUser_C, ts_DataUser>(m_host.CreateUser(groups).UserId);

        private static Schedule Schedule(int plan) => DataTools.ConvertPlanToSchedule(DataTools.LoadPlan(plan));

        [Fact]
        public void UsersSeeTheVisiblePlansOfTheirGroupsAndThePublic()
        {
            var (groupId, member) = Group();
            var ofGroup = Plan(Type.planungsart_s_plan);
            Permit(ofGroup, groupId, SharingStatus.Public, 2, 9);
            Permit(ofGroup, groupId, SharingStatus.Public, 4, 12);
            var ofPublic = Plan(Type.planungsart_dienstplan_fv);
            Permit(ofPublic, null, SharingStatus.Public);
            var hidden = Plan(Type.planungsart_dienstplan_zv);
            Permit(hidden, groupId, SharingStatus.Hidden);
            Permit(hidden, null, SharingStatus.Hidden);
            var notListed = Plan(Type.planungsart_dienstplan);
            Permit(notListed, null, SharingStatus.Public);

            // The database is shared, so the checks below keep only this test's four plans.
            var plans = DataTools.LoadPlans(member).ToDictionary(p => p.Plan.PlanLayoutId);
            // Hidden plans drop out. The planungsart_dienstplan plan stays out even though it is
            // shared publicly.
            Assert.Equal(new[] { ofGroup, ofPublic }, plans.Keys.Intersect(new[] { ofGroup, ofPublic, hidden, notListed }));
            Assert.True(plans[ofGroup].IsPublic);
            // The two rows for the same group merge into one period: the earliest start, Day plus
            // 2, to the latest end, Day plus 12.
            Assert.Equal((Day.AddDays(2), Day.AddDays(12)), (plans[ofGroup].Start, plans[ofGroup].End));

            var publicPlans = DataTools.LoadPlans(User()).Select(p => p.Plan.PlanLayoutId).ToList();
            // A user in no group sees only the plan shared with everyone.
            Assert.Equal(new[] { ofPublic }, publicPlans.Intersect(new[] { ofGroup, ofPublic, hidden, notListed }));
        }

        [Fact]
        public void PlansBecomeSchedulesWithTheirTypePeriodsAndPermittedPeriod()
        {
            var master = Plan(Type.planungsart_monatsplan_gesamt, new PlanSettings { PeriodType = SchedulePeriodType.MonthBased, PeriodCount = 3 }, true);
            Permit(master, null, SharingStatus.Hidden, 1, 9);
            Permit(master, null, SharingStatus.Hidden, 3, 12);
            // Every sharing row is Hidden, so the plan is not public.
            Assert.False(DataTools.LoadPlan(master).IsPublic);
            var schedule = Schedule(master);
            // The permitted period spans both rows, from Day plus 1 to Day plus 12.
            Assert.Equal((master, ScheduleType.CompanyActivityBased, SchedulePeriodType.MonthBased, 3, true, Day.AddDays(1), Day.AddDays(12)),
                (schedule.Id, schedule.Type, schedule.SchedulePeriodType, schedule.SchedulePeriodCount, schedule.IsProductionRequired,
                    schedule.AvailableOutputPeriod.Start, schedule.AvailableOutputPeriod.End));

            var daily = Plan(Type.planungsart_dienstplan_ap, new PlanSettings { PeriodCount = 2 }, true);
            Permit(daily, null, SharingStatus.Public);
            schedule = Schedule(daily);
            // With no period type given, the period type is still MonthBased. The production flag
            // is not carried over for this type.
            Assert.Equal((ScheduleType.GroundForcesActivityBased, SchedulePeriodType.MonthBased, 2, false),
                (schedule.Type, schedule.SchedulePeriodType, schedule.SchedulePeriodCount, schedule.IsProductionRequired));

            var plain = Plan(Type.planungsart_monatsplan_info, new PlanSettings { PeriodType = SchedulePeriodType.MonthBased, PeriodCount = 2 });
            Permit(plain, null, SharingStatus.Public);
            schedule = Schedule(plain);
            // A planungsart_monatsplan_info plan becomes GraphTool with one week, whatever its
            // settings say.
            Assert.Equal((ScheduleType.GraphTool, SchedulePeriodType.WeekBased, 1), (schedule.Type, schedule.SchedulePeriodType, schedule.SchedulePeriodCount));
        }

        [Fact]
        public void ActivityBasedPlansAndProductionsAreLoadedById()
        {
            var plan = Plan(Type.planungsart_s_plan, new PlanSettings { PeriodCount = 4 }, true);
            // Returns the activity plan with its stored settings when the schedule is activity
            // based.
            var loaded = Assert.IsType<ts_DataActivityPlan>(DataTools.LoadActivityBasedPlan(new Schedule { Id = plan, Type = ScheduleType.ActivityBased }));
            Assert.Equal((4, true), (loaded.PlanSettings.PeriodCount, loaded.ActivitySettings.OnlyProductionFilter));
            // Returns null when the schedule type is GraphTool or the plan layout is
            // planungsart_dienstplan, even for the same ids.
            Assert.Null(DataTools.LoadActivityBasedPlan(new Schedule { Id = plan, Type = ScheduleType.GraphTool }));
            Assert.Null(DataTools.LoadActivityBasedPlan(new Schedule { Id = Plan(Type.planungsart_dienstplan), Type = ScheduleType.ActivityBased }));

            // Inserts a production with default values only, to get a real id.
            var production = m_host.Db.Scalar<int>("INSERT INTO ts_dataproduction DEFAULT VALUES RETURNING productionid");
            Assert.Equal(production, DataTools.LoadProduction(production).ProductionId);
            Assert.Null(DataTools.LoadProduction(-1));
        }

        [Fact]
        public void ADailyScheduleDocumentListsTheActivitiesOfItsDaysForAnAllowedUser()
        {
            var (groupId, member) = Group();
            var daily = Plan(Type.planungsart_dienstplan_zv);
            Permit(daily, groupId, SharingStatus.Public, 0, 10);
            var title = Guid.NewGuid().ToString("N");
            // Only Day to Day plus 2 are printed: the first activity is inside that range and the
            // second is after it.
            m_host.Db.Insert("ts_dataactivity", new { date = Day.AddDays(1), start = Day.AddDays(1).AddHours(19.5), title = "In " + title });
            m_host.Db.Insert("ts_dataactivity", new { date = Day.AddDays(3), start = Day.AddDays(3), title = "Out " + title });
            // The date is Day plus 2 but the start is 00:30 on the next day. The date decides
            // inclusion, and the time comes from the start.
            m_host.Db.Insert("ts_dataactivity", new { date = Day.AddDays(2), start = Day.AddDays(3).AddHours(0.5), title = "Night " + title });
            // The helper takes no user argument, so the only thing that tells it the caller is the
            // NameIdentifier claim on Thread.CurrentPrincipal.
            Stream Document(ts_DataUser user, int lastDay, int plan = 0)
            {
                var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.UserID.ToString()) });
                Thread.CurrentPrincipal = new ClaimsPrincipal(identity);
                return DocumentTools.CreateDailyScheduleDocument(new Schedule { Id = plan == 0 ? daily : plan }, Day, Day.AddDays(lastDay), PrintFileFormat.PDF);
            }

            var file = Path.GetTempFileName();
            using (var pdf = File.Create(file))
            {
                Document(member, 2).CopyTo(pdf);
            }

            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true, UseShellExecute = false });
            var text = pdftotext.StandardOutput.ReadToEnd();
            File.Delete(file);
            Assert.Contains("19:30 In " + title, text);
            Assert.Contains("00:30 Night " + title, text);
            Assert.DoesNotContain("Out " + title, text);

            // Null for a user outside the group, for a range past the permitted Day plus 10, and
            // for a plan the member has no sharing row for.
            Assert.Null(Document(User(), 2));
            Assert.Null(Document(member, 11));
            Assert.Null(Document(member, 2, Plan(Type.planungsart_s_plan)));
        }
    }
}
