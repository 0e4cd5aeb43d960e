/*
 * Copies a domain Document field by field into a new server DocumentDto, the inverse of
 * DocumentDtoToDocumentConverter.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class DocumentToDocumentDtoConverter : ITypeConverter<Document, DocumentDto>
    {
        public DocumentDto Convert(Document source, DocumentDto destination, ResolutionContext context)
        {
            // WebVisible is written back as 1 or 0, so a server value of 2, read earlier as true,
            // returns as 1. Every other field passes through unchanged, so a round trip keeps it
            // as it was.
            return new DocumentDto
            {
                Id = source.Id,
                Nome = source.Name,
                Oggetto = source.Subject,
                DocumentoDi = source.Owner,
                DataDocumento = source.Date,
                Stato = source.Status,
                Descrizione = source.Description,
                Note = source.Note,
                IdPersona = source.PersonId,
                IdAnagrafica = source.ContactId,
                IdPratica = source.FolderId,
                NumeroRevisione = source.Revision,
                Categoria = source.Category,
                Tipo = source.Type,
                VisibileWeb = source.WebVisible ? 1 : 0,
                DescrizionePratica = source.FolderDescription
            };
        }
    }
}
