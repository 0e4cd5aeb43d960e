/*
 * Maps a local AppointmentCost to the DTO sent to the server, the reverse of the DTO-to-cost
 * converter.
 */
using AutoMapper;
using Domain;
using Core.SAL.DTO;

namespace Core.SAL.DTO
{
    public class AppointmentCostToAppointmentCostDtoConverter : ITypeConverter<AppointmentCost, AppointmentCostDto>
    {
        /// <summary>
        /// Builds a new DTO each time; State carries the local sync state to the server.
        /// </summary>
        public AppointmentCostDto Convert(AppointmentCost source, AppointmentCostDto destination, ResolutionContext context)
        {
            // Id carries ServerId, not the local Id, and the appointment is linked only through
            // AppointmentServerId. Editable is written as 1 or 0, which the reverse converter
            // reads back as true only for 1.
            destination = new AppointmentCostDto()
            {
                Id = source.ServerId,
                DataModifica = source.ModifiedDate,
                IdAttivita = source.AppointmentServerId,
                IdRisorsa = source.ResourceId,
                Descrizione = source.Description,
                DataCosto = source.Date,
                UnitaMisura = source.UnitType,
                Sequenza = source.Order,
                Qta = source.Qty,
                State = source.ConvertState(),
                FlagRicalcolaApp = source.Editable ? 1 : 0
            };

            return destination;
        }
    }
}
