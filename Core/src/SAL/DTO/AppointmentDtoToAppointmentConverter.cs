/*
 * Builds a domain Appointment from a server AppointmentDto. Scalars are copied and 0/1 flags
 * become bools. Display names are assembled from the nested contacts. Resource links, folder and
 * costs are mapped one by one through the static AutoMapper Mapper, so those maps must already be
 * configured when this converter runs.
 */
using Domain;
using System;
using System.Collections.Generic;
using AutoMapper;
using Core.Utils;

namespace Core.SAL.DTO
{
    class AppointmentDtoToAppointmentConverter : ITypeConverter<AppointmentDto, Appointment>
    {
        public Appointment Convert(AppointmentDto source, Appointment destination, ResolutionContext context)
        {
            // Any destination passed in is discarded, and each call returns a new Appointment.
            destination = new Appointment();
            destination.ServerId = source.Id;
            destination.StartDate = source.DataInizio;
            destination.Description = source.DescrizioneAgenda;
            destination.EndDate = source.DataFine;
            destination.OrganizerDate = source.DataAgenda;
            destination.NotificationDate = source.DataPreavviso;
            destination.PreviousHearingDate = source.DataUdienzaPrecedente;
            destination.PostponedDate = source.DataRinvioUdienza;
            // A missing date becomes DateTime.MinValue, which the outbound converter turns back
            // into null.
            destination.PostponedDateApp = source.DataRinvioUdienzaApp.HasValue ? source.DataRinvioUdienzaApp.Value : DateTime.MinValue;
            destination.StartHour = source.OraInizio;
            destination.Length = source.Durata;
            destination.Done = source.Fatto == 1;
            // DoneApp is set when either flag is 1, so Done implies DoneApp but not the reverse.
            destination.DoneApp = source.Fatto == 1 || source.FattoApp == 1;
            destination.Responsible = source.Responsabile;
            destination.Type = ConvertTypeEnum(source);
            destination.Note = source.Note;
            destination.OutOfTown = source.FlagFuoriSede == 1;
            destination.Reserved = source.Riservato == 1;
            destination.FolderId = source.IdPratica;
            destination.Category = source.Categoria;
            destination.Address = source.DescrizioneRecapito;
            destination.Phonenumber = source.NumeroTelefono;
            destination.NoteId = source.IdNote;
            destination.Place = source.Luogo;
            destination.ContactId = source.IdAnagrafica;
            if (source.Anagrafica != null)
            {
                // Puts the surname first, then the given name. Trim drops the stray space when
                // either part is null or empty, and with both missing the name is an empty string.
                destination.ContactName = string.Format("{0} {1}", source.Anagrafica.Cognome, source.Anagrafica.Nome).Trim();

            }
            destination.FolderContactDescription = source.DescrizionePraticaAnagrafica;
            destination.PersonId = source.IdPersona;
            if (source.Persona != null)
            {
                destination.PersonName = string.Format("{0} {1}", source.Persona.Cognome, source.Persona.Nome).Trim();
            }
            destination.LinkedAppointments = source.CodiceGruppo != 0;
            destination.HasPerformance = ConvertHasPerformance(source);
            destination.ModifiedDate = source.DataModifica;
            // With no links, ResourceAppointments is left unassigned rather than set to an empty
            // list.
            if (source.ListaInAgendaDi != null && source.ListaInAgendaDi.Count > 0)
            {
                destination.ResourceAppointments = new List<ResourceAppointment>();
                foreach (var link in source.ListaInAgendaDi)
                {
                    destination.ResourceAppointments.Add(Mapper.Map<LinkAppointmentDto, ResourceAppointment>(link));
                }
            }
            // The nested folder is mapped only when IdPratica is also non-zero, so a folder object
            // sent with IdPratica 0 is ignored.
            if (source.IdPratica != 0 && source.Pratica != null)
            {
                destination.Folder = Mapper.Map<FolderDto, Folder>(source.Pratica);
            }
            // As with links, Costs stays unassigned when the list is null or empty.
            if (!source.ListaCosti.IsNullOrEmpty())
            {
                destination.Costs = new List<AppointmentCost>();
                foreach (var cost in source.ListaCosti)
                {
                    destination.Costs.Add(Mapper.Map<AppointmentCostDto, AppointmentCost>(cost));
                }
            }
            return destination;
        }

        /// <summary>
        /// Tests are substring checks and their order matters: "AU" before "S", so any code with an
        /// S that is not "AU" is a to-do. The outgoing "AA" and any unmatched code read as Appointment.
        /// </summary>
        private static AppointmentType ConvertTypeEnum(AppointmentDto source)
        {
            var type = AppointmentType.Appointment;
            if (!string.IsNullOrEmpty(source.Tipo))
            {
                if (source.Tipo.Contains("AU"))
                    type = AppointmentType.Hearing;
                else if (source.Tipo.Contains("S"))
                    type = AppointmentType.Todo;
                else if (source.Tipo.Contains("AN"))
                    type = AppointmentType.Canceled;
                else if (source.Tipo.Contains("AX"))
                    type = AppointmentType.Absence;
            }

            return type;
        }

        /// <summary>
        /// True when FlagHaPrestazioni is 1 or Tipo is exactly "SP". Because "SP" contains "S",
        /// ConvertTypeEnum also reads it as a to-do. "ASP" is a to-do without performance unless
        /// the flag is set.
        /// </summary>
        private static bool ConvertHasPerformance(AppointmentDto source)
        {
            return source.FlagHaPrestazioni == 1 || "SP" == source.Tipo;
        }
    }
}
