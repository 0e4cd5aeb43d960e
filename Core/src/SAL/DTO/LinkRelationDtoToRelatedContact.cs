/*
 * Converts a server link record into a domain RelatedContact by copying its id, parent link id,
 * linked contact id and description. ContactDtoToContactConverter uses it for each linked contact.
 */
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class LinkRelationDtoToRelatedContact : ITypeConverter<LinkRelationDto, RelatedContact>
    {
        public RelatedContact Convert(LinkRelationDto source, RelatedContact destination, ResolutionContext context)
        {
            return new RelatedContact
            {
                ServerId = source.Id,
                ParentId = source.IdLinkPadre,
                RelatedContactId = source.IdAnagrafica,
                Description = source.DescrizioneLink
            };
        }
    }
}
