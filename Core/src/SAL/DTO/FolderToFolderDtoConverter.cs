/*
 * AutoMapper converter that turns a domain Folder into the FolderDto sent to the server.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    public class FolderToFolderDtoConverter : ITypeConverter<Folder, FolderDto>
    {
        public FolderDto Convert(Folder source, FolderDto destination, ResolutionContext context)
        {
            // The destination passed in is replaced by a new DTO. Its Id takes the folder's
            // ServerId rather than the local Id, and JudicialData is not copied.
            destination = new FolderDto()
            {
                Id = source.ServerId,
                IdNote = source.NoteId,
                Note = source.Note,
                Responsabile = source.Responsible,
                Protocollo = source.Protocol,
                Oggetto = source.Subject,
                Stato = source.Status,
                DataInizio = source.StartDate,
                Categoria = source.Category,
                TipoMateria = source.Type,
                Nome = source.Name,
                Numero = source.Number
            };

            return destination;
        }
    }
}
