/*
 * Maps a server cost DTO to a local AppointmentCost for AutoMapper, copying each field by hand.
 */
using AutoMapper;
using Domain;
using Core.SAL.DTO;

namespace Core.SAL.DTO
{
    public class AppointmentCostDtoToAppointmentCostConverter : ITypeConverter<AppointmentCostDto, AppointmentCost>
    {
        /// <summary>
        /// Builds a new object and ignores any destination passed in; State is not read back.
        /// </summary>
        public AppointmentCost Convert(AppointmentCostDto source, AppointmentCost destination, ResolutionContext context)
        {
            // Only server-side ids are filled here; the local Id and AppointmentId are not set, so
            // the cost must still be linked to a local appointment. Editable is true only when the
            // flag equals 1, so 0 or 2 both give false.
            destination = new AppointmentCost()
            {
                ServerId = source.Id,
                ModifiedDate = source.DataModifica,
                AppointmentServerId = source.IdAttivita,
                ResourceId = source.IdRisorsa,
                Description = source.Descrizione,
                Date = source.DataCosto,
                UnitType = source.UnitaMisura,
                Order = source.Sequenza,
                Qty = source.Qta,
                Editable = source.FlagRicalcolaApp == 1
            };

            return destination;
        }
    }
}
