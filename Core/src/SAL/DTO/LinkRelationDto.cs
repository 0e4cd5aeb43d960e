/*
 * Wire shape of a link record, used both for a contact's linked records and for a folder's
 * resource list.
 */
using Core.SAL.DTO;
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class LinkRelationDto
    {
        public int Id { get; set; }
        public int IdLinkPadre { get; set; }
        public int IdAnagrafica { get; set; }
        public int IdRisorsa { get; set; }
        public string DescrizioneLink { get; set; }
        public int State { get; set; }
        public string TipoCollegamento { get; set; }
    }
}
