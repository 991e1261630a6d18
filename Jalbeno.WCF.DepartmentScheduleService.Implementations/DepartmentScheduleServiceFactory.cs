/*
 * Prepares the service host's dependency container by initializing shared utilities, binding the
 * schedule service contract to its implementation, and registering one AutoMapper mapper built
 * from the mapping profile.
 */
using AutoMapper;
using Jalbeno.WCF.Common;
using Jalbeno.WCF.DepartmentScheduleService.Contracts.ServiceContracts;
using Unity;

namespace Jalbeno.WCF.DepartmentScheduleService.Implementations
{
    /// <summary>
    /// ServiceHost-factory.
    /// </summary>
    public class DepartmentScheduleServiceFactory : JwtAuthorizationManagerUnityServiceHostFactory
    {
        protected override void ConfigureContainer(IUnityContainer container)
        {
            Jalbenov4Utilities.Initialize();

            container.RegisterType<IDepartmentScheduleService, DepartmentScheduleService>();

            // The mapper is built once from the profile and registered as an instance, so every
            // resolution of IMapper gets this same object.
            var mapper = new MapperConfiguration(cfg => cfg.AddProfile<DepartmentScheduleServiceMappingProfile>()).CreateMapper();
            container.RegisterInstance(mapper);
        }
    }
}
