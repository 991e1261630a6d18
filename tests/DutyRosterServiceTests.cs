/*
 * Runs the duty roster service end to end through the shared host. Each test seeds its own
 * department, contract, shift type and roster weeks straight into the database with CreateRoster.
 * It then calls the service over HTTP with the token of a user who may write there, and checks the
 * entries, shifts, department list and printed PDF that come back. Every date is an offset from
 * Day: the week from Day is released and the week after it is planned. The database is shared
 * across tests, so each test creates fresh rows and users instead of expecting empty tables.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Jalbeno.WCF.Common.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.DataContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.MessageContracts;
using Jalbeno.WCF.DutyRosterService.Contracts.ServiceContracts;
using Xunit;

namespace Jalbeno.Tests
{
    /// <summary>
    /// Joins the Host collection, so these tests share the one running HostFixture and xUnit does
    /// not run them in parallel with the other classes in that collection.
    /// </summary>
    [Collection("Host")]
    public class DutyRosterServiceTests
    {
        /// <summary>
        /// A Monday; the week from it is released, the next one planned.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2040, 1, 2);

        /// <summary>
        /// Shared fixture injected by xUnit. It gives access to the database helper, the service
        /// caller and user creation.
        /// </summary>
        private readonly HostFixture m_host;

        public DutyRosterServiceTests(HostFixture host)
        {
            m_host = host;
        }

        /// <summary>
        /// A Perso department whose users enter everyone's data, a work area, Carl's contract served there, the
        /// shift type Early, a released and a planned week, and a user with write rights on the department.
        /// </summary>
        private class Roster
        {
            /// <summary>
            /// Keys returned by TestDatabase.Insert for the seeded rows. Early is the shift type
            /// id. Released is the id of the released period status, reused when a test releases
            /// the planned week.
            /// </summary>
            public int OwnerGroup, Department, WorkArea, Person, Contract, Early, Released;
            /// <summary>
            /// Bearer token of the user with write permission. Calls made with the token of a fresh
            /// user, who has no permission row, are the refused cases.
            /// </summary>
            public string Token;
        }

        /// <summary>
        /// Inserts rows in key order: owner group before department, department before work area,
        /// and person and contract type before contract. The contract and its work area assignment
        /// both run from Day minus 28 to Day plus 28, so every day the tests touch lies inside
        /// them.
        /// </summary>
        private Roster CreateRoster()
        {
            var db = m_host.Db;
            var r = new Roster();
            r.OwnerGroup = db.Insert("ts_dataownergroup", new { name = "Stage", modul = 1 });
            r.Department = db.Insert("ts_datadepartment", new { name = "Stage crew", ownergroupid = r.OwnerGroup, permissiondataentry = 2 });
            r.WorkArea = db.Insert("ts_dataworkarea", new { name = "Lights", departmentid = r.Department });
            r.Person = db.Insert("ts_dataperson", new { firstname = "Carl", lastname = "Carlson" });
            r.Contract = db.Insert("ts_datacontract", new
            {
                personid = r.Person, contracttypeid = db.Insert("ts_datacontracttype", new { name = "Crew" }), start = Day.AddDays(-28), end = Day.AddDays(28),
                ownergroupid = r.OwnerGroup
            });
            db.Insert("ts_datacontractdepartment", new { contractid = r.Contract, workareaid = r.WorkArea, start = Day.AddDays(-28), end = Day.AddDays(28) });
            // The shift type code gets a new GUID on every call, so repeated runs against the same
            // database never insert the same code twice.
            r.Early = db.Insert("ts_dataaztypen", new { name = "Early", code = "E" + Guid.NewGuid() });
            r.Released = db.Insert("ts_datadutyrosterperiodstatus", new { name = "Released", isreleasedstatus = true });
            // The released week runs from Day to Day plus 6, so GetDepartments reports Day plus 6
            // as the last released week. The planned week from Day plus 7 is the one the status
            // test releases later.
            AddPeriod(r.Department, Day, r.Released);
            AddPeriod(r.Department, Day.AddDays(7), db.Insert("ts_datadutyrosterperiodstatus", new { name = "Planned" }));
            var user = m_host.CreateUser();
            // Gives the new user write rights on the owner group that the department belongs to.
            // Without this row the user sees no departments and is refused entry reads.
            Permit(user.UserId, r.OwnerGroup);
            r.Token = user.Token;
            return r;
        }

        /// <summary>
        /// A period always spans seven days, from start to start plus 6, which is why
        /// LastReleasedWeek ends six days after a period start.
        /// </summary>
        private void AddPeriod(int department, DateTime start, int status) => m_host.Db.Insert("ts_datadutyrosterperiod",
            new { departmentid = department, start, end = start.AddDays(6), dutyrosterperiodstatusid = status });

        /// <summary>
        /// The reader in the status test gets a row that differs from this one only in
        /// haswritepermission, and that reader's SetDutyRosterPeriodStatus fails. This is the row
        /// that lets the status change succeed.
        /// </summary>
        private void Permit(int userId, int ownerGroup) => m_host.Db.Insert("ts_datapermission",
            new { userid = userId, ownergroupid = ownerGroup, permissionarea = 1, haswritepermission = 2 });

        /// <summary>
        /// Binds HostFixture.Call to the duty roster endpoint, so tests pass only a token and a
        /// lambda.
        /// </summary>
        private T Call<T>(string token, Func<IDutyRosterService, T> call) => m_host.Call("DutyRosterService.svc", token, call);

        /// <summary>
        /// Builds a period from Day plus first to Day plus last. For example, Days(0, 6) is exactly
        /// the released week.
        /// </summary>
        private static Period Days(int first, int last) => new Period { Start = Day.AddDays(first), End = Day.AddDays(last) };

        /// <summary>
        /// Builds a shift with start and end as hours on Day plus day, and with no end when end is
        /// null. The end is always placed on the same date, even for a night shift. WorkingMinutes
        /// wraps over midnight: 8 to 12 gives (12 - 8 + 24) % 24 = 4 hours, so 240 minutes. 22 to 6
        /// gives (6 - 22 + 24) % 24 = 8 hours, so 480 minutes. No end gives 0. ForeColor is white
        /// only when a back colour is given.
        /// </summary>
        private static ShiftEntryDTO Shift(int contract, int day, double start, double? end, int? shiftType, Color? back = null, string key = null) =>
            new ShiftEntryDTO
            {
                ContractId = contract, Date = Day.AddDays(day), Start = Day.AddDays(day).AddHours(start), End = end.HasValue ? Day.AddDays(day).AddHours(end.Value) : (DateTime?)null,
                ShiftTypeId = shiftType, BackColor = back, ForeColor = back == null ? (Color?)null : Color.White, WorkingMinutes = (int)(60 * (((end ?? start) - start + 24) % 24)),
                ShiftEntryKey = key
            };

        /// <summary>
        /// Reduces a shift to start, end, shift type name and back colour as an ARGB value, so
        /// shifts from different calls compare by value. Colours compare by ARGB alone rather than
        /// as Color objects.
        /// </summary>
        private static (DateTime, DateTime?, string, int?) Summary(ShiftEntryDTO s) => (s.Start, s.End, s.ShiftTypeName, s.BackColor?.ToArgb());

        /// <summary>
        /// Saves one entry on Day plus 1 with two shifts: a typed 8 to 12 shift in orange and an
        /// untyped 13 to 17 shift. The untyped shift causes the validation message. The two
        /// four-hour shifts make the 480 regular minutes.
        /// </summary>
        private DutyRosterEntryDTO SaveTwoShifts(Roster r) => Call(r.Token, c => c.SaveDutyRosterEntry(new DutyRosterEntryDTO
        {
            ContractId = r.Contract, Date = Day.AddDays(1), Note = "Premiere",
            ShiftEntries = new[] { Shift(r.Contract, 1, 8, 12, r.Early, Color.Orange), Shift(r.Contract, 1, 13, 17, null) }
        }));

        [Fact]
        public void EntryIsSavedReadBackAndAShiftAddedAndChanged()
        {
            var r = CreateRoster();
            // The second shift has neither a type name nor a back colour, so both come back null.
            var expected = new[] { (Day.AddDays(1).AddHours(8), (DateTime?)Day.AddDays(1).AddHours(12), "Early", (int?)Color.Orange.ToArgb()), (Day.AddDays(1).AddHours(13), Day.AddDays(1).AddHours(17), null, null) };

            var saved = SaveTwoShifts(r);

            Assert.Equal(expected, saved.ShiftEntries.Select(Summary));
            Assert.Equal(("Premiere", 480, true), (saved.Note, saved.RegularWorkingMinutes, saved.IsEditable));
            // Only the untyped second shift raises a message, and it is repeated on the entry as a
            // whole.
            Assert.Equal(new[] { "Shift 2 has no shift type." }, saved.ValidationInfos.Select(v => v.Text));
            Assert.Equal(new[] { 0, 1 }, saved.ShiftEntries.Select(s => s.ValidationInfos.Length));
            // Passing false returns just the days that have a saved entry, so the week yields
            // exactly one.
            var byPerson = Call(r.Token, c => c.GetDutyRosterEntriesByPerson(Days(0, 6), r.Person, false)).Single();
            // The status name comes from the released period that contains Day plus 1.
            Assert.Equal((saved.DutyRosterEntryId, "Released"), (byPerson.DutyRosterEntryId, byPerson.StatusName));
            Assert.Equal(expected, byPerson.ShiftEntries.Select(Summary));
            var shifts = Call(r.Token, c => c.GetShiftsByPerson(Days(0, 6), r.Person, false));
            Assert.Equal(expected, shifts.Select(Summary));
            // White is the ForeColor that Shift sets alongside the orange back colour, and it must
            // survive the round trip.
            Assert.Equal(Color.White.ToArgb(), shifts[0].ForeColor?.ToArgb());
            // A saved shift's key is WS, then the entry id, then a dash and its zero-based
            // position, so the second shift ends in -1.
            Assert.Equal($"WS{saved.DutyRosterEntryId}-1", shifts[1].ShiftEntryKey);
            Assert.Equal(expected, Call(r.Token, c => c.GetDutyRosterEntriesById(saved.DutyRosterEntryId.Value)).ShiftEntries.Select(Summary));
            // A fresh user has no permission row on the owner group, so reading by id faults
            // instead of returning the entry.
            Assert.Throws<FaultException<ServiceException>>(() => Call(m_host.CreateUser().Token, c => c.GetDutyRosterEntriesById(saved.DutyRosterEntryId.Value)));

            // A key of Date plus the day as yyyy-MM-dd asks for a new shift on that day. The same
            // key format is used in the other tests.
            var added = Call(r.Token, c => c.SaveShift(Shift(r.Contract, 1, 18, 20, r.Early, key: "Date" + Day.AddDays(1).ToString("yyyy-MM-dd"))));
            // Reusing an existing WS key changes that shift in place rather than adding another
            // one.
            var changed = Call(r.Token, c => c.SaveShift(Shift(r.Contract, 1, 14, 17, r.Early, key: shifts[1].ShiftEntryKey)));

            // The added shift joins the existing entry as its third shift, at position 2.
            Assert.Equal((Day.AddDays(1).AddHours(18), $"WS{saved.DutyRosterEntryId}-2"), (added.Start, added.ShiftEntryKey));
            Assert.Equal((Day.AddDays(1).AddHours(14), "Early"), (changed.Start, changed.ShiftTypeName));
            var entry = Call(r.Token, c => c.GetDutyRosterEntriesById(saved.DutyRosterEntryId.Value));
            // The entry lists its shifts by start time: the changed shift now starts at 14 and
            // sits between 8 and 18.
            Assert.Equal(new[] { 8, 14, 18 }, entry.ShiftEntries.Select(s => s.Start.Hour));
            // Once the second shift has a type, no validation message is left.
            Assert.Empty(entry.ValidationInfos);
        }

        [Fact]
        public void DepartmentIsListedWithItsLastReleasedWeekAndTheStatusIsChanged()
        {
            var r = CreateRoster();
            // A user with no permission row gets an empty department list, not a fault.
            Assert.Empty(Call(m_host.CreateUser().Token, c => c.GetDepartments()));

            var department = Call(r.Token, c => c.GetDepartments()).Single();

            // LastReleasedWeek is the last day of the latest released period, Day plus 6 here.
            Assert.Equal((r.Department, "Stage crew", Day.AddDays(6), DutyRosterPrintPeriod.Week), (department.Id, department.Name, department.LastReleasedWeek, department.PrintPeriod));
            var request = new SetDutyRosterPeriodStatusRequest
            {
                SetDutyRosterPeriodStatusParameter = new SetDutyRosterPeriodStatusParameter { DepartmentId = r.Department, PeriodStatusId = r.Released, PeriodStart = Day.AddDays(7) }
            };
            var reader = m_host.CreateUser();
            // Same permission row as Permit, but with haswritepermission 1.
            m_host.Db.Insert("ts_datapermission", new { userid = reader.UserId, ownergroupid = r.OwnerGroup, permissionarea = 1, haswritepermission = 1 });
            // The reader's refusal is reported through IsSuccessful rather than as a fault. The
            // next line confirms nothing changed.
            Assert.False(Call(reader.Token, c => c.SetDutyRosterPeriodStatus(request)).IsSuccessful);
            Assert.Equal(Day.AddDays(6), Call(r.Token, c => c.GetDepartments()).Single().LastReleasedWeek);
            Assert.True(Call(r.Token, c => c.SetDutyRosterPeriodStatus(request)).IsSuccessful);
            // Releasing the period that starts at Day plus 7 moves the last released week to its
            // end, Day plus 13.
            Assert.Equal(Day.AddDays(13), Call(r.Token, c => c.GetDepartments()).Single().LastReleasedWeek);
        }

        [Fact]
        public void PrintShowsTheShiftsOfTheReleasedWeeks()
        {
            var r = CreateRoster();
            SaveTwoShifts(r);
            // A shift in the second week, which is still planned, is expected to stay out of the
            // print.
            Call(r.Token, c => c.SaveShift(Shift(r.Contract, 8, 9, 10, r.Early, key: "Date" + Day.AddDays(8).ToString("yyyy-MM-dd"))));
            var request = new CreateDutyRosterPrintRequest
            {
                CreateDutyRosterPrintParameter = new CreateDutyRosterPrintParameter { DepartmentId = r.Department, PeriodStart = Day, PeriodLength = 2 }
            };

            // The returned stream must be copied inside the lambda, because HostFixture.Call
            // aborts the channel as soon as the lambda returns.
            var (result, pdf) = Call(r.Token, c =>
            {
                var response = c.CreateDutyRosterPrint(request);
                var stream = new MemoryStream();
                response.FileByteStream.CopyTo(stream);
                return (response.CreateFileResultMetaData, stream.ToArray());
            });

            Assert.Equal(("dutyroster.pdf", "application/pdf", true), (result.FileMetaData.FileName, result.FileMetaData.FileType, result.OperationResult.Success));
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, pdf);
            // With -layout and - as the output file, pdftotext writes the PDF text, laid out in
            // columns, to standard output.
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout {file} -") { RedirectStandardOutput = true, UseShellExecute = false });
            // Trimming and dropping blank lines keeps the checks independent of page spacing.
            var lines = pdftotext.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l != "").ToList();
            // Although PeriodLength is 2, the title covers only the released week. A day without
            // shifts is a bare heading. A person line lists each shift as start and end, plus the
            // type name only when the shift has one.
            Assert.Equal(new[] { "Duty roster 2040-01-02 - 2040-01-08", "Stage crew", "Mon 2040-01-02", "Tue 2040-01-03", "Carlson, Carl: 08:00-12:00 Early; 13:00-17:00" },
                lines.Take(5));
            // The last line is the released week's last day, so nothing from the planned week
            // follows.
            Assert.Equal("Sun 2040-01-08", lines.Last());
        }

        [Fact]
        public void DaysWithoutPermissionAreSkippedAndEmptyDaysGetPlaceholders()
        {
            var r = CreateRoster();
            // The second department has no permission row for the test user.
            var otherOwnerGroup = m_host.Db.Insert("ts_dataownergroup", new { name = "Other", modul = 1 });
            var otherDepartment = m_host.Db.Insert("ts_datadepartment", new { name = "Other", ownergroupid = otherOwnerGroup });
            // Ends the contract's work area assignment on Day plus 2 and moves it to the other
            // department from Day plus 3. This leaves only Day to Day plus 2 permitted.
            m_host.Db.Execute("UPDATE ts_datacontractdepartment SET \"end\" = @p0 WHERE contractid = @p1", Day.AddDays(2), r.Contract);
            m_host.Db.Insert("ts_datacontractdepartment", new
            {
                contractid = r.Contract, workareaid = m_host.Db.Insert("ts_dataworkarea", new { name = "Sound", departmentid = otherDepartment }), start = Day.AddDays(3), end = Day.AddDays(28)
            });
            SaveTwoShifts(r);

            var entries = Call(r.Token, c => c.GetDutyRosterEntriesByPerson(Days(0, 6), r.Person, true));

            // Passing true adds the days without a saved entry, but only the permitted ones, so
            // the list stops at Day plus 2.
            Assert.Equal(new[] { Day, Day.AddDays(1), Day.AddDays(2) }, entries.Select(e => e.Date));
            Assert.Equal(new[] { false, true, false }, entries.Select(e => e.DutyRosterEntryId.HasValue));
            Assert.Equal(new[] { 0, 2, 0 }, entries.Select(e => e.ShiftEntries.Length));
            Assert.Single(Call(r.Token, c => c.GetDutyRosterEntriesByPerson(Days(0, 6), r.Person, false)));
            var shifts = Call(r.Token, c => c.GetShiftsByPerson(Days(0, 6), r.Person, true));
            // With true, each empty permitted day gets one placeholder shift keyed Date plus the
            // day. Day plus 1 brings its two saved WS shifts.
            Assert.Equal(new[] { "Date2040-01-02", "WS", "WS", "Date2040-01-04" }, shifts.Select(s => s.ShiftEntryKey.StartsWith("WS") ? "WS" : s.ShiftEntryKey));
        }

        [Fact]
        public void CastsOfTheDayAreShownAsACastShift()
        {
            var r = CreateRoster();
            var db = m_host.Db;
            var production = db.Insert("ts_dataproduction", new { title = "Tosca" });
            // The activity runs from 19 to 22 on the same day as the saved entry.
            var activity = db.Insert("ts_dataactivity", new { date = Day.AddDays(1), start = Day.AddDays(1).AddHours(19), end = Day.AddDays(1).AddHours(22), title = "Show", productionid = production });
            var cast = db.Insert("ts_datacast", new
            {
                activityid = activity, roleid = db.Insert("ts_datarole", new { name = "Spot", productionid = production, modul = 1 }), personid = r.Person, contractid = r.Contract,
                caststatusid = db.Insert("ts_datacaststatus", new { name = "Sure", caststatus = 2 })
            });
            SaveTwoShifts(r);

            var entry = Call(r.Token, c => c.GetDutyRosterEntriesByPerson(Days(1, 1), r.Person, false)).Single();

            // The cast shows up as a third shift keyed CS plus the cast id. Its three hours, 19 to
            // 22, count as 180 other working minutes, apart from the regular minutes.
            Assert.Equal(("CS" + cast, "19:00-22:00 Show", 180), (entry.ShiftEntries[2].ShiftEntryKey, entry.ShiftEntries[2].ActivityCastInformation, entry.OtherWorkingMinutes));
        }

        [Fact]
        public void NightShiftEndsOnTheNextDay()
        {
            var r = CreateRoster();

            // The request sends 22 to 6 with both times on Day plus 4, as Shift always does.
            var night = Call(r.Token, c => c.SaveShift(Shift(r.Contract, 4, 22, 6, r.Early, key: "Date" + Day.AddDays(4).ToString("yyyy-MM-dd"))));

            // The service moves an end that falls before the start to the next day.
            Assert.Equal((Day.AddDays(4).AddHours(22), (DateTime?)Day.AddDays(5).AddHours(6)), (night.Start, night.End));
        }

        [Fact]
        public void AnUnknownDepartmentFaultsWithTheGenericServiceException()
        {
            var r = CreateRoster();
            // No department has id -1.
            var request = new CreateDutyRosterPrintRequest { CreateDutyRosterPrintParameter = new CreateDutyRosterPrintParameter { DepartmentId = -1, PeriodStart = Day } };

            var fault = Assert.Throws<FaultException<ServiceException>>(() => Call(r.Token, c => c.CreateDutyRosterPrint(request)));

            // The fault detail carries a generic message and is marked critical, whatever the
            // underlying error is.
            Assert.Equal(("Unknown internal service error. For details see log file.", true), (fault.Detail.Message, fault.Detail.IsCritical));
        }
    }
}
