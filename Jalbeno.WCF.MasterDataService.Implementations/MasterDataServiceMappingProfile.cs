/*
 * Defines an AutoMapper profile that turns ts_DataSeason records into Season data contracts,
 * copying SeasonId and Name and packing Start and Ende into a Period.
 */
using AutoMapper;
using Jalbeno.DataClasses.Dispo;
using Jalbeno.WCF.Common.Contracts.DataContracts;

namespace Jalbeno.WCF.MasterDataService.Implementations
{
    public class MasterDataServiceMappingProfile : Profile
    {
        /// <summary>
        /// Returns a fixed name that identifies this profile to AutoMapper.
        /// </summary>
        public override string ProfileName
        {
            get { return "MasterDataServiceMappingProfile"; }
        }

        public MasterDataServiceMappingProfile()
        {
            // Ende feeds Period.End, and each mapped Season gets its own new Period instance.
            CreateMap<ts_DataSeason, Season>()
                .ForMember(x => x.SeasonId, opt => opt.MapFrom(source => source.SeasonId))
                .ForMember(x => x.Name, opt => opt.MapFrom(source => source.Name))
                .ForMember(x => x.Period, opt =>
                    opt.MapFrom(source => new Period
                    {
                        Start = source.Start,
                        End = source.Ende
                    }
                    ));
        }
    }
}
