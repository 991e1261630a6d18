/*
 * Configures AutoMapper's static global mapper from a single profile, then validates it so mapping
 * errors surface before any mapping runs.
 */
using AutoMapper;

namespace Jalbeno.WCF.JobService.Implementations
{
    /// <summary>
    /// 对AutoMapper全局配置类
    /// </summary>
    public static class MapperConfig
    {
        /// <summary>
        /// 注册automap
        /// </summary>
        public static void RegisterMap()
        {
            Mapper.Initialize(map =>
            {
                map.AddProfile<JobServiceMappingProfile>();
            });
            // Throws if any destination member has no mapping, failing at registration instead of
            // at first use.
            Mapper.AssertConfigurationIsValid();
        }

    }
}
