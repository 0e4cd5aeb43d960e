/*
 * Builds the AppointmentDto sent to the server from a domain Appointment, the inverse of the
 * inbound converter. Dates left at DateTime.MinValue are replaced by fallbacks or null, and bools
 * become 0/1 ints. The type becomes a letter code, and resource links and costs go through the
 * static AutoMapper Mapper. Both lists are always sent, empty when there is nothing to map.
 */
using Domain;
using System;
using System.Collections.Generic;
using AutoMapper;
using Core.Utils;

namespace Core.SAL.DTO
{
    class AppointmentToAppointmentDtoConverter : ITypeConverter<Appointment, AppointmentDto>
    {
        public AppointmentDto Convert(Appointment source, AppointmentDto destination, ResolutionContext context)
        {
            destination = new AppointmentDto();
            destination.Id = source.ServerId;
            destination.DataInizio = source.StartDate;
            destination.DescrizioneAgenda = source.Description;
            destination.DataFine = source.EndDate;
            // The organizer date falls back to the start date. So when both organizer and
            // notification dates are unset, the notification date also ends up as StartDate.
            destination.DataAgenda = source.OrganizerDate == DateTime.MinValue ? source.StartDate : source.OrganizerDate;
            // An unset notification date falls back to the agenda date above.
            destination.DataPreavviso = source.NotificationDate == DateTime.MinValue ? destination.DataAgenda : source.NotificationDate;
            destination.DataUdienzaPrecedente = source.PreviousHearingDate;
            destination.DataRinvioUdienza = source.PostponedDate;
            // DateTime.MinValue here means no date, so it is sent as null.
            destination.DataRinvioUdienzaApp = source.PostponedDateApp == DateTime.MinValue ? (DateTime?)null : source.PostponedDateApp;
            destination.OraInizio = source.StartHour;
            destination.Durata = source.Length;
            destination.Fatto = source.Done ? 1 : 0;
            destination.FattoApp = source.DoneApp ? 1 : 0;
            destination.Responsabile = source.Responsible;
            destination.Tipo = ConvertType(source);
            destination.Note = source.Note;
            destination.FlagFuoriSede = source.OutOfTown ? 1 : 0;
            destination.Riservato = source.Reserved  ? 1 : 0;
            destination.Categoria = source.Category;
            destination.IdPratica = source.FolderId;
            destination.NumeroTelefono = source.Phonenumber;
            destination.DescrizioneRecapito = source.Address;
            destination.IdNote = source.NoteId;
            destination.IdPersona = source.PersonId;
            // Collegamento tra attività ed anagrafica
            destination.IdAnagrafica = source.ContactId;
            destination.Luogo = source.Place;
            destination.ListaInAgendaDi = ConvertLinkAppointment(source);
            destination.DataModifica = source.ModifiedDate;
            destination.DescrizionePraticaAnagrafica = source.FolderContactDescription;
            destination.ListaCosti = ConvertAppointmentCosts(source);
            return destination;
        }

        /// <summary>
        /// Any enum value outside the five listed gives the empty string.
        /// </summary>
        private string ConvertType(Appointment source)
        {   
            var type = string.Empty;
            switch (source.Type)
            {
                case AppointmentType.Hearing:
                    type = "AU";
                break;

                case AppointmentType.Todo:
                    // To-dos go out as "SS"; on import any code containing "S" reads as a
                    // to-do.
                    type = "SS";
                break;

                case AppointmentType.Canceled:
                    type = "AN";
                break;

                case AppointmentType.Appointment:
                    type = "AA";
                break;

                case AppointmentType.Absence:
                    type = "AX";
                break;
            }

            return type;
        }

        /// <summary>
        /// Writes the appointment's ServerId onto each ResourceAppointment before mapping, which
        /// changes the domain objects themselves. For an appointment not yet on the server, that id
        /// is 0.
        /// </summary>
        private List<LinkAppointmentDto> ConvertLinkAppointment(Appointment source)
        {
            var links =new List<LinkAppointmentDto>();
            if (source.ResourceAppointments != null && source.ResourceAppointments.Count > 0)
            {
                foreach (var link in source.ResourceAppointments)
                {
                    link.AppointmentId = source.ServerId;
                    links.Add(Mapper.Map<ResourceAppointment, LinkAppointmentDto>(link));
                }
            }

            return links;
        }

        /// <summary>
        /// Returns an empty list rather than null when there are no costs.
        /// </summary>
        private List<AppointmentCostDto> ConvertAppointmentCosts(Appointment source)
        {
            var dtos = new List<AppointmentCostDto>();
            if (!source.Costs.IsNullOrEmpty())
            {
                foreach (var cost in source.Costs)
                {
                    dtos.Add(Mapper.Map<AppointmentCost, AppointmentCostDto>(cost));
                }
            }

            return dtos;
        }
    }
}
