/*
 * Converts a server system-table record into a SystemTableEntity, copying its id, description,
 * acronym and color, and choosing the entity type from the record's numeric table id.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class SystemTableEntityDtoToSystemTableEntityConverter : ITypeConverter<SystemTableEntityDto, SystemTableEntity>
    {
        public SystemTableEntity Convert(SystemTableEntityDto source, SystemTableEntity destination, ResolutionContext context)
        {
            // The destination argument is not used; each call returns a new entity.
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
        /// Unknown table ids fall back to Category.
        /// </summary>
        private SystemTableEntityType ConvertType(SystemTableEntityDto source)
        {
            var type = SystemTableEntityType.Category;
            // Only six table ids are matched; for example, 104 gives Address and 402 gives
            // DocumentCategory, while 103 matches no case and keeps the initial Category.
            switch (source.TableId)
            {
                // Case 1 assigns the value already set above, so its result equals the fallback.
                case 1:
                    type = SystemTableEntityType.Category;
                    break;
                case 4:
                    type = SystemTableEntityType.Place;
                    break;
                case 102:
                    type = SystemTableEntityType.LinkedContact;
                    break;
                case 104:
                    type = SystemTableEntityType.Address;
                    break;
                case 402:
                    type = SystemTableEntityType.DocumentCategory;
                    break;
                case 404:
                    type = SystemTableEntityType.DocumentStatus;
                    break;
            }
            return type;

        }
    }
}
