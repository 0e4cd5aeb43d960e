/*
 * Wire shape of an address or contact-channel entry, translated both ways by the address
 * converters. TipoRecapito1 and TipoRecapito2 carry one-letter kind codes, and each
 * ...Preferenziale int is a flag that counts only when it equals 1.
 */
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class AddressDto
    {
        public int Id { get; set; }
        public int IdAnagrafica { get; set; }
        public string Descrizione { get; set; }
        public string TipoRecapito1 { get; set; }
        public string TipoRecapito2 { get; set; }
        public string Telefono { get; set; }
        public string NotaTelefono { get; set; }
        public string Indirizzo { get; set; }
        public string Cap { get; set; }
        public string Citta { get; set; }
        public string Provincia { get; set; }
        public string Nazione { get; set; }
        public int FaxPreferenziale { get; set; }
        public int TelefonoPreferenziale { get; set; }
        public int CellularePreferenziale { get; set; }
        public int EmailPreferenziale { get; set; }
        /// <summary>
        /// Holds the 0 to 3 code produced by ConverterUtils.ConvertState.
        /// </summary>
        public int State { get; set; }
    }
}
