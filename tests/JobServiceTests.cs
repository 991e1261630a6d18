/*
 * Runs the job service against a real scheduler process. SchedulerStandIn starts the scheduler
 * executable under mono at the address the job service is configured to call. It collects the
 * process's standard output as a log, and lets tests wait for log lines one after another.
 * JobServiceTests creates, updates, runs, reschedules and deletes jobs through the hosted service.
 * It checks the service's answers, the lines the scheduler logged, and what JobExists reports. The
 * last test checks the static AutoMapper configuration directly, with no service call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using AutoMapper;
using Jalbeno.Framework.ServiceProxy;
using Jalbeno.JobAgent.SchedulerService.Contracts.ServiceContracts;
using Jalbeno.WCF.JobService.Contracts.DataContracts;
using Jalbeno.WCF.JobService.Contracts.ServiceContracts;
using Jalbeno.WCF.JobService.Implementations;
using Xunit;
using Scheduler = Jalbeno.JobAgent.SchedulerService.Contracts.DataContracts;

namespace Jalbeno.Tests
{
    /// <summary>
    /// Runs the scheduler stand-in (Web/bin/SchedulerService.exe) as a child process at the address JobService
    /// calls (Web/Config/settings.jobservice.config), and reads its log.
    /// </summary>
    public class SchedulerStandIn : IDisposable
    {
        /// <summary>
        /// Scheduler child process, killed in Dispose.
        /// </summary>
        private readonly Process m_process;
        /// <summary>
        /// Every output line received so far. It is shared with the output thread, so it is only
        /// touched under its own lock.
        /// </summary>
        private readonly List<string> m_log = new List<string>();
        /// <summary>
        /// Index just past the last line matched by WaitForLog. Later waits search from here, so
        /// one line is never matched twice and expected lines must appear in order.
        /// </summary>
        private int m_read;

        public SchedulerStandIn()
        {
            var web = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "Web"));
            // Reads the single add element whose key is SchedulerServiceAddress, so the process
            // listens exactly where the job service will call.
            Address = XDocument.Load(Path.Combine(web, "Config", "settings.jobservice.config")).Descendants("add")
                .Single(a => (string)a.Attribute("key") == "SchedulerServiceAddress").Attribute("value").Value;
            m_process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(web, "bin", "SchedulerService.exe")}\" {Address}")
            {
                UseShellExecute = false, RedirectStandardOutput = true
            });
            // Runs on another thread for each output line. A null Data value, which arrives when
            // output ends, is stored as an empty line. PulseAll wakes any WaitForLog blocked on
            // the list.
            m_process.OutputDataReceived += (sender, e) =>
            {
                lock (m_log)
                {
                    m_log.Add(e.Data ?? "");
                    Monitor.PulseAll(m_log);
                }
            };
            // Reading starts only after the handler is attached, so no early line is lost.
            m_process.BeginOutputReadLine();
            // The constructor blocks until the scheduler reports it is listening, so the first
            // test cannot call too early.
            WaitForLog("Listening at " + Address);
        }

        public string Address { get; }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while new lines arrive.
        /// </summary>
        public string[] Log
        {
            get
            {
                lock (m_log)
                {
                    return m_log.ToArray();
                }
            }
        }

        /// <summary>
        /// Opens a new proxy over net.tcp for each call.
        /// </summary>
        public T Call<T>(Func<ISchedulerService, T> call) =>
            ServiceProxyFactory.Create<ISchedulerService>(new NetTcpBinding(), new EndpointAddress(Address)).Return(call);

        /// <summary>
        /// Waits for a line of the log, after the last one waited for, that holds the text.
        /// </summary>
        public void WaitForLog(string text)
        {
            // A wait fails after 30 seconds without the text.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            lock (m_log)
            {
                int index;
                // The search starts at m_read, so only lines after the previous match count.
                while ((index = m_log.FindIndex(m_read, l => l.Contains(text))) < 0)
                {
                    // Fails with the whole log once the deadline has passed or the process has
                    // exited.
                    Assert.True(DateTime.UtcNow < deadline && !m_process.HasExited, $"No '{text}' in the scheduler's log:\n{string.Join("\n", m_log)}");
                    // Waiting releases the lock for at most a second, so the exit and deadline
                    // checks run again even when no line arrives.
                    Monitor.Wait(m_log, TimeSpan.FromSeconds(1));
                }

                m_read = index + 1;
            }
        }

        public void Dispose()
        {
            m_process.Kill();
            m_process.Dispose();
        }
    }

    /// <summary>
    /// Shares the host with the other classes. The scheduler is created once for this class and
    /// disposed after its last test.
    /// </summary>
    [Collection("Host")]
    public class JobServiceTests : IClassFixture<SchedulerStandIn>
    {
        private readonly HostFixture m_host;
        private readonly SchedulerStandIn m_scheduler;

        public JobServiceTests(HostFixture host, SchedulerStandIn scheduler)
        {
            m_host = host;
            m_scheduler = scheduler;
        }

        private T Call<T>(string token, Func<IJobService, T> call) => m_host.Call("JobService.svc", token, call);

        private void Call(string token, Action<IJobService> call) => m_host.Call("JobService.svc", token, call);

        /// <summary>
        /// A job of type 1 whose trigger fires every 2 days from a fixed start time. isActive
        /// decides whether the service schedules it at all.
        /// </summary>
        private static JobDetails NewJob(bool isActive) => new JobDetails
        {
            Name = "Reminders", JobTypeId = 1, JobSettings = "to=all", IsActive = isActive,
            TriggerSettings = new TriggerSettings { StartTime = new DateTime(2030, 1, 1, 8, 0, 0), Interval = 2, IntervalUnit = TriggerIntervalUnit.Day }
        };

        [Fact]
        public void JobManagerCreatesRunsReschedulesAndDeletesJobs()
        {
            // The JobManagement group is created on first use and may change jobs.
            var token = m_host.CreateUser("JobManagement").Token;
            // Listing job types needs no token.
            Assert.Contains(Call(null, s => s.GetJobTypes("de")), t => t.Id == 2 && t.Name == "Export duty rosters");

            var id = Call(token, s => s.CreateJob(NewJob(true)));
            // The scheduler key is the job id, a bar and the job type, so changing the type
            // changes the key.
            m_scheduler.WaitForLog($"Scheduled {id}|1: job type 1, settings 'to=all', trigger from 2030-01-01T08:00:00 every 2 Day");
            Assert.Contains(Call(null, s => s.GetJobs()), j => j.Id == id && j.Name == "Reminders" && j.IsActive);
            // An unknown id returns null rather than a fault.
            Assert.Null(Call(token, s => s.GetJobDetails(-1)));

            var job = Call(token, s => s.GetJobDetails(id));
            Assert.Equal(TriggerIntervalUnit.Day, job.TriggerSettings.IntervalUnit);
            job.JobTypeId = 2;
            job.TriggerSettings.IntervalUnit = TriggerIntervalUnit.Week;
            // Updating removes the old scheduler job and schedules a new one under the new key, as
            // the two waits show.
            Call(token, s => s.UpdateJob(job));
            m_scheduler.WaitForLog($"Deleted {id}|1");
            m_scheduler.WaitForLog($"Scheduled {id}|2: job type 2, settings 'to=all', trigger from 2030-01-01T08:00:00 every 2 Week");

            // Run settings reach the scheduler as key=value pairs. RunJob itself needs no token.
            Call(null, s => s.RunJob(id, new Dictionary<string, string> { { "date", "2030-01-02" } }));
            m_scheduler.WaitForLog($"Triggered {id}|2: job type 2, settings 'to=all', run settings date=2030-01-02");

            // Rescheduling clears all scheduler jobs and schedules the active ones again, so the
            // old id|1 key is gone.
            Call(token, s => s.RescheduleJobs());
            m_scheduler.WaitForLog("Deleted all jobs");
            m_scheduler.WaitForLog($"Scheduled {id}|2:");
            Assert.False(m_scheduler.Call(s => s.JobExists($"{id}|1")));

            Call(token, s => s.DeleteJob(id));
            m_scheduler.WaitForLog($"Deleted {id}|2");
            Assert.False(m_scheduler.Call(s => s.JobExists($"{id}|2")));
            Assert.DoesNotContain(Call(null, s => s.GetJobs()), j => j.Id == id);
        }

        [Fact]
        public void CreateJobAndRescheduleJobsRefuseACallerWithoutTheRole()
        {
            var token = m_host.CreateUser("Staff").Token;
            // A member of a group other than JobManagement is refused with the standard access
            // denied fault.
            var fault = Assert.Throws<FaultException>(() => Call(token, s => s.CreateJob(NewJob(true))));
            Assert.Equal("Access is denied.", fault.Message);
            // Without a token, RescheduleJobs is refused as well, although GetJobs and RunJob work
            // without one.
            Assert.Equal("Access is denied.", Assert.Throws<FaultException>(() => Call(null, s => s.RescheduleJobs())).Message);
        }

        [Fact]
        public void InactiveJobIsNeitherScheduledNorRun()
        {
            var id = Call(m_host.CreateUser("JobManagement").Token, s => s.CreateJob(NewJob(false)));
            Call(null, s => s.RunJob(id, null));
            // An inactive job is never handed to the scheduler, and running it triggers nothing.
            Assert.False(m_scheduler.Call(s => s.JobExists($"{id}|1")));
            // The leading space keeps a longer id from matching. For id 5, the search is for "
            // 5|1", which is not in a line for job 15|1.
            Assert.DoesNotContain(m_scheduler.Log, l => l.Contains($" {id}|1"));
        }

        [Fact]
        public void RegisterMapConfiguresTheStaticMapperOneToOne()
        {
            // Configures the static Mapper, which is shared by the whole test process.
            MapperConfig.RegisterMap();
            var trigger = Mapper.Map<Scheduler.TriggerSettings>(NewJob(true).TriggerSettings);
            Assert.Equal(new DateTime(2030, 1, 1, 8, 0, 0), trigger.StartTime);
            Assert.Equal(2, trigger.Interval);
            Assert.Equal(Scheduler.TriggerIntervalUnit.Day, trigger.IntervalUnit);
            // The enum also maps back from the scheduler's type to the service's type.
            Assert.Equal(TriggerIntervalUnit.Month, Mapper.Map<TriggerIntervalUnit>(Scheduler.TriggerIntervalUnit.Month));
        }
    }
}
