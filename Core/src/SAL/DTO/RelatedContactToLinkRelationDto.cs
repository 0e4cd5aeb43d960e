/*
 * Converts a domain RelatedContact into the server link record, copying its server, parent and
 * contact ids and its description, and turning the local sync state into a numeric code.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class RelatedContactToLinkRelationDto : ITypeConverter<RelatedContact, LinkRelationDto>
    {
        public LinkRelationDto Convert(RelatedContact source, LinkRelationDto destination, ResolutionContext context)
        {
            // The passed-in destination is ignored; each call builds and returns a new record.
            return new LinkRelationDto
            {
                Id = source.ServerId,
                IdLinkPadre = source.ParentId,
                IdAnagrafica = source.RelatedContactId,
                DescrizioneLink = source.Description,
                State = ConvertState(source)
            };
        }

        /// <summary>
        /// Sync state codes: 0 unchanged, 1 insert, 2 update, 3 delete.
        /// </summary>
        private int ConvertState(RelatedContact source)
        {
            // Any SyncState not matched by the cases below keeps code 0.
            int state = 0;
            switch (source.State)
            {
                case SyncState.Created:
                    // For example, Created with ServerId 0 gives 1, while Created with ServerId 57
                    // gives 2.
                    state = 1;
                    // A record marked Created that already has a server id is sent as an update.
                    if (source.ServerId != 0)
                    {
                        state = 2;
                    }
                    break;
                case SyncState.Modified:
                    state = 2;
                    break;
                case SyncState.Deleted:
                    state = 3;
                    break;
            }
            return state;
        }
    }
}
