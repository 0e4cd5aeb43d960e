/*
 * Turns a server AddressDto into a domain Address. The kind is decoded first from the two letter
 * codes. Both the description source and the preferential flag depend on that decoded kind, so
 * ConvertAddressType has to run before any line that reads destination.AddressType.
 */
using Domain;
using System;
using AutoMapper;

namespace Core.SAL.DTO
{
    class AddressDtoToAddressConverter : ITypeConverter<AddressDto, Address>
    {
        public Address Convert(AddressDto source, Address destination, ResolutionContext context)
        {
            // Any destination passed in is discarded, and each call builds a new Address.
            destination = new Address();

            destination.ServerId = source.Id;
            destination.ContactId = source.IdAnagrafica;
            destination.AddressType = ConvertAddressType(source);
            // Address entries read Descrizione and every other kind reads NotaTelefono, matching
            // where the outbound converter writes the description.
            destination.Description = destination.AddressType == AddressType.Address ? source.Descrizione : source.NotaTelefono;
            destination.PhoneNumber = source.Telefono;
            destination.Street = source.Indirizzo;
            destination.City = source.Citta;
            destination.Nation = source.Nazione;
            destination.ZipCode = source.Cap;
            destination.Prov = source.Provincia;
            destination.Preferential = ConvertPreferential(source, destination.AddressType);
            return destination;
        }

        /// <summary>
        /// Only the flag for the decoded channel is read, and only the value 1 counts. Address,
        /// Skype and WebSite always give false. For example, a Mobile entry with
        /// TelefonoPreferenziale 1 and CellularePreferenziale 0 is not preferential.
        /// </summary>
        private bool ConvertPreferential(AddressDto source, AddressType type)
        {
            bool preferential = false;
            switch (type)
            {
                case AddressType.Email:
                    preferential = source.EmailPreferenziale == 1;
                break;

                case AddressType.Mobile:
                    preferential = source.CellularePreferenziale == 1;
                break;

                case AddressType.Phone:
                    preferential = source.TelefonoPreferenziale == 1;
                break;

                case AddressType.Fax:
                    preferential = source.FaxPreferenziale == 1;
                break;
            }

            return preferential;
        }

        /// <summary>
        /// Any TipoRecapito1 other than "T", null included, gives Address. With "T", a
        /// TipoRecapito2 of F, E, C, S or W picks that channel, and anything else stays Phone; this
        /// includes the "T" the outbound converter writes for phones.
        /// </summary>
        private AddressType ConvertAddressType(AddressDto source)
        {
            var type = AddressType.Address;
            if(source.TipoRecapito1 == "T")
            {
                type = AddressType.Phone;
                switch(source.TipoRecapito2)
                {
                    case "F":
                        type = AddressType.Fax;
                        break;
                    case "E":
                        type = AddressType.Email;
                    break;

                    case "C":
                        type = AddressType.Mobile;
                    break;

                    case "S":
                        type = AddressType.Skype;
                    break;

                    case "W":
                        type = AddressType.WebSite;
                    break;
                }
            }

            return type;
        }
    }
}
