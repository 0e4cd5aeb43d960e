/*
 * Builds the server ContactDto from a domain Contact, the inverse of ContactDtoToContactConverter.
 * Addresses are split into two DTO lists by type, and both addresses and linked contacts go
 * through the static AutoMapper maps. The contact's ServerId is written into each of its Address
 * objects before they are converted, so the source entity is changed in place.
 */
using System.Collections.Generic;
using AutoMapper;
using Domain;

namespace Core.SAL.DTO
{
    internal class ContactToContactDtoConverter : ITypeConverter<Contact, ContactDto>
    {
        public ContactDto Convert(Contact source, ContactDto destination, ResolutionContext context)
        {
            // Set first so that the Address-to-AddressDto maps called below see the owning
            // contact's server id.
            if (source.Addresses != null)
            {
                foreach (var address in source.Addresses)
                {
                    address.ContactId = source.ServerId;
                }
            }

            // PersonaFisica is "0" only for Company. Female gives "1" with Sesso "F", which the
            // reverse converter reads back as Female. Company gives "0" with Sesso "M", which
            // reads back as Company because PersonaFisica is checked first.
            destination = new ContactDto
                        {
                            Id = source.ServerId,
                            Nome = source.Name,
                            Cognome = source.LastName,
                            Societa = source.Company,
                            EmailPreferenziale = source.Email,
                            Titolo = source.Title,
                            PersonaFisica = source.Type == ContactType.Company ? "0" : "1",
                            Sesso = ConvertContactType(source),
                            Note = source.Note,
                            AnagraficaPreferenziale = source.PreferentialContactId,
                            IdNote = source.NoteId,
                            ListaRecapiti = ConvertAddresses(source),
                            ListaTelefoni = ConvertNumbers(source),
                            ListaAnagraficheCollegate = ConvertLinkedContacts(source),
                            DataModifica = source.ModifiedDate
                        };

            return destination;
        }

        private string ConvertContactType(Contact source)
        {
            switch (source.Type)
            {
                case ContactType.Male:
                    return "M";
                case ContactType.Female:
                    return "F";
                // Company and any other type fall back to "M"; when PersonaFisica is "0", this
                // value is not read on the way back.
                default:
                    return "M";
            }
        }

        private List<AddressDto> ConvertAddresses(Contact source)
        {
            var addressesList = new List<AddressDto>();
            if (source.Addresses != null && source.Addresses.Count > 0)
            {
                foreach (var address in source.Addresses)
                {
                    // Entries of type Address go to ListaRecapiti, and ConvertNumbers takes every
                    // other type for ListaTelefoni, so each address lands in exactly one list.
                    if (address.AddressType == AddressType.Address)
                    {
                        addressesList.Add(AutoMapper.Mapper.Map<Address, AddressDto>(address));     
                    }
                }
            }
            return addressesList;
        }

        private List<AddressDto> ConvertNumbers(Contact source)
        {
            var numbers = new List<AddressDto> ();
            if (source.Addresses != null && source.Addresses.Count > 0)
            {
                foreach (var address in source.Addresses)
                {
                    if (address.AddressType != AddressType.Address)
                    {
                        numbers.Add(AutoMapper.Mapper.Map<Address, AddressDto>(address));     
                    }
                }
            }
            return numbers;
        }

        private List<LinkRelationDto> ConvertLinkedContacts(Contact source)
        {
            var linkedContacts = new List<LinkRelationDto>();
            // A null or empty RelatedContacts gives an empty list rather than null, as the two
            // address helpers also do.
            if (source.RelatedContacts != null && source.RelatedContacts.Count > 0)
            {
                foreach (var linked in source.RelatedContacts)
                {
                    linkedContacts.Add(AutoMapper.Mapper.Map<RelatedContact, LinkRelationDto>(linked));
                }
            }
            return linkedContacts;
        }
    }
}
