/*
 * Declares two-way AutoMapper maps between the job-service contract types and the scheduler
 * contract types for interval units, trigger settings and job types. JobService uses the
 * trigger-settings direction when it schedules jobs.
 */
using AutoMapper;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.JobService.Contracts.ServiceContracts;
using Unity;
using Unity.Wcf;

namespace Jalbeno.WCF.JobService.Implementations
{
    public class JobServiceMappingProfile : Profile
    {
        public override string ProfileName
        {
            get { return "JobServiceMappingProfile"; }
        }

        public JobServiceMappingProfile()
        {
            CreateMap<Contracts.DataContracts.TriggerIntervalUnit, JobAgent.SchedulerService.Contracts.DataContracts.TriggerIntervalUnit>();
            CreateMap<JobAgent.SchedulerService.Contracts.DataContracts.TriggerIntervalUnit, Contracts.DataContracts.TriggerIntervalUnit>();
            // Members are matched by name, so the nested TriggerIntervalUnit value converts
            // through the map declared above.
            CreateMap<Contracts.DataContracts.TriggerSettings, JobAgent.SchedulerService.Contracts.DataContracts.TriggerSettings>();
            CreateMap<JobAgent.SchedulerService.Contracts.DataContracts.TriggerSettings, Contracts.DataContracts.TriggerSettings>();
            CreateMap<Contracts.DataContracts.JobType, JobAgent.SchedulerService.Contracts.DataContracts.JobType>();
            CreateMap<JobAgent.SchedulerService.Contracts.DataContracts.JobType, Contracts.DataContracts.JobType>();
        }
    }
}
