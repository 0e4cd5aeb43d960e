// Stand-in for the app's server: the JSON shapes it exchanges with the app, member for member as
// the app writes and reads them (PascalCase names, Italian for most entities).
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Server
{
    public record ResourceDto
    {
        public int Id { get; set; }
        public string Sigla { get; set; }
        public string Nome { get; set; }
        public int ContactsPermissionFlags { get; set; } = int.MaxValue;
        public int AppointmentsPermissionFlags { get; set; } = int.MaxValue;
        public int DocumentsPermissionFlags { get; set; } = int.MaxValue;
    }

    public record SystemTableEntityDto
    {
        public int Id { get; set; }
        public int TableId { get; set; }
        public string Description { get; set; }
        public string Acronym { get; set; }
        public int Color { get; set; }
    }

    public record AddressDto
    {
        public int Id { get; set; }
        public int IdAnagrafica { get; set; }
        public string Descrizione { get; set; }
        public string TipoRecapito1 { get; set; }
        public string TipoRecapito2 { get; set; }
        public string Telefono { get; set; }
        public string NotaTelefono { get; set; }
        public string Indirizzo { get; set; }
        public string Cap { get; set; }
        public string Citta { get; set; }
        public string Provincia { get; set; }
        public string Nazione { get; set; }
        public int FaxPreferenziale { get; set; }
        public int TelefonoPreferenziale { get; set; }
        public int CellularePreferenziale { get; set; }
        public int EmailPreferenziale { get; set; }
        public int State { get; set; }
    }

    public record LinkRelationDto
    {
        public int Id { get; set; }
        public int IdLinkPadre { get; set; }
        public int IdAnagrafica { get; set; }
        public int IdRisorsa { get; set; }
        public string DescrizioneLink { get; set; }
        public int State { get; set; }
        public string TipoCollegamento { get; set; }
    }

    public record ContactDto
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Societa { get; set; }
        public string EmailPreferenziale { get; set; }
        public string Titolo { get; set; }
        public string Sesso { get; set; }
        public string PersonaFisica { get; set; }
        public string Note { get; set; }
        public int IdNote { get; set; }
        public int AnagraficaPreferenziale { get; set; }
        public DateTime DataModifica { get; set; }
        public List<AddressDto> ListaRecapiti { get; set; } = new();
        public List<AddressDto> ListaTelefoni { get; set; } = new();
        public List<LinkRelationDto> ListaAnagraficheCollegate { get; set; } = new();
        /// <summary>Non-zero marks an inactive contact, read-only in the app.</summary>
        public int FlagInattivo { get; set; }
        public int FlagLegaleRap { get; set; }
    }

    public record LinkAppointmentDto
    {
        public int Id { get; set; }
        public int IdAttivita { get; set; }
        public int IdRisorsa { get; set; }
        public int State { get; set; }
    }

    public record AppointmentCostDto
    {
        public int Id { get; set; }
        public int IdAttivita { get; set; }
        public int IdRisorsa { get; set; }
        public string Descrizione { get; set; }
        public DateTime DataCosto { get; set; }
        public int UnitaMisura { get; set; } = 2;
        public int Sequenza { get; set; }
        public decimal Qta { get; set; }
        public DateTime DataModifica { get; set; }
        public int State { get; set; }
        public int FlagRicalcolaApp { get; set; } = 1;
    }

    public record AppointmentDto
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
        public DateTime? DataRinvioUdienzaApp { get; set; }
        public string DescrizioneAgenda { get; set; }
        public int Fatto { get; set; }
        public int FattoApp { get; set; }
        public string Responsabile { get; set; }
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
        public int CodiceGruppo { get; set; }
        public List<LinkAppointmentDto> ListaInAgendaDi { get; set; } = new();
        public int FlagHaPrestazioni { get; set; }
        public DateTime DataModifica { get; set; }
        public ContactDto Persona { get; set; }
        public ContactDto Anagrafica { get; set; }
        public string DescrizionePraticaAnagrafica { get; set; }
        public List<AppointmentCostDto> ListaCosti { get; set; } = new();
    }

    public record JudicialDataDto
    {
        public int Id { get; set; }
        public int IdPratica { get; set; }
        public string NumeroRuolo { get; set; }
        public string NomeGiudice { get; set; }
        public string CittaAutorita { get; set; }
        public string Subprocedimento { get; set; }
        public string SiglaAutorita { get; set; }
        public string UfficioAutorita { get; set; }
        public string Autorita { get; set; }
        public string Procedimento { get; set; }
    }

    public record ReferentDto
    {
        public string NomeSoggetto { get; set; }
        public string Tipo { get; set; }
        public int Cp { get; set; }
        public string Posizione { get; set; }
        public int IdAnagrafica { get; set; }
    }

    public record FolderDto
    {
        public int Id { get; set; }
        public string Numero { get; set; }
        public string Nome { get; set; }
        public string Responsabile { get; set; }
        public string Protocollo { get; set; }
        public string Oggetto { get; set; }
        public string Stato { get; set; }
        public DateTime DataInizio { get; set; }
        public string Categoria { get; set; }
        public int IdNote { get; set; }
        public string Note { get; set; }
        public string TipoMateria { get; set; }
        public string DescrizioneMateria { get; set; }
        public string DescrizioneProcedimento { get; set; }
        public string DescrizioneAutorita { get; set; }
        public JudicialDataDto DatiGiudiziali { get; set; }
        public List<LinkRelationDto> ListaRisorse { get; set; } = new();
        public List<ReferentDto> ListaSoggetti { get; set; } = new();
        /// <summary>Server-side change time for the case sync; not on the wire.</summary>
        [JsonIgnore]
        public DateTime DataModifica { get; set; }
    }

    public record DocumentDto
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Oggetto { get; set; }
        public string DocumentoDi { get; set; }
        public DateTime DataDocumento { get; set; }
        public string Stato { get; set; }
        public string Descrizione { get; set; }
        public string Note { get; set; }
        public int IdPersona { get; set; }
        public int IdAnagrafica { get; set; }
        public int IdPratica { get; set; }
        public int NumeroRevisione { get; set; }
        public string Categoria { get; set; }
        public string Tipo { get; set; }
        public int VisibileWeb { get; set; }
        public string DescrizionePratica { get; set; }
    }

    internal class LoginResultDto
    {
        public string SessionId { get; set; }
        public string ServletVersion { get; set; }
        public int UserId { get; set; }
        public DateTime NewSyncDate { get; set; }
        public int ContactsFlags { get; set; }
        public int AppointmentsFlags { get; set; }
        public int DocumentsFlags { get; set; }
        public int CasesFlags { get; set; }
        public bool JudicialDataAccess { get; set; }
        public string Token { get; set; }
    }

    internal class SyncResultDto<T>
    {
        public List<T> NewValues { get; set; } = new();
        public List<T> ModifiedValues { get; set; } = new();
        public List<T> DeletedValues { get; set; } = new();
        public bool NextPage { get; set; }
    }

    internal class PagedListDto<T>
    {
        public List<T> Values { get; set; }
        public bool NextPage { get; set; }
    }

    internal class CRUDResponseDto<T>
    {
        public int Id { get; set; }
        public DateTime ModifiedDate { get; set; }
        public T Entity { get; set; }
    }

    internal class RequestResponseDto
    {
        public bool Result { get; set; }
        public string Message { get; set; }
    }

    internal class BadRequestResponseDto
    {
        public string Cause { get; set; }
        public string Message { get; set; }
    }

    internal class AppointmentFilter
    {
        public List<int> Resources { get; set; } = new();
    }

    internal class CasesSyncRequest
    {
        public List<CaseSyncState> CasesToSync { get; set; } = new();
    }

    internal class CaseSyncState
    {
        public int Id { get; set; }
        public bool IsNew { get; set; }
    }

    internal class CasesFilter
    {
        public bool FilterByDates { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string SearchString { get; set; }
        public List<int> ResourcesIds { get; set; } = new();
    }

    internal class CaseActivitiesFilter
    {
        public bool FilterByDates { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string SearchString { get; set; }
        public string Responsible { get; set; }
        public string Category { get; set; }
    }

    internal class DocumentFilter
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; } = DateTime.MaxValue;
        public string SearchString { get; set; }
        public bool SearchInDocuments { get; set; }
        public bool SearchInEmail { get; set; } = true;
        public int FolderId { get; set; }
        public List<int> Resources { get; set; } = new();
    }
}
