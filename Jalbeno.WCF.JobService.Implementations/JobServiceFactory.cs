/*
 * Builds the Unity container for the hosted JobService: it adds logging, resolves IJobService to
 * JobService, and registers one AutoMapper mapper that all instances share.
 */
using System.ServiceModel;
using AutoMapper;
using Jalbeno.Framework.Logging.Unity;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.JobService.Contracts.ServiceContracts;
using Unity;
using Unity.Wcf;

namespace Jalbeno.WCF.JobService.Implementations
{
	public class JobServiceFactory : UnityServiceHostFactory
	{
		protected override void ConfigureContainer(IUnityContainer container)
		{
			Jalbenov4Utilities.Initialize();
			container.AddNewExtension<LogExtension>();
			container.RegisterType<IJobService, JobService>();

			IMapper mapper = new MapperConfiguration(cfg => cfg.AddProfile<JobServiceMappingProfile>()).CreateMapper();
			container.RegisterInstance<IMapper>(mapper);
		}
	}
}
