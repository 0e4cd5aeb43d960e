/*
 * Turns a domain Address into the AddressDto sent to the server, the inverse of the inbound
 * converter. The kind is split across two codes, and the description goes to one of two fields.
 * The single Preferential bool fans out into four 0/1 flags, and the sync State comes from
 * ConverterUtils.ConvertState.
 */
using Domain;
using System;
using AutoMapper;

namespace Core.SAL.DTO
{
    class AddressToAddressDtoConverter : ITypeConverter<Address, AddressDto>
    {
        public AddressDto Convert(Address source, AddressDto destination, ResolutionContext context)
        {
            // A new DTO is built on every call, and the destination argument is not reused.
            destination = new AddressDto();

            destination.Id = source.ServerId;
            destination.IdAnagrafica = source.ContactId;
            // The two description fields exclude each other: the unused one is set to the empty
            // string, not null.
            destination.Descrizione = source.AddressType == AddressType.Address ? source.Description : string.Empty;
            destination.NotaTelefono = source.AddressType != AddressType.Address ? source.Description : string.Empty;
            destination.Telefono = source.PhoneNumber;
            destination.Indirizzo = source.Street;
            destination.Citta = source.City;
            destination.Nazione = source.Nation;
            destination.Cap = source.ZipCode;
            destination.Provincia = source.Prov;
            // Each call asks about one channel, so at most one of these four flags can be 1: the
            // one matching the address's own kind.
            destination.EmailPreferenziale = ConvertPreferential(source, AddressType.Email);
            destination.FaxPreferenziale = ConvertPreferential(source, AddressType.Fax);
            destination.TelefonoPreferenziale = ConvertPreferential(source, AddressType.Phone);
            destination.CellularePreferenziale = ConvertPreferential(source, AddressType.Mobile);
            destination.TipoRecapito1 = ConvertAddressFamily(source);
            destination.TipoRecapito2 = ConvertAddressType(source);
            destination.State = ConverterUtils.ConvertState(source);
            return destination;
        }

        /// <summary>
        /// Returns 1 only when the address is Email, Fax, Mobile or Phone, is marked Preferential,
        /// and its kind equals the asked type. A preferential Mobile gives 1 for Mobile and 0 for
        /// Fax, and a Skype entry always gives 0.
        /// </summary>
        private int ConvertPreferential(Address source, AddressType type)
        {
            bool correctType = false;
            switch (source.AddressType)
            {
                case AddressType.Email:
                case AddressType.Fax:
                case AddressType.Mobile:
                case AddressType.Phone:
                    correctType = source.Preferential;
                break;
            }

            if (!correctType || source.AddressType != type)
                return 0;
            
            return 1;
        }

        /// <summary>
        /// Gives "I" for a plain address and "T" for every channel kind.
        /// </summary>
        private string ConvertAddressFamily(Address source)
        {
            string type = "I";
            if (source.AddressType != AddressType.Address)
                type = "T";
            return type;
        }
        /// <summary>
        /// Address and any unlisted kind give the empty string. Phone writes "T", which the inbound
        /// converter maps back to Phone through its default branch.
        /// </summary>
        private string ConvertAddressType(Address source)
        {
            string type = string.Empty;
            switch (source.AddressType)
            {
                case AddressType.Fax:
                type = "F";
                break;
                case AddressType.Email:
                type = "E";
                break;

                case AddressType.Mobile:
                type = "C";
                break;

                case AddressType.Skype:
                type = "S";
                break;

                case AddressType.WebSite:
                type = "W";
                break;
                case AddressType.Phone:
                type = "T";
                break;
            }
            return type;
        }
    }
}
