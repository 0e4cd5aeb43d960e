/*
 * Field-only shape of an appointment cost as exchanged with the server, using the server's own
 * field names.
 */
using System;

namespace Core.SAL.DTO
{
    public class AppointmentCostDto
    {
        public int Id;
        public int IdAttivita;
        public int IdRisorsa;
        public string Descrizione;
        public DateTime DataCosto;
        public int UnitaMisura;
        public int Sequenza;
        public decimal Qta;
        public DateTime DataModifica;
        public int State;
        public int FlagRicalcolaApp;
    }
}
