using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class SystemTableEntityDtoToSystemTableEntityConverter : ITypeConverter<SystemTableEntityDto, SystemTableEntity>
    {
        public SystemTableEntity Convert(SystemTableEntityDto source, SystemTableEntity destination, ResolutionContext context)
        {
            return new SystemTableEntity
                   {
                ServerId = source.Id,
                Type = ConvertType(source),
                Description = source.Description,
                Acronym = source.Acronym,
                Color = source.Color,
            };
        }

        /// <summary>
        /// Unknown table ids fall back to MatterT1.
        /// </summary>
        private SystemTableEntityType ConvertType(SystemTableEntityDto source)
        {
            var type = SystemTableEntityType.MatterT1;
            switch (source.TableId)
            {
                case 1:
                    type = SystemTableEntityType.MatterT1;
                    break;
                case 4:
                    type = SystemTableEntityType.MatterT4;
                    break;
                case 102:
                    type = SystemTableEntityType.MatterT102;
                    break;
                case 104:
                    type = SystemTableEntityType.MatterT104;
                    break;
                case 402:
                    type = SystemTableEntityType.MatterT402;
                    break;
                case 404:
                    type = SystemTableEntityType.MatterT404;
                    break;
            }
            return type;

        }
    }
}
