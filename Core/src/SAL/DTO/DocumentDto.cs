/*
 * Wire shape of a document record, carried in pages by DocumentResponseDto. IdPersona,
 * IdAnagrafica and IdPratica are the same ids that the appointment converter maps to PersonId,
 * ContactId and FolderId.
 */
using System;

namespace Core.SAL.DTO
{
    class DocumentDto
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
}
