/*
 * Declares the job service's WCF contract and the data it exchanges. Listing gives the short
 * JobInformation of each job, while reading, creating and updating one job use JobDetails, which
 * adds the settings text and the trigger. Jobs are addressed by their int id, and RunJob takes
 * extra settings as string pairs for that one run. GetJobTypes takes a culture string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Jalbeno.WCF.JobService.Contracts.DataContracts;

namespace Jalbeno.WCF.JobService.Contracts.ServiceContracts
{
    /// <summary>
    /// Manages the jobs of the job agent: keeps them in the database and schedules them with its scheduler.
    /// </summary>
    [ServiceContract]
    public interface IJobService
    {
        [OperationContract]
        JobInformation[] GetJobs();

        [OperationContract]
        JobDetails GetJobDetails(int jobId);

        [OperationContract]
        int CreateJob(JobDetails jobDetails);

        [OperationContract]
        void UpdateJob(JobDetails jobDetails);

        [OperationContract]
        void DeleteJob(int jobId);

        [OperationContract]
        void RunJob(int jobId, IDictionary<string, string> runSettings);

        [OperationContract]
        void RescheduleJobs();

        [OperationContract]
        JobType[] GetJobTypes(string culture);
    }
}

namespace Jalbeno.WCF.JobService.Contracts.DataContracts
{
    [DataContract]
    public class JobInformation
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int JobTypeId { get; set; }

        [DataMember]
        public bool IsActive { get; set; }
    }

    [DataContract]
    public class JobDetails : JobInformation
    {
        /// <summary>
        /// The settings the job type reads, as text.
        /// </summary>
        [DataMember]
        public string JobSettings { get; set; }

        [DataMember]
        public TriggerSettings TriggerSettings { get; set; }
    }

    /// <summary>
    /// When the job runs: first at StartTime, then every Interval IntervalUnits.
    /// </summary>
    [DataContract]
    public class TriggerSettings
    {
        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// For example, StartTime 08:00 with Interval 2 and IntervalUnit Hour means runs at 08:00,
        /// 10:00, 12:00 and so on, as the class comment reads.
        /// </summary>
        [DataMember]
        public int Interval { get; set; }

        [DataMember]
        public TriggerIntervalUnit IntervalUnit { get; set; }
    }

    /// <summary>
    /// DataContractSerializer sends enum members by name, so renaming a member breaks clients,
    /// while the explicit numbers keep the underlying values fixed when members are reordered.
    /// </summary>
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
