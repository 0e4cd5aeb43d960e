using System;
using System.Threading.Tasks;
using System.Web;
using Core;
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

            await Write(c => RepoManager.ContactRepo.Delete(c, created));
            await Write(c => RepoManager.ContactRepo.Delete(c, fromServer));

            Assert.Empty(await RepoManager.ContactRepo.GetAllAsync());
            var all = await RepoManager.ContactRepo.GetAllAsync(false);
            Assert.Equal(SyncState.Deleted, Assert.Single(all).State);
        }

        [Fact]
        public async Task PendingPages_HoldTheRowsLeftWithReferencesToResolve()
        {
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
                Assert.Equal(1, Assert.Single(RepoManager.ContactRepo.GetPendingContactsPage(c, 10)).ServerId);
                Assert.Equal(5, Assert.Single(RepoManager.RelatedContactRepo.GetPendingRelatedContactsPage(c, 10)).ServerId);
            });
        }

        private static string DownloadLink(string databaseId)
        {
            CoreContext.Current.CurrentUser = new Resource { Username = "Avvocato", Password = "a1b2c3" };
            AppSettings.Instance.ServerAddress = "http://127.0.0.1:8085";
            AppSettings.Instance.DatabaseId = databaseId;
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
            Assert.Equal("Rossi+Bianchi&C", HttpUtility.ParseQueryString(new Uri(DownloadLink("Rossi+Bianchi&C")).Query)["databaseId"]);
        }
    }
}
