/*
 * Wire shape of one entry in a FolderDto's ListaSoggetti.
 */
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class ReferentDto
    {
        public string NomeSoggetto { get; set; }
        public string Tipo { get; set; }
        public int Cp { get; set; }
        public string Posizione { get; set; }
        public int IdAnagrafica { get; set; }
    }
}
