/*
 * Runs the contacts section through screen commands, checking screen text, toasts, recorded
 * intents and the server store. Each test calls OpenContacts first, which builds the session,
 * after optionally changing the server data, and returns the list screen; the other helpers read
 * _session and need that call first. S resolves string resources through the current activity, so
 * expected messages follow the app's own texts. Sections reads the section index straight from the
 * list's adapter, because the screen text doesn't show it.
 */
using System;
using System.Linq;
using Android.Widget;
using Core.Repository;
using Resource = CommonDroid.Resource;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Contacts (J32–J37) on the device against the replacement server, done as a user does them.
    /// </summary>
    public class JobsContactsTests : IDisposable
    {
        /// <summary>
        /// Assigned by OpenContacts; Dispose skips it when a test never set it.
        /// </summary>
        private AppSession _session;

        public void Dispose() => _session?.Dispose();

        /// <summary>Logs in, the server's data first changed as the test needs, and opens the contacts.</summary>
        private string OpenContacts(Action<Server.Store> change = null)
        {
            _session = new AppSession(change: change);
            return _session.Run("nav", "menu nav_contacts");
        }

        /// <summary>
        /// Resolves a string resource id through the activity in front.
        /// </summary>
        private string S(int id) => _session.Phone.Activity.GetString(id);

        private string Sections()
        {
            // The adapter is cast to ISectionIndexer; the sections are joined with commas, e.g.
            // "B,C,E" for three sections.
            var list = (ListView)_session.Phone.Find("lv_Contacts");
            return string.Join(",", ((ISectionIndexer)list.Adapter).GetSections().Select(s => s.ToString()));
        }

        [Fact]
        public void J32_ContactsListIsSortedAToZWithLetterHeadersAndSectionIndex()
        {
            var screen = OpenContacts();

            Assert.Contains("lv_Contacts (8 rows", screen);
            // A header's letter is the text between the first pair of quotes on its line.
            var headers = screen.Split('\n').Where(l => l.Contains("lbl_header")).Select(l => l.Split('"')[1]);
            // Seven letters over eight contacts, and the letter headers in the list must match the
            // adapter's index.
            Assert.Equal("B,C,E,F,R,T,V", string.Join(",", headers));
            Assert.Equal("B,C,E,F,R,T,V", Sections());
            Assert.Contains("txt_company \"Verdi S.p.A.\"", screen);
        }

        [Fact]
        public void J33_SearchKeepsTheContactsWhoseNameMatches()
        {
            OpenContacts();

            // The upper-case query matches mixed-case surnames, giving two rows.
            var screen = _session.Run("search BIAN");

            Assert.Contains("lv_Contacts (2 rows", screen);
            Assert.Contains("\"Anna\"", screen);
            Assert.Contains("\"Paolo\"", screen);

            // "search " with a single space clears the filter back to all eight contacts.
            Assert.Contains("lv_Contacts (8 rows", _session.Run("search "));
        }

        [Fact]
        public void J34_DetailsShowAddressesByTypeNotesAndLinkedContacts()
        {
            OpenContacts();

            var screen = _session.Run("row 0");

            Assert.Contains("lblDetailsContactName \"Bianchi Anna\"", screen);
            var labels = screen.Split('\n').Where(l => l.Contains("lblDescription")).Select(l => l.Split('"')[1]);
            // Address labels must come in this order, grouped by type.
            Assert.Equal(new[] { "CASA", "CELLULARE", "PERSONALE", "CONIUGE" }, labels);
            Assert.Contains("lblText \"Cliente dal 2019\"", screen);

            // The lblInfo at index 3 is the linked contact; tapping it opens that contact's
            // details.
            screen = _session.Run("tap lblInfo 3");
            Assert.Contains("lblDetailsContactName \"Bianchi Paolo\"", screen);
            Assert.Contains("lblInfo \"+39 02 5550101\"", screen);
        }

        [Fact]
        public void J34_AContactWhoseDetailsAreBlocked_ShowsOnlyItsName()
        {
            // FlagLegaleRap set to 1 on contact 107 before login blocks its details.
            OpenContacts(store => store.Contacts.Single(c => c.Id == 107).FlagLegaleRap = 1);

            var screen = _session.Run("row 5");

            Assert.Contains("lblDetailsContactName \"Ricci Andrea\"", screen);
            Assert.DoesNotContain("Debitore", screen);
            // The toast explains why only the name is shown.
            Assert.Equal(S(Resource.String.details_no_censorship), _session.Phone.Toasts.Last());
        }

        [Fact]
        public void J34_LeavingTheDetailsWhileTheContactLoads_DoesNotCloseTheApp()
        {
            OpenContacts();
            // A short wait lets Run return while the details load is still stuck.
            _session.Phone.Timeout = TimeSpan.FromSeconds(1);

            // The app's reads wait while another connection holds the database.
            var database = Core.ConnectionManager.Current.Connection;
            // A 30-second SQLite busy timeout makes the app's read wait for the lock instead of
            // failing at once.
            database.GetConnection().BusyTimeout = TimeSpan.FromSeconds(30);
            using (var writer = new SQLite.SQLiteConnection(database.DatabasePath))
            {
                // The exclusive transaction on a second connection holds the database, so row 0's
                // details can't load before back leaves the screen.
                writer.Execute("begin exclusive");
                _session.Run("row 0", "back");
                // The rollback releases the lock and the stalled read goes on, with its screen
                // already closed.
                writer.Execute("rollback");
            }
            _session.Phone.Timeout = TimeSpan.FromSeconds(30);

            // The late load must finish without errors and leave the list shown.
            Assert.True(_session.Phone.WaitIdle());
            Assert.Empty(_session.Phone.Errors);
            Assert.Contains("lv_Contacts (8 rows", _session.Phone.Screen());
        }

        [Fact]
        public void J35_RowsHandTheirValueToTheDeviceAndLongPressCopiesIt()
        {
            OpenContacts();
            // Row 7's four value rows and row 0's third each send one intent, recorded in tap
            // order.
            _session.Run("row 7", "tap lblInfo 0", "tap lblInfo 1", "tap lblInfo 2", "tap lblInfo 3");
            _session.Run("back", "row 0", "tap lblInfo 2");

            // Address becomes a geo query with URL-encoded text, phones DIAL, the web site VIEW,
            // the mail SENDTO.
            Assert.Equal(new[]
            {
                "android.intent.action.VIEW geo:0,0?q=Corso%20Buenos%20Aires%2020%2C%20Milano%20-%2020124%20%28MI%29",
                "android.intent.action.DIAL tel:+39 02 5550202",
                "android.intent.action.DIAL tel:+39 02 5550203",
                "android.intent.action.VIEW https://verdi.example.com",
                "android.intent.action.SENDTO mailto:anna.bianchi@example.com",
            }, _session.Phone.Intents);

            // A long press opens a dialog titled with the row's value.
            var screen = _session.Run("longpress lblInfo 1");
            Assert.Contains("-- dialog \"+39 333 1234567\" --", screen);
            // Picking the first option copies the value and toasts it; a long press on the content
            // copies the contact's name.
            _session.Run("pick 0");
            _session.Run("longpress lyDetailsContent", "pick 0");
            Assert.Equal(new[] { "+39 333 1234567", "Bianchi Anna" }, _session.Phone.Toasts.TakeLast(2));
        }

        [Fact]
        public void J36_CreateSendsTheContactWithAddressesAndLinkedContactToTheServer()
        {
            OpenContacts();
            // The addButton index picks the kind of entry: 0 an address, 6 and 2 the web and phone
            // values, 7 a linked contact, whose description and favourite are set at index 2.
            _session.Run("tap btnAddContact", "type edtContactName Giovanni", "type edtContactLastname Gallo", "tap rbMale",
                "tap addButton 0", "type etStreet Via Po 3", "type etCity Torino", "tap etDescription", "menu Casa",
                "tap addButton 6", "type edtValue www.gallo.example",
                "tap addButton 2", "type edtValue +39 320 0000001",
                "tap addButton 7", "pick 1", "tap dialog_ok_Btn", "tap edtDescription 2", "menu Coniuge", "tap imgFavourite 2",
                "type edtNotes Nuovo cliente");
            var screen = _session.Run("menu menu_save");

            Assert.Contains("lv_Contacts (9 rows", screen);
            Assert.Contains("lbl_header \"G\"", screen);
            lock (_session.Server.Store)
            {
                var saved = _session.Server.Store.Contacts.Single(c => c.Cognome == "Gallo");
                // rbMale gives Sesso "M"; PersonaFisica comes back as "1".
                Assert.Equal(("Giovanni", "M", "1", "Nuovo cliente"), (saved.Nome, saved.Sesso, saved.PersonaFisica, saved.Note));
                Assert.Equal(("Casa", "Via Po 3", "Torino"), (saved.ListaRecapiti.Single().Descrizione, saved.ListaRecapiti.Single().Indirizzo, saved.ListaRecapiti.Single().Citta));
                // The phones are sorted as type letter plus number, so their stored order doesn't
                // matter.
                Assert.Equal(new[] { "C +39 320 0000001", "W www.gallo.example" }, saved.ListaTelefoni.Select(t => t.TipoRecapito2 + " " + t.Telefono).OrderBy(t => t));
                var link = saved.ListaAnagraficheCollegate.Single();
                // The linked contact 101 carries the chosen description and is also the favourite
                // contact.
                Assert.Equal((101, "Coniuge", 101), (link.IdAnagrafica, link.DescrizioneLink, saved.AnagraficaPreferenziale));
            }
        }

        [Fact]
        public void J36_ANewContactIsSentAsAnAdd_AndIsThenInStepWithTheServer()
        {
            OpenContacts();

            // Saving a contact with only a surname.
            _session.Run("tap btnAddContact", "type edtContactLastname Gallo", "menu menu_save");

            // Sent as an update, the new row would stay Created.
            Assert.Equal(Domain.SyncState.Synced, RepoManager.ContactRepo.FindAsync(c => c.LastName == "Gallo").GetAwaiter().GetResult().State);
        }

        [Fact]
        public void J36_WithoutTheInsertPermission_TheEditorDoesNotOpen()
        {
            // The first user's contact flags keep Access and Read only.
            OpenContacts(store => store.Users[0].ContactsFlags = (int)(Domain.Permission.Access | Domain.Permission.Read));

            var screen = _session.Run("tap btnAddContact");

            Assert.DoesNotContain("edtContactName", screen);
            // The editor never opens and the permission toast is shown.
            Assert.Equal(S(Resource.String.PermissionNotAllowed), _session.Phone.Toasts.Last());
        }

        [Fact]
        public void J36_WithNeitherNameNorSurname_TheEditorRefusesToSave()
        {
            OpenContacts();

            var screen = _session.Run("tap btnAddContact", "menu menu_save");

            Assert.Contains(S(Resource.String.contact_name_empty), screen);
            // Dismissing the message leaves the editor open.
            _session.Run("button positive");
            Assert.Contains("edtContactName", _session.Phone.Screen());
            // Nothing reached the server: the count stays at eight.
            lock (_session.Server.Store)
                Assert.Equal(8, _session.Server.Store.Contacts.Count);
        }

        [Fact]
        public void J36_WithoutSurname_TheContactIsSavedAndIndexedUnderItsName()
        {
            OpenContacts();

            var screen = _session.Run("tap btnAddContact", "type edtContactName Giovanni", "menu menu_save");

            Assert.Contains("lv_Contacts (9 rows", screen);
            // With only a name, the contact is listed under G.
            Assert.Equal("G", screen.Split('\n').First(l => l.Contains("lbl_header")).Split('"')[1]);
            // The section index must start "G,B,": the new contact's letter comes ahead of B, the
            // first letter of the original list.
            Assert.StartsWith("G,B,", Sections());
            lock (_session.Server.Store)
                Assert.Contains(_session.Server.Store.Contacts, c => c.Nome == "Giovanni" && string.IsNullOrEmpty(c.Cognome));
        }

        [Fact]
        public void J36_WithTheServerUnreachable_TheContactStaysOnTheDeviceAndTheUserIsTold()
        {
            OpenContacts();
            // With the server gone, the save can't be sent.
            _session.Server.Dispose();
            var screen = _session.Run("tap btnAddContact", "type edtContactLastname Gallo", "menu menu_save");

            // The user is told by toast, yet the contact is listed on the device and not stored on
            // the server.
            Assert.Equal(S(Resource.String.instantsync_error_message), _session.Phone.Toasts.Last());
            Assert.Contains("lv_Contacts (9 rows", screen);
            Assert.Contains("txt_l_n \"Gallo\"", screen);
            lock (_session.Server.Store)
                Assert.DoesNotContain(_session.Server.Store.Contacts, c => c.Cognome == "Gallo");
        }

        [Fact]
        public void J37_EditSendsTheChangesToTheServerAndReloadsTheDetails()
        {
            OpenContacts();
            _session.Run("row 4", "menu menu_details_edit");
            // The editor opens filled with the current surname.
            Assert.Contains("edtContactLastname \"Ferrari\"", _session.Phone.Screen());

            var screen = _session.Run("type edtContactLastname Galli", "type edtNotes Cambio cognome", "menu menu_save");

            // Saving reloads the details, and the list row shows the new surname.
            Assert.Contains("lblDetailsContactName \"Galli Marco\"", screen);
            Assert.Contains("lblText \"Cambio cognome\"", screen);
            Assert.Contains("txt_l_n \"Galli\"", screen);
            lock (_session.Server.Store)
            {
                var saved = _session.Server.Store.Contacts.Single(c => c.Id == 103);
                Assert.Equal(("Marco", "Galli", "Cambio cognome"), (saved.Nome, saved.Cognome, saved.Note));
                // The edit leaves the two phones on the server untouched.
                Assert.Equal(2, saved.ListaTelefoni.Count);
            }
        }

        [Fact]
        public void J37_AContactRenamedWhileSearching_KeepsItsPlaceOnceTheSearchIsCleared()
        {
            OpenContacts();
            // The contact is renamed while the search is active, then the toolbar's nav returns to
            // the searched list.
            _session.Run("search Ferr", "row 0", "menu menu_details_edit", "type edtContactLastname Alberti", "menu menu_save", "nav icToolbar");

            var screen = _session.Run("search ");

            // The new surname sorts ahead of every other contact, so after the search is cleared
            // it must be row 0.
            Assert.Equal(0, JobsCasesTests.RowOf(screen, "Alberti"));
        }

        [Fact]
        public void J37_AfterAnEdit_TheLinkedContactStaysThroughARefresh()
        {
            OpenContacts();
            // Saving unchanged and syncing must not lose the linked contact.
            _session.Run("row 0", "menu menu_details_edit", "menu menu_save", "nav icToolbar", "refresh");

            Assert.Contains("lblInfo \"Bianchi Paolo\"", _session.Run("row 0"));
        }

        [Fact]
        public void J37_AContactTheServerMarksReadOnly_CannotBeEdited()
        {
            OpenContacts();

            var screen = _session.Run("row 6", "menu menu_details_edit");

            Assert.DoesNotContain("edtContactName", screen);
            // The menu toast refuses the edit and the editor never opens.
            Assert.Equal(S(Resource.String.menu_no_censorship), _session.Phone.Toasts.Last());
        }
    }
}
