/*
 * Builds a domain Contact from a server ContactDto by copying scalar fields and turning flags, the
 * person/company marker and the two address lists into domain values. Nested addresses and related
 * contacts go through the static AutoMapper maps, so MapperConfigurator.Configure must have run
 * first.
 */
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class ContactDtoToContactConverter : ITypeConverter<ContactDto, Contact>
    {
        public Contact Convert(ContactDto source, Contact destination, ResolutionContext context)
        {
            // The passed destination is discarded and a new Contact is always returned. Editable
            // is true only when FlagInattivo is exactly 0, and BlockDetailsAccess only when
            // FlagLegaleRap is exactly 1.
            destination = new Contact
            {
                ServerId = source.Id,
                Name = source.Nome,
                LastName = source.Cognome,
                Company = source.Societa,
                Email = source.EmailPreferenziale,
                Title = source.Titolo,
                Type = ConvertContactType(source),
                Note = source.Note,
                NoteId = source.IdNote,
                Addresses = ConvertAddressesDto(source),
                RelatedContacts = ConvertRelatedContactDto(source),
                PreferentialContactId = source.AnagraficaPreferenziale,
                ModifiedDate = source.DataModifica,
                Editable = source.FlagInattivo == 0,
                BlockDetailsAccess = source.FlagLegaleRap == 1
            };

            return destination;
        }

        private static List<RelatedContact> ConvertRelatedContactDto(ContactDto source)
        {
            return source.ListaAnagraficheCollegate.Select(dto => AutoMapper.Mapper.Map<LinkRelationDto, RelatedContact>(dto)).ToList();
        }

        private static List<Address> ConvertAddressesDto(ContactDto source)
        {
            // The two server lists are merged, ListaTelefoni entries first and then ListaRecapiti.
            // Any entry whose IdAnagrafica differs from this contact's Id is dropped.
            var addressDtos = new List<AddressDto>();
            addressDtos.AddRange(source.ListaTelefoni);
            addressDtos.AddRange(source.ListaRecapiti);
            return addressDtos.Where(dto => dto.IdAnagrafica == source.Id).Select(AutoMapper.Mapper.Map<AddressDto, Address>).ToList();
        }

        private static ContactType ConvertContactType(ContactDto source)
        {
            var type = ContactType.Company;
            // Only the exact string "1" marks a physical person; then Sesso "M" gives Male and any
            // other value gives Female. Anything else, such as "0" or null, gives Company.
            if (source.PersonaFisica == "1")
            {
                type = source.Sesso == "M" ? ContactType.Male : ContactType.Female;
            }
            return type;
        }
    }
}
