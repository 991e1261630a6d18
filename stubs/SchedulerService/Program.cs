// Stand-in for the job agent's scheduler service that JobService commands over net.tcp (the agent itself
// is not to be had here). mono Web/bin/SchedulerService.exe [address] listens at the address (default: the
// "Address" of SchedulerService.exe.config), keeps the scheduled jobs in memory, offers the job types of
// its config file, and writes each scheduling, trigger (with its run settings) and deletion to its log,
// the standard output. It runs no job itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Jalbeno.JobAgent.SchedulerService.Contracts.DataContracts;
using Jalbeno.JobAgent.SchedulerService.Contracts.ServiceContracts;

namespace Jalbeno.Stubs.SchedulerService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SchedulerService : ISchedulerService
    {
        private const string JobTypeKeyPrefix = "JobType:";

        private readonly ConcurrentDictionary<string, ScheduledJob> m_jobs = new ConcurrentDictionary<string, ScheduledJob>();

        private class ScheduledJob
        {
            public int JobTypeId { get; set; }
            public string JobSettings { get; set; }
            public TriggerSettings TriggerSettings { get; set; }
        }

        public static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Address"];
            var host = new ServiceHost(new SchedulerService());
            host.AddServiceEndpoint(typeof(ISchedulerService), new NetTcpBinding(), address);
            host.Open();
            Log($"Listening at {address}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void ScheduleJob(string jobName, int jobTypeId, string jobSettings, TriggerSettings triggerSettings)
        {
            m_jobs[jobName] = new ScheduledJob { JobTypeId = jobTypeId, JobSettings = jobSettings, TriggerSettings = triggerSettings };
            Log($"Scheduled {jobName}: job type {jobTypeId}, settings '{jobSettings}', trigger "
                + (triggerSettings == null ? "none" : $"from {triggerSettings.StartTime:s} every {triggerSettings.Interval} {triggerSettings.IntervalUnit}"));
        }

        public void DeleteJob(string jobName)
        {
            Log(m_jobs.TryRemove(jobName, out _) ? $"Deleted {jobName}" : $"Delete {jobName}: not scheduled");
        }

        public bool JobExists(string jobName)
        {
            return m_jobs.ContainsKey(jobName);
        }

        public void TriggerJob(string jobName, IDictionary<string, string> runSettings)
        {
            if (!m_jobs.TryGetValue(jobName, out var job))
            {
                throw new FaultException($"Job {jobName} is not scheduled.");
            }

            Log($"Triggered {jobName}: job type {job.JobTypeId}, settings '{job.JobSettings}', run settings "
                + string.Join(", ", (runSettings ?? new Dictionary<string, string>()).Select(s => $"{s.Key}={s.Value}")));
        }

        public void DeleteAllJobs()
        {
            var count = m_jobs.Count;
            m_jobs.Clear();
            Log($"Deleted all jobs ({count})");
        }

        public JobType[] GetJobTypes()
        {
            return ConfigurationManager.AppSettings.AllKeys
                .Where(k => k.StartsWith(JobTypeKeyPrefix))
                .Select(k => new JobType { Id = int.Parse(k.Substring(JobTypeKeyPrefix.Length)), Name = ConfigurationManager.AppSettings[k] })
                .ToArray();
        }

        private static void Log(string message)
        {
            Console.WriteLine($"{DateTime.Now:s} {message}");
        }
    }
}
