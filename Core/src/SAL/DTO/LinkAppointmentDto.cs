/*
 * Wire shape of one appointment-resource link, which the outbound appointment converter fills from
 * a ResourceAppointment.
 */
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class LinkAppointmentDto
    {
        public int Id { get; set; }
        public int IdAttivita { get; set; }
        public int IdRisorsa { get; set; }
        public int State { get; set; }
    }
}
