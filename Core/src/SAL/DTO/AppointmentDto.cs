/*
 * Wire shape of one agenda entry as exchanged with the server, translated by the two appointment
 * converters. Its int flags count as true only when they equal 1. Nested contacts, folder,
 * resource links and costs travel inside the same object.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
namespace Core.SAL.DTO
{
    public class AppointmentDto
    {
        public int Id { get; set; }
        public DateTime DataInizio { get; set; }
        public DateTime DataFine { get; set; }
        public DateTime DataPreavviso { get; set; }
        public DateTime DataAgenda { get; set; }
        public DateTime OraInizio { get; set; }
        public DateTime Durata { get; set; }
        public DateTime DataUdienzaPrecedente { get; set; }
        public DateTime DataRinvioUdienza { get; set; }
        /// <summary>
        /// The only nullable date here; the converters map null to and from DateTime.MinValue.
        /// </summary>
        public Nullable<DateTime> DataRinvioUdienzaApp { get; set; }
        public string DescrizioneAgenda { get; set; }
        public int Fatto { get; set; }
        public int FattoApp { get; set; }
        public string Responsabile { get; set; }
        /// <summary>
        /// Read on import with substring tests, and written on export as one of "AU", "SS", "AN",
        /// "AA" or "AX".
        /// </summary>
        public string Tipo { get; set; }
        public string Note { get; set; }
        public int FlagFuoriSede { get; set; }
        public int Riservato { get; set; }
        public string Categoria { get; set; }
        public string DescrizioneRecapito { get; set; }
        public string NumeroTelefono { get; set; }
        public int IdNote { get; set; }
        public string Luogo { get; set; }
        public int IdPratica { get; set; }
        public FolderDto Pratica { get; set; }
        public int IdPersona { get; set; }
        public int IdAnagrafica { get; set; }
        /// <summary>
        /// Any non-zero value marks the entry as linked on import.
        /// </summary>
        public int CodiceGruppo { get; set; }
        /// <summary>
        /// The outbound converter always sends this as a list, empty rather than null.
        /// </summary>
        public List<LinkAppointmentDto> ListaInAgendaDi { get; set; }
        public int FlagHaPrestazioni { get; set; }
        public DateTime DataModifica { get; set; }
        public ContactDto Persona { get; set; }
        public ContactDto Anagrafica { get; set; }
        public string DescrizionePraticaAnagrafica { get; set; }
        public List<AppointmentCostDto> ListaCosti { get; set; }
    }
}
