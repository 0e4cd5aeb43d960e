/*
 * Wire shape of a contact. The appointment converter builds display names from Cognome and Nome.
 * Addresses arrive as two separate AddressDto lists and linked records as LinkRelationDto entries.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Core.SAL.DTO
{
    public class ContactDto
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Cognome { get; set; }
        public string Societa { get; set; }
        /// <summary>
        /// Here this is a string, unlike the int flag of the same name in AddressDto.
        /// </summary>
        public string EmailPreferenziale { get; set; }
        public string Titolo { get; set; }
        public string Sesso { get; set; }
        public string PersonaFisica { get; set; }
        public string Note { get; set; }
        public int IdNote { get; set; }
        public int AnagraficaPreferenziale { get; set; }
        public DateTime DataModifica { get; set; }
        public List<AddressDto> ListaRecapiti { get; set; }
        public List<AddressDto> ListaTelefoni { get; set; }
        public List<LinkRelationDto> ListaAnagraficheCollegate { get; set; }
        public int FlagInattivo { get; set; }
        public int FlagLegaleRap { get; set; }
    }
}
