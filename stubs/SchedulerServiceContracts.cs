// Stand-in for the contract of the job agent's scheduler service, which JobService commands over net.tcp
// (its address is SchedulerServiceAddress in Web/Config/settings.jobservice.config). The stand-in server
// is stubs/SchedulerService; the data contracts have the members of JobService's own, so that its mapping
// profile maps them one to one.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.JobAgent.SchedulerService.Contracts.DataContracts;

namespace Jalbeno.JobAgent.SchedulerService.Contracts.ServiceContracts
{
    [ServiceContract]
    public interface ISchedulerService
    {
        /// <summary>
        /// Schedules a job under its name, replacing one of the same name.
        /// </summary>
        [OperationContract]
        void ScheduleJob(string jobName, int jobTypeId, string jobSettings, TriggerSettings triggerSettings);

        [OperationContract]
        void DeleteJob(string jobName);

        [OperationContract]
        bool JobExists(string jobName);

        /// <summary>
        /// Runs a scheduled job now, with the given settings for this run.
        /// </summary>
        [OperationContract]
        void TriggerJob(string jobName, IDictionary<string, string> runSettings);

        [OperationContract]
        void DeleteAllJobs();

        [OperationContract]
        JobType[] GetJobTypes();
    }
}

namespace Jalbeno.JobAgent.SchedulerService.Contracts.DataContracts
{
    [DataContract]
    public class TriggerSettings
    {
        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public int Interval { get; set; }

        [DataMember]
        public TriggerIntervalUnit IntervalUnit { get; set; }
    }

    [DataContract]
    public enum TriggerIntervalUnit
    {
        [EnumMember]
        Minute = 0,

        [EnumMember]
        Hour = 1,

        [EnumMember]
        Day = 2,

        [EnumMember]
        Week = 3,

        [EnumMember]
        Month = 4
    }

    [DataContract]
    public class JobType
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
