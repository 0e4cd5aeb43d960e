/*
 * Wire shape of a folder's judicial data. IdPratica ties it to the FolderDto that holds it as
 * DatiGiudiziali.
 */
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class JudicialDataDto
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
}
