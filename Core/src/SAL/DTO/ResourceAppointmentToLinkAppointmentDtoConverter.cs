/*
 * Converts a domain ResourceAppointment back into a server LinkAppointmentDto by copying the three
 * ids. State is derived from the whole entity through ConverterUtils.ConvertState, and the reverse
 * converter does not read it.
 */
using AutoMapper;

namespace Core.SAL.DTO
{
    internal class ResourceAppointmentToLinkAppointmentDtoConverter : ITypeConverter<Domain.ResourceAppointment, LinkAppointmentDto>
    {
        public LinkAppointmentDto Convert(Domain.ResourceAppointment source, LinkAppointmentDto destination, ResolutionContext context)
        {
            return new LinkAppointmentDto
            {
                Id = source.ServerId,
                IdRisorsa = source.ResourceId,
                IdAttivita = source.AppointmentId,
                State = ConverterUtils.ConvertState(source)
            };
        }
    }
}
