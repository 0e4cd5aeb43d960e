/*
 * Drives the documents section through text commands on a simulated phone that talks to a local
 * replacement server, then checks the screen's text dump, toasts, dialogs and the server's
 * in-memory store. xUnit builds a new class instance for each test and calls Dispose afterwards,
 * so each test gets its own AppSession and no store change or stopped server reaches another test.
 * Each test first opens the list through the drawer, where the seeded store shows six documents.
 * Row 3 is the letter with id 303, which the detail, download and delete tests use.
 */
using System;
using System.IO;
using System.Linq;
using Resource = CommonDroid.Resource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Documents (J38–J43) on the device against the replacement server, done as a user does them.
    /// </summary>
    public class JobsDocumentsTests : IDisposable
    {
        private readonly AppSession _session = new AppSession();

        public void Dispose() => _session.Dispose();

        /// <summary>
        /// Reads an app string through the current activity, so the assertions match the text the
        /// app shows rather than a copy kept in the test.
        /// </summary>
        private string S(int id) => _session.Phone.Activity.GetString(id);

        /// <summary>
        /// Opens the navigation drawer and picks the documents entry; Run returns the screen dump
        /// left after its last command.
        /// </summary>
        private string OpenDocuments() => _session.Run("nav", "menu nav_documents");

        [Fact]
        public void J38_DocumentsArePagedFromTheServerAsTheListScrollsToItsEnd()
        {
            // Holding the store's lock while adding keeps the server from answering from a
            // half-filled list, since it answers only once the store is free again.
            lock (_session.Server.Store)
                for (var i = 0; i < 20; i++)
                    _session.Server.Store.Documents.Add(new Server.DocumentDto
                        { Id = 400 + i, Nome = $"Verbale {i}.txt", DocumentoDi = "Mario Rossi", DataDocumento = DateTime.Today.AddDays(-100 - i) });

            var screen = OpenDocuments();
            // The 20 added plus the six seeded make 26, so a first page of exactly 20 shows the
            // list is paged; a seeded document is still on it.
            Assert.Contains("lvMembers_list (20 rows", screen);
            Assert.Contains("txt_fourth_line \"Appunti udienza.txt\"", screen);

            // Reaching row 19, the last of the first page, makes the list ask for the next page,
            // which brings the remaining six and a total of 26.
            screen = _session.Run("row 19");
            Assert.Contains("lvMembers_list (26 rows", screen);
        }

        [Fact]
        public void J38_WithTheServerUnreachable_TheNetworkPromptShows()
        {
            OpenDocuments();
            // The server stops only after the list has loaded, so the failure comes from the
            // search request, not from opening the section.
            _session.Server.Dispose();

            var screen = _session.Run("search lettera");

            Assert.Contains(S(Resource.String.networkRequired), screen);
            Assert.Contains("ly_void", screen);
        }

        [Fact]
        public void J39_SearchAsksTheServerForTheText()
        {
            OpenDocuments();

            // The search text is sent to the server, and exactly one document matches it.
            var screen = _session.Run("search memoria");

            Assert.Contains("lvMembers_list (1 rows", screen);
            Assert.Contains("txt_fourth_line \"Memoria integrativa.txt\"", screen);
        }

        [Fact]
        public void J40_FiltersAreAppliedWhenTheDrawerCloses()
        {
            OpenDocuments();
            // Ticks the mail option, opens the folder picker and picks its row 2, all while the
            // filter drawer stays open.
            _session.Run("menu action_filters", "tap chk_document_filter_search_in_mail", "tap btn_folders", "row 2");
            // The list still has all six rows because the filters are applied only when the drawer
            // closes.
            Assert.Contains("lvMembers_list (6 rows", _session.Phone.Screen());
            Assert.Contains("text \"Esposito - Appello\"", _session.Phone.Screen());

            // Closing the drawer applies the mail option and the folder together, and no document
            // matches both.
            var screen = _session.Run("back");
            Assert.Contains("ly_void", screen);

            // A second tap turns the mail option off again, so only the folder filter remains, and
            // it keeps one mail file.
            screen = _session.Run("menu action_filters", "tap chk_document_filter_search_in_mail", "back");
            Assert.Contains("lvMembers_list (1 rows", screen);
            Assert.Contains("txt_fourth_line \"Email cliente Esposito.eml\"", screen);
        }

        [Fact]
        public void J40_TheResetControlAlsoDropsTheChosenFolder()
        {
            OpenDocuments();

            // After a folder is picked, ly_back is tapped; the full six-row list after closing
            // shows the reset dropped the folder as well.
            var screen = _session.Run("menu action_filters", "tap btn_folders", "row 2", "tap ly_back", "back");

            Assert.Contains("lvMembers_list (6 rows", screen);
        }

        [Fact]
        public void J40_ADateRangeKeepsTheDocumentsInIt_AndAnInvertedRangeIsMarked()
        {
            // Formats a day relative to today as yyyy-MM-dd, the form the date command takes.
            string Day(int offset) => DateTime.Today.AddDays(offset).ToString("yyyy-MM-dd");
            OpenDocuments();

            // A range from six days ago to ten days ago ends before it starts, and the drawer
            // marks it struck.
            var screen = _session.Run("menu action_filters", "tap sw_dates_filters", "tap btn_from_date", "date " + Day(-6),
                "tap btn_to_date", "date " + Day(-10));
            Assert.Contains("(struck)", screen);

            // Moving the end to today turns it into a valid range from six days ago to today.
            screen = _session.Run("tap btn_to_date", "date " + Day(0));
            Assert.DoesNotContain("(struck)", screen);

            screen = _session.Run("back");
            // Three documents fall in that range, and the letter at row 3 lies outside it.
            Assert.Contains("lvMembers_list (3 rows", screen);
            Assert.DoesNotContain("Lettera a Verdi.txt", screen);
        }

        [Fact]
        public void J41_DetailsShowTheDocumentAndOpenItsLinkedContact()
        {
            OpenDocuments();

            var screen = _session.Run("row 3");
            Assert.Contains("lblDoc_name \"Lettera a Verdi.txt\"", screen);
            // Each value must fill a whole info label; the trailing space in one of them is part
            // of the exact text matched.
            foreach (var value in new[] { "Proposta di accordo", "Corrispondenza", "Inviato", "Verdi S.p.A. ", "Ferrari Marco" })
                Assert.Contains($"lblInfo \"{value}\"", screen);

            // Tapping the info label at index 9, the linked contact, opens that contact's details
            // with its email.
            screen = _session.Run("tap lblInfo 9");
            Assert.Contains("lblDetailsContactName \"Ferrari Marco\"", screen);
            Assert.Contains("lblInfo \"marco.ferrari@verdi.example.com\"", screen);
        }

        [Fact]
        public void J42_DownloadPutsTheFileInTheDownloadsFolderAndOffersToOpenIt()
        {
            OpenDocuments();

            // The positive button confirms the download dialog.
            var screen = _session.Run("row 3", "menu action_downloadDocument", "button positive");

            var file = Path.Combine(_session.Phone.DataFolder, "Download", "Lettera a Verdi.txt");
            // The saved file must match the server's stored content for id 303, which is read
            // under the store's lock.
            lock (_session.Server.Store)
                Assert.Equal(_session.Server.Store.Files[303], File.ReadAllText(file));
            // After saving, the app fires the view-downloads intent to offer opening the file.
            Assert.Contains("intent android.intent.action.VIEW_DOWNLOADS", screen);
        }

        [Fact]
        public void J42_ADocumentTheServerWontLetDownload_IsRefusedWithANotice()
        {
            OpenDocuments();

            // Row 0 is a document the server refuses to hand out.
            _session.Run("row 0", "menu action_downloadDocument");

            Assert.Equal(S(Resource.String.documentIsNotValid), _session.Phone.Toasts.Last());
            // No confirmation dialog opens and no Download folder is created, so nothing was
            // written.
            Assert.Null(_session.Phone.Dialog);
            Assert.False(Directory.Exists(Path.Combine(_session.Phone.DataFolder, "Download")));
        }

        [Fact]
        public void J42_LeavingTheDetailsWhileTheServerChecksTheDownload_DoesNotCloseTheApp()
        {
            OpenDocuments();
            _session.Run("row 3");
            // A short timeout lets Run return while the server is blocked on the store's lock,
            // instead of waiting 30 seconds for the app to go idle.
            _session.Phone.Timeout = TimeSpan.FromSeconds(1);

            // The server answers once the store is free again; Back closes the progress, then the details.
            lock (_session.Server.Store)
                _session.Run("menu action_downloadDocument", "back", "back");
            // Restored before WaitIdle, so the late server answer has time to arrive once the lock
            // is released.
            _session.Phone.Timeout = TimeSpan.FromSeconds(30);

            Assert.True(_session.Phone.WaitIdle());
            // The answer arrived after the details had closed, yet it raised no error in the app.
            Assert.Empty(_session.Phone.Errors);
            Assert.Contains("lvMembers_list (6 rows", _session.Phone.Screen());
        }

        [Fact]
        public void J43_DeleteFromTheDetailsMenuRemovesTheDocumentOnTheServer()
        {
            OpenDocuments();

            var screen = _session.Run("row 3", "menu action_deleteDocument", "button positive");

            // Five rows remain on the device, and the store no longer holds id 303.
            Assert.Contains("lvMembers_list (5 rows", screen);
            Assert.DoesNotContain("Lettera a Verdi.txt", screen);
            lock (_session.Server.Store)
                Assert.DoesNotContain(_session.Server.Store.Documents, d => d.Id == 303);
        }

        [Fact]
        public void J43_WithTheServerUnreachable_TheDocumentStaysAndTheUserIsTold()
        {
            OpenDocuments();
            _session.Run("row 3");
            // The server stops after the details are open, so only the delete request fails.
            _session.Server.Dispose();

            var screen = _session.Run("menu action_deleteDocument", "button positive");

            Assert.Equal(S(Resource.String.documentDeleteFailure), _session.Phone.Toasts.Last());
            // The details stay open, and the list behind them keeps all six rows.
            Assert.Contains("lblDoc_name \"Lettera a Verdi.txt\"", screen);
            Assert.Contains("lvMembers_list (6 rows", screen);
        }
    }
}
