/*
 * Copies a server DocumentDto field by field into a new domain Document, the inverse of
 * DocumentToDocumentDtoConverter.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class DocumentDtoToDocumentConverter : ITypeConverter<DocumentDto, Document>
    {
        public Document Convert(DocumentDto source, Document destination, ResolutionContext context)
        {
            // The passed destination is ignored. VisibileWeb is an integer flag: any non-zero
            // value, such as 2, becomes true, and only 0 becomes false.
            destination = new Document
            {
                Id = source.Id,
                Name = source.Nome,
                Subject = source.Oggetto,
                Owner = source.DocumentoDi,
                Date = source.DataDocumento,
                Status = source.Stato,
                Description = source.Descrizione,
                Note = source.Note,
                PersonId = source.IdPersona,
                ContactId = source.IdAnagrafica,
                FolderId = source.IdPratica,
                Revision = source.NumeroRevisione,
                Category = source.Categoria,
                Type = source.Tipo,
                WebVisible = source.VisibileWeb != 0,
                FolderDescription = source.DescrizionePratica
            };

            return destination;
        }
    }
}
