/*
 * Tests the repositories, a schema migration, the agenda's busy-date query and the document
 * download link against a real SQLite database. CoreTestContext starts the database fresh for each
 * test. Writes go through Write, which runs a synchronous action inside one transaction of the
 * shared connection manager, while reads use the repositories' async finders. A row added with the
 * false argument starts Synced, like a row received from the server; a row added without it starts
 * Created.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Core;
using Core.Helpers;
using Core.Repository;
using Domain;
using SQLite;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The repositories on a real SQLite file in a fresh temporary folder.
    /// </summary>
    public class RepositoryTests
    {
        public RepositoryTests()
        {
            CoreTestContext.Start();
        }

        /// <summary>
        /// Adapts a synchronous action to the async transaction API: the action runs on the
        /// transaction's connection and then returns an already completed task.
        /// </summary>
        private static Task Write(Action<SQLiteConnection> write)
        {
            return ConnectionManager.Current.RunInTransactionAsync(connection =>
            {
                write(connection);
                return Task.CompletedTask;
            });
        }

        [Fact]
        public async Task Contact_RoundTrip_KeepsTheSyncStateOfLocalChanges()
        {
            var created = new Contact { Name = "Anna", LastName = "Bianchi" };
            var fromServer = new Contact { ServerId = 100, Name = "Mario", LastName = "Rossi" };
            await Write(c => RepoManager.ContactRepo.Add(c, created));
            await Write(c => RepoManager.ContactRepo.Add(c, fromServer, false));

            var read = await RepoManager.ContactRepo.FindAsync(x => x.Name == "Anna");
            Assert.Equal(SyncState.Created, read.State);
            Assert.Equal("Bianchi", read.LastName);
            Assert.Equal(SyncState.Synced, (await RepoManager.ContactRepo.FindAsync(x => x.ServerId == 100)).State);

            read.LastName = "Verdi";
            // Editing a row that is still Created leaves it Created, while editing a Synced row
            // marks it Modified.
            await Write(c => RepoManager.ContactRepo.Update(c, read));
            fromServer.Note = "changed";
            await Write(c => RepoManager.ContactRepo.Update(c, fromServer));
            Assert.Equal(SyncState.Created, (await RepoManager.ContactRepo.FindAsync(x => x.Name == "Anna")).State);
            Assert.Equal(SyncState.Modified, (await RepoManager.ContactRepo.FindAsync(x => x.ServerId == 100)).State);
        }

        [Fact]
        public async Task Contact_LocalDelete_RemovesANewRowAndMarksASyncedOne()
        {
            var created = new Contact { Name = "Anna" };
            var fromServer = new Contact { ServerId = 100, Name = "Mario" };
            await Write(c => RepoManager.ContactRepo.Add(c, created));
            await Write(c => RepoManager.ContactRepo.Add(c, fromServer, false));

            // The Created row is removed outright, while the synced one is kept and marked
            // Deleted.
            await Write(c => RepoManager.ContactRepo.Delete(c, created));
            await Write(c => RepoManager.ContactRepo.Delete(c, fromServer));

            // The default read hides rows marked Deleted, and the false argument returns them,
            // here exactly one.
            Assert.Empty(await RepoManager.ContactRepo.GetAllAsync());
            var all = await RepoManager.ContactRepo.GetAllAsync(false);
            Assert.Equal(SyncState.Deleted, Assert.Single(all).State);
        }

        [Fact]
        public async Task PendingPages_HoldTheRowsLeftWithReferencesToResolve()
        {
            // Mixes server rows marked Pending, a plain server row and locally created rows for
            // both repositories.
            await Write(c =>
            {
                RepoManager.ContactRepo.Add(c, new Contact { ServerId = 1, State = SyncState.Pending }, false);
                RepoManager.ContactRepo.Add(c, new Contact { ServerId = 2 }, false);
                RepoManager.ContactRepo.Add(c, new Contact { Name = "new" });
                RepoManager.RelatedContactRepo.Add(c, new RelatedContact { ServerId = 5, State = SyncState.Pending }, false);
                RepoManager.RelatedContactRepo.Add(c, new RelatedContact { Description = "new" });
            });

            await Write(c =>
            {
                // Each page, asked for up to 10 rows, holds only the Pending row, identified by
                // its server id.
                Assert.Equal(1, Assert.Single(RepoManager.ContactRepo.GetPendingContactsPage(c, 10)).ServerId);
                Assert.Equal(5, Assert.Single(RepoManager.RelatedContactRepo.GetPendingRelatedContactsPage(c, 10)).ServerId);
            });
        }

        [Fact]
        public async Task Migrate_AnAppointmentTableFromBeforeVersion5_MovesDateToStartDateAndKeepsTheKey()
        {
            // Core's start has added today's columns to the old table, which still has its Date.
            var date = new DateTime(2020, 3, 5);
            await Write(c =>
            {
                c.Execute("ALTER TABLE Appointment ADD COLUMN Date bigint");
                c.Execute("INSERT INTO Appointment (ServerId, Date, OrganizerDate) VALUES (7, ?, ?)", date.Ticks, date.Ticks);
            });
            // Setting the device version to 4 makes Migrate run the step for tables older than
            // version 5.
            DatabaseInfo.CurrentDeviceVersion = 4;

            Assert.True(await DatabaseHelper.Migrate());

            // The old Date value must now be the StartDate of appointment 7.
            Assert.Equal(date, (await RepoManager.AppointmentRepo.FindAsync(a => a.ServerId == 7)).StartDate);
            // A row added after migration must still receive an Id from the table's key and be
            // found again by that Id.
            var added = new Appointment { Description = "new" };
            await Write(c => RepoManager.AppointmentRepo.Add(c, added));
            Assert.Equal("new", (await RepoManager.AppointmentRepo.FindAsync(a => a.Id == added.Id))?.Description);
        }

        /// <summary>The user's own appointment from the notification to the organizer date, with the agenda's filter.</summary>
        private static async Task AddAppointment(DateTime notification, DateTime organizer)
        {
            // This resource becomes the current user, and its signature matches the appointment's
            // Responsible, making the appointment the user's own.
            var user = new Resource { ServerId = 12, Signature = "AVV" };
            await Write(c =>
            {
                RepoManager.ResourceRepo.Add(c, user, false);
                RepoManager.AppointmentRepo.Add(c, new Appointment { ServerId = 900, Type = AppointmentType.Appointment, Responsible = "AVV",
                    StartDate = notification, NotificationDate = notification, OrganizerDate = organizer, EndDate = organizer }, false);
            });
            CoreContext.Current.CurrentUser = user;
            // Reset comes before Initialize so that the agenda filter is rebuilt for this user.
            AppointmentsFilterManager.Reset();
            await AppointmentsFilterManager.Initialize();
        }

        [Fact]
        public async Task MonthBusyDates_MarkTheMonthEndOfASpanReachingPastIt()
        {
            // The span runs from 20 February to 5 March 2023, past the end of February.
            await AddAppointment(new DateTime(2023, 2, 20), new DateTime(2023, 3, 5));

            // Asking for February marks 28 February, its last day in 2023, as busy.
            Assert.Contains(new DateTime(2023, 2, 28), await RepoManager.AppointmentRepo.MonthBusyDates(new DateTime(2023, 2, 10)));
        }

        [Fact]
        public async Task MonthBusyDates_WithTheNextMonth_ReachItsLastDay()
        {
            await AddAppointment(new DateTime(2023, 3, 30), new DateTime(2023, 3, 30));

            // With true as the second argument, a query from a February date also covers March up
            // to its end, so 30 March is found.
            Assert.Contains(new DateTime(2023, 3, 30), await RepoManager.AppointmentRepo.MonthBusyDates(new DateTime(2023, 2, 10), true));
        }

        private static string DownloadLink(string databaseId)
        {
            // The current user carries a password, so the test can check that it stays out of the
            // link.
            CoreContext.Current.CurrentUser = new Resource { Username = "Avvocato", Password = "a1b2c3" };
            AppSettings.Instance.ServerAddress = "http://127.0.0.1:8085";
            AppSettings.Instance.DatabaseId = databaseId;
            // Builds the link for document 303 from the server address, database id and user set
            // above.
            return RepoManager.DocumentRepo.DownloadPath(new Document { Id = 303, Name = "Lettera a Verdi.txt" });
        }

        [Fact]
        public void DocumentDownloadLink_LeavesTheTokenOut()
        {
            Assert.DoesNotContain("a1b2c3", DownloadLink("1"));
        }

        [Fact]
        public void DocumentDownloadLink_KeepsADatabaseIdWithPlusAndAmpersand()
        {
            // Parsing the query must return the id unchanged; an unescaped plus would read as a
            // space, and an unescaped ampersand would start a new parameter.
            Assert.Equal("Rossi+Bianchi&C", HttpUtility.ParseQueryString(new Uri(DownloadLink("Rossi+Bianchi&C")).Query)["databaseId"]);
        }
    }
}
