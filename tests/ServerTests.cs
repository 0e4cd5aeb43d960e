/*
 * Runs Core's login and sync against a replacement server started inside the test process, then
 * compares the local repositories with the server's in-memory store. Each test instance starts its
 * own server, and the constructor points the saved server address at it. Every test logs in first
 * and then syncs. Tests change the store or the local database between calls to see what the next
 * sync does, and disposal stops the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Core.Repository;
using Core.SAL;
using Domain;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Core's login and sync against the replacement server hosted in the test process, on a
    /// fresh database each time.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so BaseUrl already exists when
        /// the constructor saves the address.
        /// </summary>
        private readonly ReplacementServer _server = ReplacementServer.Start();

        public ServerTests()
        {
            CoreTestContext.Start();
            AppSettings.Instance.ServerAddress = _server.BaseUrl;
            AppSettings.Instance.Save();
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static Task<LoginResultEnum> Login(string username, string password)
        {
            return AccountService.Instance.Login(CancellationToken.None, true, AuthType.TCA, username, password);
        }

        /// <summary>
        /// Ordering the server ids lets the result compare equal to ordered id lists from the
        /// store, whatever order the rows were stored in.
        /// </summary>
        private static async Task<List<int>> LocalAppointmentIds()
        {
            return (await RepoManager.AppointmentRepo.GetAllAsync()).Select(a => a.ServerId).OrderBy(id => id).ToList();
        }

        [Fact]
        public async Task FirstSync_FillsAFreshDatabase()
        {
            Assert.Equal(LoginResultEnum.Success, await Login("Avvocato", "DEFAULT_PASSWORD"));

            var store = _server.Store;
            // Only appointments whose agenda list includes resource 12 are expected locally; the
            // other appointments in the store must not arrive.
            var ownAppointments = store.Appointments.Where(a => a.ListaInAgendaDi.Any(l => l.IdRisorsa == 12)).ToList();
            Assert.Equal(store.Resources.Select(r => r.Id).OrderBy(id => id),
                (await RepoManager.ResourceRepo.GetAllAsync()).Select(r => r.ServerId).OrderBy(id => id));
            Assert.Equal(store.Contacts.Select(c => c.Id).OrderBy(id => id),
                (await RepoManager.ContactRepo.GetAllAsync()).Select(c => c.ServerId).OrderBy(id => id));
            Assert.Equal(ownAppointments.Select(a => a.Id).OrderBy(id => id), await LocalAppointmentIds());
            // Expected folders are the distinct nonzero IdPratica values, so ids 7, 7 and 0 give
            // just [7].
            Assert.Equal(ownAppointments.Where(a => a.IdPratica != 0).Select(a => a.IdPratica).Distinct().OrderBy(id => id),
                (await RepoManager.FolderRepo.GetAllAsync()).Select(f => f.ServerId).OrderBy(id => id));
            // Appointment 900 checks the date conversion: its organizer date must be today and its
            // start hour must carry 9:30 as the time of day.
            var hearing = await RepoManager.AppointmentRepo.FindAsync(a => a.ServerId == 900);
            Assert.Equal(DateTime.Today, hearing.OrganizerDate);
            Assert.Equal(new TimeSpan(9, 30, 0), hearing.StartHour.TimeOfDay);
        }

        [Fact]
        public async Task AppointmentInsertedByTheApp_ComesBackWithItsServerIdInTheNextSync()
        {
            Assert.Equal(LoginResultEnum.Success, await Login("Avvocato", "DEFAULT_PASSWORD"));
            var appointment = new Appointment
            {
                Description = "Nuovo appuntamento",
                StartDate = DateTime.Today.AddDays(1),
                EndDate = DateTime.Today.AddDays(1),
                OrganizerDate = DateTime.Today.AddDays(1),
                NotificationDate = DateTime.Today.AddDays(1),
                StartHour = DateTime.MinValue.AddHours(15),
                Length = DateTime.MinValue.AddHours(1),
                Responsible = "AVV",
                Category = "RI",
            };
            // The link row reads appointment.Id after the first Add, so the two Add calls must
            // stay in this order inside the transaction.
            await ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                RepoManager.AppointmentRepo.Add(connection, appointment, true);
                RepoManager.ResourceAppointmentRepo.Add(connection, new ResourceAppointment { AppointmentId = appointment.Id, ResourceId = 12 }, true);
                return Task.CompletedTask;
            });

            // Syncing only the appointments module must upload the new row and store the server's
            // id back on the local row.
            Assert.Equal(LoginResultEnum.Success, await SyncManager.SynchronizeAsync(false, SyncModuleEnum.Appointments));

            // On the server, the app's Description is held in DescrizioneAgenda and the resource
            // link in ListaInAgendaDi.
            var created = Assert.Single(_server.Store.Appointments, a => a.DescrizioneAgenda == "Nuovo appuntamento");
            Assert.Equal(12, Assert.Single(created.ListaInAgendaDi).IdRisorsa);
            var local = Assert.Single(await RepoManager.AppointmentRepo.WhereAsync(a => a.Description == "Nuovo appuntamento"));
            Assert.Equal(created.Id, local.ServerId);
        }

        [Fact]
        public async Task AppointmentDeletedOnTheServer_GoesInTheNextSync()
        {
            Assert.Equal(LoginResultEnum.Success, await Login("Avvocato", "DEFAULT_PASSWORD"));

            _server.Store.DeleteAppointment(905);
            Assert.Equal(LoginResultEnum.Success, await SyncManager.SynchronizeAsync(false, SyncModuleEnum.Appointments));
            Assert.DoesNotContain(905, await LocalAppointmentIds());
            // Checking that 900 survives shows the sync removed only the deleted row, not the
            // whole table.
            Assert.Contains(900, await LocalAppointmentIds());
        }

        [Fact]
        public async Task APageTheServerDoesNotAnswer_EndsTheSyncAsFailed()
        {
            Assert.Equal(LoginResultEnum.Success, await Login("Avvocato", "DEFAULT_PASSWORD"));
            // The contacts page goes to an address where the server answers 404 with no body.
            CoreContext.Current.SyncModuleAction = module =>
            {
                // The action runs as each module starts, so the address changes in the middle of
                // the sync, just before the contacts page.
                if (module == SyncModuleEnum.Contacts)
                    AppSettings.Instance.ServerAddress = _server.BaseUrl + "/altro";
            };

            var sync = SyncManager.SynchronizeAsync(false, SyncModuleEnum.Contacts);

            // The 20-second race makes the test fail if the sync hangs on the 404 instead of
            // ending.
            Assert.Same(sync, await Task.WhenAny(sync, Task.Delay(TimeSpan.FromSeconds(20))));
            Assert.Equal(LoginResultEnum.SyncFailedForNetworkError, await sync);
        }
    }
}
