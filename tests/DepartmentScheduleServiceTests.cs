/*
 * Tests the department schedule service end to end over the shared host. CreateSchedule writes a
 * small orchestra scenario straight into the database and returns the inserted ids and a token for
 * a user with full rights. The tests then call the service with that token, or with tokens of
 * users who have partial rights, none, or rights through a group. They check schedule contents,
 * adding and deleting casts, per-user filters, printing, and the fault or result messages for
 * refused and unknown input. Each schedule gets its own three-day window, so data from other tests
 * in the same database stays out of view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Jalbeno.DataClasses.Orchester;
using Jalbeno.Framework.Tools;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.DataContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.MessageContracts;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.ServiceContracts;
using Xunit;

namespace Jalbeno.Tests
{
    [Collection("Host")]
    public class DepartmentScheduleServiceTests
    {
        private const int Orchester = 2;
        /// <summary>
        /// Shared by every test instance and started at a random offset, so separate runs against
        /// the same database also start on different days.
        /// </summary>
        private static int s_days = new Random().Next(20000);
        private readonly HostFixture m_host;

        public DepartmentScheduleServiceTests(HostFixture host)
        {
            m_host = host;
        }

        /// <summary>
        /// A department of two work areas with a contract each (Anna plays violin, Bert cello), a rehearsal of a
        /// production with a violin and a cello role, Anna cast in the violin role, a formula counting casts (more
        /// than 0 in red), and a user with write rights.
        /// </summary>
        private class Schedule
        {
            public DateTime Day;
            /// <summary>
            /// Hold the row ids that CreateSchedule inserted, for use in service calls and
            /// assertions.
            /// </summary>
            public int OwnerGroup, Department, Violins, Cellos, Activity, AnnasCast;
            public (int Contract, int Role) Anna, Bert;
            public string Token;
            /// <summary>
            /// Covers Day-1 to Day+1, three days, which matches the step of 3 in CreateSchedule.
            /// </summary>
            public Period Period => new Period { Start = Day.AddDays(-1), End = Day.AddDays(1) };
        }

        private Schedule CreateSchedule()
        {
            var db = m_host.Db;
            // Interlocked.Add advances the shared counter by 3 and returns the new value; for
            // example a counter at 100 gives day offset 103 (window 102–104), and the next
            // schedule gets 106 (window 105–107), so the windows never overlap.
            var s = new Schedule { Day = new DateTime(2040, 1, 1).AddDays(Interlocked.Add(ref s_days, 3)) };
            s.OwnerGroup = db.Insert("ts_dataownergroup", new { name = "Orchestra", modul = 2 });
            s.Department = db.Insert("ts_datadepartment", new { name = "Orchestra", ownergroupid = s.OwnerGroup });
            s.Violins = db.Insert("ts_dataworkarea", new { name = "Violins", sort = 1, departmentid = s.Department });
            s.Cellos = db.Insert("ts_dataworkarea", new { name = "Cellos", sort = 2, departmentid = s.Department });
            var production = db.Insert("ts_dataproduction", new { title = "Fidelio" });
            s.Activity = db.Insert("ts_dataactivity", new { date = s.Day, start = s.Day.AddHours(10), end = s.Day.AddHours(13), title = "Rehearsal", productionid = production });
            s.Anna = AddMusician(s, "Anna", "Violin", s.Violins, production);
            s.Bert = AddMusician(s, "Bert", "Cello", s.Cellos, production);
            var mail = db.Insert("ts_datacommunicationtype", new { name = "Mail", medium = 1 });
            db.Insert("ts_datacommunicationentry", new { personid = PersonOf(s.Anna.Contract), communicationtypeid = mail, datavalue = "anna@example.org" });
            var sure = db.Insert("ts_datacaststatus", new { name = "Sure", sort = 1, forecolor = Color.Green.ToArgb(), caststatus = 2 });
            db.Insert("ts_datacaststatus", new { name = "Requested", sort = 2, caststatus = 1 });
            // Anna's cast uses the Sure status, which the tests below see as SureCast; Bert stays
            // uncast, which leaves the cello need open.
            s.AnnasCast = db.Insert("ts_datacast", new { activityid = s.Activity, roleid = s.Anna.Role, personid = PersonOf(s.Anna.Contract), contractid = s.Anna.Contract, caststatusid = sure });
            // Parameter "0" is the threshold: Anna's one cast gives 1, which the schedule test
            // expects shown in red.
            db.Insert("ts_dataformulaconfiguration", new { departmentid = s.Department, name = "Services", formulaparameter = "0" });
            var user = m_host.CreateUser();
            // Right 2 with no options gives write access to the whole owner group; the tests show
            // this as CanWrite true.
            Permit(user.UserId, s, 2, null);
            s.Token = user.Token;
            return s;
        }

        /// <summary>
        /// Adds a person with a contract valid from Day-30 to Day+30, assigned to the work area,
        /// qualified for the instrument, and a production role in that work area that needs the
        /// same qualification; it returns the contract and role ids.
        /// </summary>
        private (int Contract, int Role) AddMusician(Schedule s, string name, string instrument, int workArea, int production)
        {
            var db = m_host.Db;
            var person = db.Insert("ts_dataperson", new { firstname = name, lastname = name + "son" });
            var contract = db.Insert("ts_datacontract", new
            {
                personid = person, contracttypeid = db.Insert("ts_datacontracttype", new { name = "Tutti" }), start = s.Day.AddDays(-30), end = s.Day.AddDays(30)
            });
            // sortkey follows the work-area id, so Violins (inserted first) sorts before Cellos,
            // and Anna's contract lists before Bert's.
            db.Insert("ts_datacontractdepartment", new { contractid = contract, workareaid = workArea, sortkey = workArea, start = s.Day.AddDays(-30), end = s.Day.AddDays(30) });
            var qualification = db.Insert("ts_dataqualification", new { name = instrument });
            db.Insert("ts_datapersonqualification", new { personid = person, qualificationid = qualification, contractid = contract });
            var role = db.Insert("ts_datarole", new { name = instrument + " 1", productionid = production, modul = 2, workareaid = workArea });
            db.Insert("ts_datarolequalification", new { roleid = role, qualificationid = qualification });
            return (contract, role);
        }

        /// <summary>
        /// AddMusician returns only contract and role, so the person id is read back from the
        /// contract row.
        /// </summary>
        private int PersonOf(int contract) => m_host.Db.Scalar<int>("SELECT personid FROM ts_datacontract WHERE contractid = @p0", contract);

        /// <summary>
        /// Grants the user, or a group's user row, rights on the schedule's owner group in the
        /// Orchester area; options, if given, are stored as XML and limit the rights per work area.
        /// </summary>
        private void Permit(int userId, Schedule s, int right, OrchestraSecurityOptions options)
        {
            m_host.Db.Insert("ts_datapermission", new
            {
                userid = userId, ownergroupid = s.OwnerGroup, permissionarea = Orchester, haswritepermission = right,
                options = options == null ? null : ts_Serialization.SerializeToXmlString(options)
            });
        }

        private T Call<T>(string token, Func<IDepartmentScheduleService, T> call) => m_host.Call("DepartmentScheduleService.svc", token, call);

        private void Call(string token, Action<IDepartmentScheduleService> call) => m_host.Call("DepartmentScheduleService.svc", token, call);

        /// <summary>
        /// Joins the text fragments of the one cell for this activity and contract with ", "; an
        /// empty cell gives "", and a missing cell throws from Single.
        /// </summary>
        private static string CellText(DepartmentScheduleData data, int activity, int contract) => string.Join(", ", data.ScheduledData
            .Single(c => c.Key.Item1.Activity.ActivityId == activity && c.Key.Item2.ContractId == contract).Value.TextFragments.Select(t => t.Text));

        /// <summary>
        /// Gives the filter as (work area name, selected) pairs in the order the service returns
        /// them, so tests can compare order as well.
        /// </summary>
        private (string, bool)[] Filter(string token, Schedule s) =>
            Call(token, c => c.GetWorkareaFilter(s.Department)).Select(f => (f.WorkAreaName, f.IsSelected)).ToArray();

        [Fact]
        public void ScheduleShowsDaysContractsCellsAndFormulas()
        {
            var s = CreateSchedule();

            var data = Call(s.Token, c => c.GetScheduleData(s.Department, s.Period));

            // Requests three days, and gets one column per day, including days with no activity.
            Assert.Equal(new[] { s.Day.AddDays(-1), s.Day, s.Day.AddDays(1) }, data.DayColumns.Select(d => d.Day));
            Assert.Equal("Rehearsal", data.DayColumns[1].Columns.Single(c => c.Activity.ActivityId == s.Activity).Caption);
            Assert.Equal(new[] { s.Anna.Contract, s.Bert.Contract }, data.Contracts.Select(c => c.ContractId));
            Assert.Equal(new[] { "anna@example.org", null }, data.Contracts.Select(c => c.Person.EmailAddress));
            // Anna's cell shows her role name; Bert's is empty, since he has no cast.
            Assert.Equal(new[] { "Violin 1", "" }, data.Contracts.Select(c => CellText(data, s.Activity, c.ContractId)));
            var formula = data.FormulaResults.Single();
            Assert.Equal((s.Anna.Contract, "Services", "1", Color.Red.ToArgb()),
                (formula.Key.Item1.ContractId, formula.Key.Item2.Name, formula.Value.Value, formula.Value.Color));
            // The cello role is uncast, so the rehearsal still needs one person in Cellos.
            Assert.Equal(1, data.WorkAreaNeeds[Tuple.Create(s.Activity, s.Cellos)]);

            var forContract = Call(s.Token, c => c.GetScheduleDataForContract(s.Bert.Contract, s.Period));
            // The per-contract form returns only the contract that was asked for.
            Assert.Equal(new[] { s.Bert.Contract }, forContract.Contracts.Select(c => c.ContractId));
        }

        [Fact]
        public void CastIsAddedOnceShownAndDeleted()
        {
            var s = CreateSchedule();
            // Bert's only castable role is his own cello role, marked contractual and not
            // prohibited.
            var role = Call(s.Token, c => c.GetCastableRoles(s.Bert.Contract, s.Activity)).Single();
            Assert.Equal((s.Bert.Role, "Cello 1", true, false), (role.Id, role.Name, role.IsContractual, role.CreationProhibited));
            Assert.True(Call(s.Token, c => c.CanAddCast(s.Activity, s.Bert.Contract, s.Bert.Role)).Success);

            Call(s.Token, c => c.AddCast(s.Activity, s.Bert.Role, s.Bert.Contract));

            var cast = Call(s.Token, c => c.GetCast(s.Activity, s.Bert.Contract)).Single();
            Assert.Equal(("Cello 1", CastStatusTypeSubType.SureCast, false), (cast.RoleName, cast.Status.Type, cast.IsReadOnly));
            Assert.Equal("Cello 1", CellText(Call(s.Token, c => c.GetScheduleData(s.Department, s.Period)), s.Activity, s.Bert.Contract));
            // Once Bert is cast, no castable role is left for him in this activity.
            Assert.Empty(Call(s.Token, c => c.GetCastableRoles(s.Bert.Contract, s.Activity)));
            var meeting = m_host.Db.Insert("ts_dataactivity", new { date = s.Day, start = s.Day.AddHours(15), end = s.Day.AddHours(16), title = "Meeting" });
            // An activity with no production offers no roles at all.
            Assert.Empty(Call(s.Token, c => c.GetCastableRoles(s.Bert.Contract, meeting)));
            Assert.Equal("Already Casted", Call(s.Token, c => c.CanAddCast(s.Activity, s.Bert.Contract, s.Bert.Role)).Message);
            // CanAddCast reports the refusal as a result message, while AddCast throws a fault
            // with its own wording.
            var twice = Assert.Throws<FaultException>(() => Call(s.Token, c => c.AddCast(s.Activity, s.Bert.Role, s.Bert.Contract)));
            Assert.Equal("Person already casted in that role", twice.Message);

            Assert.True(Call(s.Token, c => c.CanDeleteCast(cast.CastId, s.Bert.Contract)).Success);
            Call(s.Token, c => c.DeleteCast(cast.CastId, s.Bert.Contract));
            Assert.Empty(Call(s.Token, c => c.GetCast(s.Activity, s.Bert.Contract)));
        }

        [Fact]
        public void WorkAreaFilterAndContractFilterAreKeptPerUser()
        {
            var s = CreateSchedule();
            Assert.Equal(new[] { ("Violins", true), ("Cellos", true) }, Filter(s.Token, s));

            // Saving only Cellos unselects Violins, so Anna's contract drops out of the schedule.
            Call(s.Token, c => c.SaveWorkAreaFilter(s.Department, new[] { s.Cellos }));

            Assert.Equal(new[] { ("Violins", false), ("Cellos", true) }, Filter(s.Token, s));
            Assert.Equal(new[] { s.Bert.Contract }, Call(s.Token, c => c.GetScheduleData(s.Department, s.Period)).Contracts.Select(c => c.ContractId));
            var other = m_host.CreateUser();
            Permit(other.UserId, s, 2, null);
            // The filter is kept per user: a second user with the same rights still sees both
            // areas selected.
            Assert.Equal(new[] { ("Violins", true), ("Cellos", true) }, Filter(other.Token, s));

            Assert.False(Call(s.Token, c => c.GetProductionContractFilterEnabled()));
            Call(s.Token, c => c.SetProductionContractFilterEnabled(true));
            Assert.True(Call(s.Token, c => c.GetProductionContractFilterEnabled()));
            // Selecting both areas again removes the work-area filter, so only the production
            // filter limits the list; Bert, who has no cast, drops out and only Anna remains.
            Call(s.Token, c => c.SaveWorkAreaFilter(s.Department, new[] { s.Violins, s.Cellos }));
            Assert.Equal(new[] { s.Anna.Contract }, Call(s.Token, c => c.GetScheduleData(s.Department, s.Period)).Contracts.Select(c => c.ContractId));
        }

        [Fact]
        public void PrintedScheduleShowsTheCasts()
        {
            var s = CreateSchedule();
            var request = new PrintCastRequest
            {
                PrintCastParameter = new PrintCastParameter { DepartmentId = s.Department, Start = s.Period.Start, End = s.Period.End, FileFormat = PrintFileFormat.PDF }
            };

            // The response stream is copied inside the callback, so the bytes are read before Call
            // returns.
            var (result, pdf) = Call(s.Token, c =>
            {
                var response = c.PrintCast(request);
                var stream = new MemoryStream();
                response.FileByteStream.CopyTo(stream);
                return (response.CreateFileResultMetaData, stream.ToArray());
            });

            Assert.Equal(("schedule.pdf", "application/pdf", true), (result.FileMetaData.FileName, result.FileMetaData.FileType, result.OperationResult.Success));
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            // Needs the pdftotext tool on the path; the text of the PDF is read from its standard
            // output.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"{file} -") { RedirectStandardOutput = true, UseShellExecute = false });
            var lines = pdftotext.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).ToList();
            // The line after the one ending in "Rehearsal" must name Anna with her role.
            Assert.Equal("Annason, Anna: Violin 1", lines[lines.FindIndex(l => l.EndsWith("Rehearsal")) + 1]);
        }

        [Fact]
        public void DepartmentsAreListedWithFullRights()
        {
            var s = CreateSchedule();

            var department = Call(s.Token, c => c.GetDepartmentsUserCanReadOrWrite()).Single();

            Assert.Equal((s.Department, "Orchestra", true, true), (department.DepartmentId, department.Name, department.CanRead, department.CanWrite));
            Assert.Equal(new[] { s.Violins, s.Cellos }, department.ManageableInstrumentGroups);
        }

        [Fact]
        public void PartialRightsWriteOnlyTheWritableWorkAreasAndDeleteOnlyUnsureCasts()
        {
            var s = CreateSchedule();
            var user = m_host.CreateUser();
            // Right 1 with options: Violins writable, Cellos readable only.
            Permit(user.UserId, s, 1, new OrchestraSecurityOptions
            {
                WorkAreaPermissions = new List<OrchestraWorkAreaPermission>
                {
                    new OrchestraWorkAreaPermission { WorkAreaId = s.Violins, IsWritable = true },
                    new OrchestraWorkAreaPermission { WorkAreaId = s.Cellos }
                }
            });

            // Writability follows the contract's work area: Anna's violin contract may take even
            // the cello role, while Bert's cello contract is refused below.
            Assert.True(Call(user.Token, c => c.CanAddCast(s.Activity, s.Anna.Contract, s.Bert.Role)).Success);
            Assert.Equal("Not Authorized for this operation", Call(user.Token, c => c.CanAddCast(s.Activity, s.Bert.Contract, s.Bert.Role)).Message);
            Assert.True(Call(user.Token, c => c.GetCastableRoles(s.Bert.Contract, s.Activity)).Single().CreationProhibited);
            Call(user.Token, c => c.AddCast(s.Activity, s.Bert.Role, s.Anna.Contract));

            var casts = Call(user.Token, c => c.GetCast(s.Activity, s.Anna.Contract)).OrderBy(c => c.CastId);
            // Ordered by id: Anna's existing Sure cast is read-only for this user, while the one
            // just added has status NotCast and stays editable.
            Assert.Equal(new[] { (CastStatusTypeSubType.SureCast, true), (CastStatusTypeSubType.NotCast, false) }, casts.Select(c => (c.Status.Type, c.IsReadOnly)));
            Assert.Equal("Not Authorized for this operation", Call(user.Token, c => c.CanDeleteCast(s.AnnasCast, s.Anna.Contract)).Message);
            // A cast with status 0 ("Free") is inserted directly; unlike the Sure cast, this user
            // may delete it.
            var free = m_host.Db.Insert("ts_datacast", new
            {
                activityid = s.Activity, roleid = s.Anna.Role, personid = PersonOf(s.Anna.Contract), contractid = s.Anna.Contract,
                caststatusid = m_host.Db.Insert("ts_datacaststatus", new { name = "Free", sort = 3, caststatus = 0 })
            });
            Assert.True(Call(user.Token, c => c.CanDeleteCast(free, s.Anna.Contract)).Success);
            var department = Call(user.Token, c => c.GetDepartmentsUserCanReadOrWrite()).Single();
            // Partial rights read as CanRead without CanWrite, yet both work areas stay manageable
            // and selected.
            Assert.Equal((true, false), (department.CanRead, department.CanWrite));
            Assert.Equal(new[] { s.Violins, s.Cellos }, department.ManageableInstrumentGroups);
            Assert.Equal(new[] { ("Violins", true), ("Cellos", true) }, Filter(user.Token, s));
        }

        [Fact]
        public void WithoutAPermissionNothingIsAllowedButAGroupsPermissionCounts()
        {
            var s = CreateSchedule();
            // A new user with no permission row at all.
            var stranger = m_host.CreateUser().Token;

            Assert.Equal("Not Authorized for this operation", Call(stranger, c => c.CanAddCast(s.Activity, s.Bert.Contract, s.Bert.Role)).Message);
            // Read calls still work but come back read-only, while write calls and the
            // per-contract schedule are refused.
            Assert.Equal("Operation denied.", Assert.Throws<FaultException>(() => Call(stranger, c => c.AddCast(s.Activity, s.Bert.Role, s.Bert.Contract))).Message);
            Assert.True(Call(stranger, c => c.GetCast(s.Activity, s.Anna.Contract)).Single().IsReadOnly);
            Assert.Equal("Unknown ContractDepartment or Access denied.",
                Assert.Throws<FaultException>(() => Call(stranger, c => c.GetScheduleDataForContract(s.Bert.Contract, s.Period))).Message);
            Assert.Empty(Call(stranger, c => c.GetDepartmentsUserCanReadOrWrite()));
            Assert.Empty(Filter(stranger, s));

            var group = "Orchestra managers " + Guid.NewGuid();
            var member = m_host.CreateUser(group).Token;
            // The group's own user row, found by its login name, gets full rights, and the
            // member's token then gains them through the group.
            Permit(m_host.Db.Scalar<int>("SELECT userid FROM ts_datauser WHERE loginname = @p0", group), s, 2, null);
            Assert.True(Call(member, c => c.CanAddCast(s.Activity, s.Bert.Contract, s.Bert.Role)).Success);
        }

        [Fact]
        public void UnknownIdsAreRefused()
        {
            var s = CreateSchedule();

            // Unknown ids give specific messages: the Get and Add calls throw faults, while the
            // Can calls return them in their result.
            Assert.Equal("Unknown Department or Access denied.", Assert.Throws<FaultException>(() => Call(s.Token, c => c.GetScheduleData(-1, s.Period))).Message);
            Assert.Equal("Unknown Activity", Assert.Throws<FaultException>(() => Call(s.Token, c => c.AddCast(-1, s.Bert.Role, s.Bert.Contract))).Message);
            Assert.Equal("Unknown Role", Call(s.Token, c => c.CanAddCast(s.Activity, s.Bert.Contract, -1)).Message);
            Assert.Equal("Unknown Cast", Call(s.Token, c => c.CanDeleteCast(-1, s.Bert.Contract)).Message);
        }
    }
}
