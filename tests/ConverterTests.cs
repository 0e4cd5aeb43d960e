/*
 * Checks Core's AutoMapper maps between the server's DTOs and the domain types in both directions,
 * and the parse of a bad-request cause. Each test builds a DTO or an entity inline, maps it
 * through the static Mapper and asserts single fields, so no database or server is involved. The
 * only setup is starting Core so that the maps exist.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using Core;
using Core.SAL.DTO;
using Domain;
using Xunit;

namespace Tests
{
    public class ConverterTests
    {
        public ConverterTests()
        {
            // xUnit builds a new instance for each test, so every test restarts Core, which resets
            // the static Mapper and registers its maps again before any Map call.
            CoreTestContext.Start();
        }

        [Theory]
        [InlineData("AU", AppointmentType.Hearing, "AU")]
        [InlineData("SP", AppointmentType.Todo, "SS")]
        [InlineData("AN", AppointmentType.Canceled, "AN")]
        [InlineData("AX", AppointmentType.Absence, "AX")]
        [InlineData("ZZ", AppointmentType.Appointment, "AA")]
        public void AppointmentType_ComesFromAndGoesToTheServerCode(string code, AppointmentType type, string sentBack)
        {
            var appointment = Mapper.Map<AppointmentDto, Appointment>(new AppointmentDto { Tipo = code });
            Assert.Equal(type, appointment.Type);

            Assert.Equal(sentBack, Mapper.Map<Appointment, AppointmentDto>(appointment).Tipo);
        }

        [Fact]
        public void Appointment_FromTheServer_KeepsItsLinksAndDoneFlags()
        {
            // A done flag of 1 sets both Done and DoneApp, a null postpone date becomes
            // DateTime.MinValue, and the single agenda link becomes a single ResourceAppointment
            // carrying IdRisorsa 12.
            var appointment = Mapper.Map<AppointmentDto, Appointment>(new AppointmentDto
            {
                Id = 900,
                Fatto = 1,
                DataRinvioUdienzaApp = null,
                ListaInAgendaDi = new List<LinkAppointmentDto> { new LinkAppointmentDto { Id = 9001, IdAttivita = 900, IdRisorsa = 12 } }
            });

            Assert.Equal(900, appointment.ServerId);
            Assert.True(appointment.Done);
            Assert.True(appointment.DoneApp);
            Assert.Equal(DateTime.MinValue, appointment.PostponedDateApp);
            Assert.Equal(12, Assert.Single(appointment.ResourceAppointments).ResourceId);
        }

        [Fact]
        public void Appointment_ToTheServer_SendsItsStateAndResourceLinks()
        {
            var dto = Mapper.Map<Appointment, AppointmentDto>(new Appointment
            {
                ServerId = 0,
                State = SyncState.Created,
                StartDate = new DateTime(2024, 5, 3),
                ResourceAppointments = new List<ResourceAppointment>
                {
                    new ResourceAppointment { ResourceId = 12, State = SyncState.Created },
                    new ResourceAppointment { ServerId = 9001, ResourceId = 13, State = SyncState.Created },
                    new ResourceAppointment { ServerId = 9002, ResourceId = 14, State = SyncState.Deleted }
                }
            });

            // StartDate goes out as DataAgenda, while a PostponedDateApp left at its default goes
            // out as null.
            Assert.Equal(new DateTime(2024, 5, 3), dto.DataAgenda);
            Assert.Null(dto.DataRinvioUdienzaApp);
            // All three links are sent in list order, the Deleted one included; the expected State
            // codes are 1 for the link with no ServerId, 2 for the Created link with ServerId 9001
            // and 3 for the Deleted one.
            Assert.Equal(new[] { 12, 13, 14 }, dto.ListaInAgendaDi.ConvertAll(l => l.IdRisorsa));
            Assert.Equal(new[] { 1, 2, 3 }, dto.ListaInAgendaDi.ConvertAll(l => l.State));
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(1, false)]
        public void Contact_FromTheServer_IsReadOnlyWhenInactive(int inactive, bool editable)
        {
            // Only FlagInattivo varies, so a value of 0 gives an editable contact and 1 gives a
            // read-only one.
            var contact = Mapper.Map<ContactDto, Contact>(new ContactDto
                { FlagInattivo = inactive, ListaRecapiti = new(), ListaTelefoni = new(), ListaAnagraficheCollegate = new() });

            Assert.Equal(editable, contact.Editable);
        }

        [Theory]
        [InlineData("I", null, AddressType.Address)]
        [InlineData("T", "C", AddressType.Mobile)]
        [InlineData("T", "W", AddressType.WebSite)]
        [InlineData("T", null, AddressType.Phone)]
        public void Address_TypeComesFromBothServerCodes(string first, string second, AddressType type)
        {
            var address = Mapper.Map<AddressDto, Address>(new AddressDto { TipoRecapito1 = first, TipoRecapito2 = second, Descrizione = "studio", NotaTelefono = "cell" });

            Assert.Equal(type, address.AddressType);
            // Description follows the type: Descrizione for a postal address and NotaTelefono for
            // the phone-like types.
            Assert.Equal(type == AddressType.Address ? "studio" : "cell", address.Description);
        }

        [Theory]
        [InlineData("XS_700", 700)]
        [InlineData("4", 4)]
        [InlineData("XS_x", (int)LoginResultEnum.Error)]
        public void BadRequest_ParseReadsTheCodeWithOrWithoutPrefix(string cause, int code)
        {
            // Parse accepts the number after an XS_ prefix or on its own, and a prefix followed by
            // no number gives LoginResultEnum.Error.
            Assert.Equal(code, new BadRequestResponseDto { Cause = cause }.Parse());
        }
    }
}
