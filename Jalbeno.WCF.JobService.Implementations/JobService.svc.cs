/*
 * Keeps job records in the database and an external scheduler service in step with them, exposed
 * as a per-call WCF service that requires the JobManagement role except on the anonymous
 * operations. The constructor reads the scheduler address from a settings file and opens a net.tcp
 * proxy to it. Create, update and delete write the database first and then update the scheduler.
 * Jobs are scheduled under the name "JobId|JobTypeId", and trigger settings are kept as XML and
 * mapped with AutoMapper to the scheduler's contract type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using AutoMapper;
using Jalbeno.DataClasses.Data;
using Jalbeno.DataClasses.JobAgent;
using Jalbeno.Framework.Annotations;
using Jalbeno.Framework.Authentication;
using Jalbeno.Framework.ServiceProxy;
using Jalbeno.JobAgent.SchedulerService.Contracts.ServiceContracts;
using Jalbeno.Framework.Tools;
using Jalbeno.Framework.TranslationService;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.JobService.Contracts.ServiceContracts;

namespace Jalbeno.WCF.JobService.Implementations
{
	/// <summary>
	/// Implementation of the JobService contract.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	[AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[Authorize(Roles = "JobManagement")]
	public class JobService : IJobService
	{
		/// <summary>
		/// Injected by the container and used only to turn trigger settings into the scheduler's
		/// TriggerSettings type.
		/// </summary>
		private readonly IMapper m_mapper;
		private readonly IServiceProxyWrapper<ISchedulerService> m_schedulerServiceProxy;

		/// <summary>
		/// Contains the configured settings loaded from the corresponding settings file in the application's base directory.
		/// </summary>
		private class JobServiceSettings
		{
			/// <summary>
			/// Url of the SchedulerService.
			/// </summary>
			public string SchedulerServiceAddress { get; set; }
		}

		/// <summary>
		/// Contains the configured setings of the service.
		/// </summary>
		private readonly JobServiceSettings m_settings;

		public JobService(IMapper mapper)
		{
			m_mapper = mapper;
			// Must run before the next line, because CreateSchedulerServiceProxy reads m_settings
			// and would hit a null reference otherwise.
			m_settings = LoadJobServiceSettings();
			m_schedulerServiceProxy = CreateSchedulerServiceProxy();
		}

		/// <summary>
		/// Loads the <see cref="JobServiceSettings"/> from the corresponding settings file in the application's base directory.
		/// </summary>
		/// <returns>The configured settings.</returns>
		private JobServiceSettings LoadJobServiceSettings()
		{
			var result = new JobServiceSettings();

			// BaseDirectory usually ends with a separator, so GetDirectoryName returns the folder
			// itself: "C:\site\" gives "C:\site\Config\settings.jobservice.config".
			string configFile = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "Config", "settings.jobservice.config");

            // With no file the address stays null, so the constructor throws when it builds the
            // proxy.
            if (File.Exists(configFile))
            {
				var configFileMap = new ExeConfigurationFileMap();
				configFileMap.ExeConfigFilename = configFile;
				var config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);

                // The null-conditional turns a missing key into a null address instead of an
                // exception.
                result.SchedulerServiceAddress = config.AppSettings.Settings["SchedulerServiceAddress"]?.Value;
            }
            return result;
		}

		/// <summary>
		/// Creates a proxy for the scheduler service.
		/// </summary>
		/// <returns>The <see cref="IServiceProxyWrapper{ISchedulerService}"/>proxy object.</returns>
		private IServiceProxyWrapper<ISchedulerService> CreateSchedulerServiceProxy()
		{
			string url = m_settings.SchedulerServiceAddress;
			if (string.IsNullOrEmpty(url))
			{
				// This throws from the constructor, so every call to the service fails until the
				// address is configured.
				throw new ApplicationException("SchedulerServiceAddress not configured.");
			}

			return ServiceProxyFactory.Create<ISchedulerService>(new NetTcpBinding(), new EndpointAddress(url));
		}

		/// <summary>
		/// Gets informations about configured jobs.
		/// </summary>
		/// <returns>List of configured jobs.</returns>
		[AllowAnonymous]
		public Contracts.DataContracts.JobInformation[] GetJobs()
		{
			// Returns every job row, active or not, without trigger settings.
			return new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection)
				.Select(j => new Contracts.DataContracts.JobInformation
				{
					Name = j.Name,
					Description = j.Description,
					Id = j.JobId,
					JobTypeId = j.JobTypeId,
					IsActive = j.IsActive
				})
				.ToArray();
		}

		/// <summary>
		/// Gets details about the job with the supplied id.
		/// </summary>
		/// <returns>Detailed job information.</returns>
		[CanBeNull]
		public Contracts.DataContracts.JobDetails GetJobDetails(int jobId)
		{
			Jalbenov4Utilities.Initialize();

			var job = new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection, jobId)
				.FirstOrDefault();
			// An unknown id yields null rather than a fault.
			if (job == null)
			{
				return null;
			}

			// The success flag is not checked, so the details carry whatever value the call leaves
			// in triggerSettings.
			ts_Serialization.TryDeserializeFromXmlString(job.TriggerSettings, out Contracts.DataContracts.TriggerSettings triggerSettings);

			return new Contracts.DataContracts.JobDetails
			{
				Name = job.Name,
				Description = job.Description,
				Id = job.JobId,
				JobSettings = job.JobSettings,
				JobTypeId = job.JobTypeId,
				TriggerSettings = triggerSettings,
				IsActive = job.IsActive
			};
		}

		public int CreateJob(Contracts.DataContracts.JobDetails jobDetails)
		{
			// GetNew yields the fresh record, which is filled in and saved below.
			var job = new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection, -1).GetNew();
			job.Name = jobDetails.Name;
			job.Description = jobDetails.Description;
			job.JobTypeId = jobDetails.JobTypeId;
			job.JobSettings = jobDetails.JobSettings;
			job.IsActive = jobDetails.IsActive;
			job.TriggerSettings = ts_Serialization.SerializeToXmlString(jobDetails.TriggerSettings);
			job.Save();

            if (job.IsActive)
            {
                // This runs after Save so the name uses the stored JobId. For example, id 42 with
                // type 3 is scheduled as "42|3". Inactive jobs are only stored.
                m_schedulerServiceProxy.Use(s => ScheduleJob(s, job, GetJobName(job)));
            }

            // If the scheduler call throws, the saved record stays in the database and no id is
            // returned.
            return job.JobId;
		}

		public void UpdateJob(Contracts.DataContracts.JobDetails jobDetails)
		{
			var job = new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection, jobDetails.Id).FirstOrDefault();
			// An unknown id is ignored silently.
			if (job == null)
			{
				return;
			}

			// The job is scheduled under a name that holds its job type, which may change here.
			string scheduledJobName = GetJobName(job);
			job.Name = jobDetails.Name;
			job.Description = jobDetails.Description;
			job.JobTypeId = jobDetails.JobTypeId;
			job.JobSettings = jobDetails.JobSettings;
			job.TriggerSettings = ts_Serialization.SerializeToXmlString(jobDetails.TriggerSettings);
			job.IsActive = jobDetails.IsActive;
			job.Save();

			// The old entry is always removed and re-added only when the job is active.
			// Deactivating a job unschedules it, and a type change from 2 to 5 moves job 7 from
			// "7|2" to "7|5".
			m_schedulerServiceProxy.Use(s =>
			{
                string jobName = GetJobName(job);
                s.DeleteJob(scheduledJobName);
                if (job.IsActive)
                {
					ScheduleJob(s, job, jobName);
				}
            });
		}

		public void DeleteJob(int jobId)
		{
			var job = new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection, jobId).FirstOrDefault();
			if (job != null)
			{
				job.Delete();
				// The name is built from the in-memory record, which still holds its id and type
				// after Delete.
				m_schedulerServiceProxy.Use(s => s.DeleteJob(GetJobName(job)));
			}
		}

		[AllowAnonymous]
		public void RunJob(int jobId, IDictionary<string, string> runSettings)
		{
			var job = new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection, jobId).FirstOrDefault();
			// Missing or inactive jobs are ignored, so they can never be triggered through this
			// method.
			if (job == null || !job.IsActive)
            {
				return;
            }

			string jobName = GetJobName(job);
			m_schedulerServiceProxy.Use(s =>
			{
				// If the scheduler has no entry under this name, the job is scheduled first so the
				// trigger has a target. runSettings is passed through unchanged.
				if (!s.JobExists(jobName))
				{
					ScheduleJob(s, job, jobName);
				}
				s.TriggerJob(jobName, runSettings);
			});
		}

		/// <summary>
		/// Deletes all jobs from the scheduler and recreates them according to the configured values in the database.
		/// </summary>
		public void RescheduleJobs()
		{
			m_schedulerServiceProxy.Use(s =>
			{
				// Between this call and the loop the scheduler holds no jobs. If one ScheduleJob
				// throws, the remaining active jobs stay unscheduled.
				s.DeleteAllJobs();
				foreach (var job in new ts_DataJob_C(Jalbeno.DataClasses.Global.ts_evt.aktConnection).Where(j => j.IsActive))
				{
					ScheduleJob(s, job, GetJobName(job));
				}
			});
		}

		private void ScheduleJob(ISchedulerService schedulerService, ts_DataJob job, string jobName)
		{
			// The success flag is ignored here as well. The mapper converts the job-service type
			// using the maps in JobServiceMappingProfile.
			ts_Serialization.TryDeserializeFromXmlString(job.TriggerSettings, out Contracts.DataContracts.TriggerSettings triggerSettings);
			var schedulerTriggerSettings = m_mapper.Map<JobAgent.SchedulerService.Contracts.DataContracts.TriggerSettings>(triggerSettings);
			schedulerService.ScheduleJob(jobName, job.JobTypeId, job.JobSettings, schedulerTriggerSettings);
		}

		private static string GetJobName(ts_DataJob job)
		{
			// The job type is part of the name, which is why UpdateJob captures the name before
			// changing JobTypeId.
			return $"{job.JobId}|{job.JobTypeId}";
		}

		[AllowAnonymous]
		public Contracts.DataContracts.JobType[] GetJobTypes(string culture)
		{
			JobAgent.SchedulerService.Contracts.DataContracts.JobType[] jobTypes = m_schedulerServiceProxy.Return(s => s.GetJobTypes());

            // Only Id and Name are copied from the scheduler's job types.
            return jobTypes.Select(jobType => new Contracts.DataContracts.JobType
			{
				Id = jobType.Id,
				Name = jobType.Name,
			})
			.ToArray();
        }

		public static void Configure(ServiceConfiguration config)
		{
			// WCF calls a public static Configure(ServiceConfiguration) on the service class. Here
			// it sets up the HTTP endpoint through the shared helper and default settings.
			Jalbeno.WCF.Common.Configuration.ConfigureServiceForHttp<IJobService>(config, Jalbeno.WCF.Common.Properties.Settings.Default);
		}
	}
}
