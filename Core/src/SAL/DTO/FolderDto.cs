/*
 * Wire shape of a folder, mapped into the domain Folder when nested in an appointment. Besides its
 * descriptive strings, it carries judicial data as a nested JudicialDataDto. Linked resources come
 * as LinkRelationDto entries and referents as ReferentDto entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class FolderDto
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
        public List<LinkRelationDto> ListaRisorse { get; set; }
        public List<ReferentDto> ListaSoggetti { get; set; }
    }
}
