/*
 * Turns a server resource-appointment link into a domain ResourceAppointment by copying its server
 * id, resource id and appointment id. Any passed destination is ignored.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class LinkAppointmentDtoToResourceAppointmentConverter : ITypeConverter<LinkAppointmentDto, ResourceAppointment>
    {
        public ResourceAppointment Convert(LinkAppointmentDto source, ResourceAppointment destination, ResolutionContext context)
        {
            return new ResourceAppointment
            {
                ServerId = source.Id,
                ResourceId = source.IdRisorsa,
                AppointmentId = source.IdAttivita
            };

        }
    }
}
