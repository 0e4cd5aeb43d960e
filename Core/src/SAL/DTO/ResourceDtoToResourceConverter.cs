/*
 * Builds a domain Resource from a ResourceDto. Each permission integer is cast directly to the
 * Permission enum, so a value with bits outside the defined members is kept as is, not rejected;
 * for example, 0 stays the enum value 0.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class ResourceDtoToResourceConverter : ITypeConverter<ResourceDto, Resource>
    {
        public Resource Convert(ResourceDto source, Resource destination, ResolutionContext context)
        {
            destination = new Resource
            {
                ServerId = source.Id,
                Name = source.Nome,
                Signature = source.Sigla,
                ContactsPermissionFlags = (Permission)source.ContactsPermissionFlags,
                AppointmentsPermissionFlags = (Permission)source.AppointmentsPermissionFlags,
                DocumentsPermissionFlags = (Permission)source.DocumentsPermissionFlags
            };
            return destination;
        }
    }
}
