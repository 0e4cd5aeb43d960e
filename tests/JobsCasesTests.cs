/*
 * Works the cases section through screen commands, checking the returned screen text and the
 * server store. Tests that need extra server data assign _started with a change callback before
 * login; the rest get a default session from _session on first use, and Dispose ends whichever one
 * exists. RowOf turns a quoted text on the screen into the list row index that commands such as
 * "row lvCaseReferents N" take, and the contacts tests reuse it. AddCases gives the server more
 * cases than one page, so paging can be exercised.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using CommonDroid.Activities;
using CommonDroid.Source.Activities;
using Core.Repository;
using Domain;
using Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J44–J52: the cases section on the device against the replacement server, as a user works it.
    /// </summary>
    public class JobsCasesTests : IDisposable
    {
        /// <summary>
        /// Stays null until a test assigns it or reads _session; Dispose skips it when null.
        /// </summary>
        private AppSession _started;

        private AppSession _session => _started ??= new AppSession();

        public void Dispose() => _started?.Dispose();

        /// <summary>
        /// Opens the cases section from the navigation drawer and returns the screen shown.
        /// </summary>
        private string OpenCases() => _session.Run("nav", "menu nav_cases");

        /// <summary>
        /// The position of the list row that shows the text, read from the screen.
        /// </summary>
        internal static int RowOf(string screen, string text)
        {
            // Keeps the screen text up to the first quoted occurrence of the text; if it is
            // absent, IndexOf gives -1 and Substring throws.
            var before = screen.Substring(0, screen.IndexOf('"' + text + '"', StringComparison.Ordinal));
            // The last "- row N" marker before that point is the row holding the text, e.g. "- row
            // 2" then "\"Udienza\"" gives 2; Last throws if no marker comes first.
            return int.Parse(Regex.Matches(before, @"- row (\d+)").Last().Groups[1].Value);
        }

        /// <summary>
        /// 55 cases named "Pratica N", more than a page.
        /// </summary>
        private static void AddCases(Store store)
        {
            // Ids 1001 to 1055 inclusive give 55 cases, five more than the page of 50 read below.
            for (var id = 1001; id <= 1055; id++)
                store.Cases.Add(new FolderDto { Id = id, Nome = "Pratica " + id, Responsabile = "AVV", DataInizio = DateTime.Today, DataModifica = store.Now });
        }

        [Fact]
        public void J44_CasesListShowsTheStoredCasesThenPagesFromTheServer()
        {
            // Assigning _started keeps the session under Dispose.
            var session = _started = new AppSession(change: AddCases);
            // Reads the first page of 50 from the device's repository to compare it with what the
            // list shows.
            var stored = RepoManager.FolderRepo.GetPageAsync(0, 50).GetAwaiter().GetResult();

            var screen = session.Run("nav", "menu nav_cases");
            // The list's row count must equal the stored page, and every stored name must be on
            // screen.
            Assert.Contains($"ListView lv_cases ({stored.Count} rows", screen);
            foreach (var folder in stored)
                Assert.Contains($"first_line \"{folder.Name}\"", screen);

            // A search brings one page of 50 rows.
            Assert.Contains("ListView lv_cases (50 rows", session.Run("search Pratica"));
            // After row 49, the last of that page, is reached and back is pressed, the list holds
            // all 55.
            Assert.Contains("ListView lv_cases (55 rows", session.Run("row lv_cases 49", "back"));
        }

        [Fact]
        public void J44_APageTheServerCantGive_DoesNotCloseTheApp()
        {
            var session = _started = new AppSession(change: AddCases);
            session.Run("nav", "menu nav_cases", "search Pratica");
            // With the server gone, the next page request cannot be answered.
            session.Server.Dispose();

            var screen = session.Run("row lv_cases 49");

            // The network-required text is read from the app's resources; the app shows it and
            // keeps running.
            Assert.Contains(session.Phone.Activity.GetString(CommonDroid.Resource.String.networkRequired), screen);
        }

        [Fact]
        public void J45_SearchAsksTheServerForMatchingCases()
        {
            OpenCases();

            var screen = _session.Run("search Ricci");

            // The search gives exactly one matching case.
            Assert.Contains("ListView lv_cases (1 rows", screen);
            Assert.Contains("first_line \"Ricci - Recupero crediti\"", screen);
        }

        [Fact]
        public void J45_SearchWithoutMatchShowsTheEmptyList()
        {
            OpenCases();

            var screen = _session.Run("search nessuna");

            // With no match, the list view is gone and the empty-content view is shown.
            Assert.DoesNotContain("lv_cases", screen);
            Assert.Contains("SwipeRefreshLayout vs_empty_content", screen);
        }

        [Fact]
        public void J46_FiltersByResourceOnDrawerClose()
        {
            OpenCases();
            _session.Run("menu menu_filter", "tap btResources");

            // Each row tap toggles one resource; afterwards the one coded AVV is unticked and the
            // one coded ANN ticked.
            var dialog = _session.Run("row 0", "row 1", "row 2");
            Assert.Contains("cb_text [ ] \"(AVV)  Mario Rossi\"", dialog);
            Assert.Contains("cb_text [x] \"(ANN)  Anna Neri\"", dialog);
            // OK closes the dialog and back closes the drawer, which applies the filter: one case
            // whose responsible is ANN.
            var screen = _session.Run("tap dialog_ok_Btn", "back");

            Assert.Contains("ListView lv_cases (1 rows", screen);
            Assert.Contains("lbl_responsible \"ANN\"", screen);
        }

        [Fact]
        public void J47_DetailsShowGeneralAndJudicialTabs()
        {
            OpenCases();

            var general = _session.Run("row 0");
            Assert.Contains("Toolbar toolbar \"Bianchi c. Verdi S.p.A.\"", general);
            Assert.Contains("lblInfo \"P-1402\"", general);
            Assert.Contains("lblText \"Prima udienza fissata\"", general);

            // The judicial tab lists its own layout and fields.
            var judicial = _session.Run("menu nav_judicial");
            Assert.Contains("LinearLayout lyCaseDetailsJudicial", judicial);
            Assert.Contains("lblInfo \"Dott. Galli\"", judicial);
            Assert.Contains("lblInfo \"Sez. X civile\"", judicial);
            // The regex requires the TRIBUNALE label to be followed, after whitespace, by its
            // value on the next TextView line.
            Assert.Matches("lblDescription \"TRIBUNALE\"\\s+TextView lblInfo \"Milano\"", judicial);
        }

        [Fact]
        public void J48_ReferenceOpensTheContact()
        {
            OpenCases();
            var references = _session.Run("row 0", "menu nav_references");
            Assert.Contains("lblContactRole \"Convenuto - Controparte\"", references);
            Assert.Contains("lblContactName \"Luca Bianchi\"", references);

            // Tapping the first reference opens the contact's own screen.
            var contact = _session.Run("row lvCaseReferents 0");

            Assert.Contains("Toolbar icToolbar \"Bianchi Anna\"", contact);
            Assert.Contains("lblText \"Cliente dal 2019\"", contact);
            // Back closes the contact screen.
            Assert.DoesNotContain("icToolbar", _session.Run("back"));
        }

        [Fact]
        public void J48_ResourceReferenceOpensNothing()
        {
            OpenCases();
            var references = _session.Run("row 0", "menu nav_references");

            // RowOf locates the resource's row, whose position isn't fixed; tapping it stays on
            // the four-row references list.
            var screen = _session.Run("row lvCaseReferents " + RowOf(references, "Mario Rossi"));

            Assert.DoesNotContain("icToolbar", screen);
            Assert.Contains("ListView lvCaseReferents (4 rows", screen);
        }

        [Fact]
        public void J49_ActivitiesFilteredByCategoryOpenAnAppointment()
        {
            OpenCases();
            _session.Run("row 0", "menu nav_activities", "tap btnFiltersToggle");
            // Submitting with no category chosen lists all three activities.
            Assert.Contains("ListView lv_appointments (3 rows", _session.Run("tap btnSubmit"));

            var categories = _session.Run("tap btnFiltersToggle", "tap dbCategories");
            // The category row is found by its shown name before picking, and the filter then
            // leaves two activities.
            var screen = _session.Run("pick " + RowOf(categories, "Udienza"), "tap btnSubmit");
            Assert.Contains("ListView lv_appointments (2 rows", screen);

            // The first filtered activity opens as an appointment.
            var appointment = _session.Run("row lv_appointments 0");
            Assert.Contains("Toolbar tb_appointments_view \"Udienza Bianchi c. Verdi\"", appointment);
        }

        [Fact]
        public void J49_CategorySearchMatchesTheShownNames()
        {
            OpenCases();
            _session.Run("row 0", "menu nav_activities", "tap btnFiltersToggle", "tap dbCategories");

            var screen = _session.Run("search Udienza");

            // The chooser's search matches the names as shown, leaving one row.
            Assert.Contains("ListView listView (1 rows", screen);
            Assert.Contains("\"Udienza\"", screen);
        }

        [Fact]
        public void J50_DocumentsTabShowsOnlyTheCaseDocuments()
        {
            OpenCases();

            var screen = _session.Run("row 0", "menu nav_documents");

            // The case's documents tab lists three files and leaves out documents not linked to
            // the case.
            Assert.Contains("ListView lvMembers_list (3 rows", screen);
            Assert.DoesNotContain("Lettera a Verdi.txt", screen);
            // The general documents section, opened from the drawer, lists six.
            Assert.Contains("ListView lvMembers_list (6 rows", _session.Run("back", "nav", "menu nav_documents"));
        }

        [Fact]
        public void J51_EditedNotesGoToTheServer()
        {
            OpenCases();
            _session.Run("row 1", "menu menu_edit");

            // Saving returns to the details, which show the new note.
            var screen = _session.Run("type edt_notes Nuova nota", "menu menu_save");

            Assert.Contains("lblText \"Nuova nota\"", screen);
            // The note reaches the server on the case with id 78.
            lock (_session.Server.Store)
                Assert.Equal("Nuova nota", _session.Server.Store.Cases.Single(c => c.Id == 78).Note);
        }

        [Fact]
        public void J51_ReadOnlyCasesRefuseTheEditAndHideJudicialData()
        {
            var session = _started = new AppSession(change: store =>
            {
                var user = store.Users.Single(u => u.Username == "Avvocato");
                // Cases get Access and Read only, and judicial data access is switched off.
                user.CasesFlags = (int)(Permission.Access | Permission.Read);
                user.JudicialDataAccess = false;
            });

            var details = session.Run("nav", "menu nav_cases", "row 0");
            // Without judicial access the tab is not offered in the menu.
            Assert.DoesNotContain("nav_judicial", details);

            var screen = session.Run("menu menu_edit");
            Assert.Contains("toast \"Operazione non consentita\"", screen);
            // Editing is refused with a toast and the notes field never appears.
            Assert.DoesNotContain("edt_notes", screen);
        }

        [Fact]
        public void J52_AppointmentsCaseOpensInItsOwnScreen()
        {
            // "screen" returns the current agenda without acting, so RowOf can find the row.
            var agenda = _session.Run("screen");
            var details = _session.Run("row " + RowOf(agenda, "Riunione con Verdi S.p.A."));
            Assert.Contains("lblInfo \"Verdi S.p.A. - Contratti\"", details);

            // The lblInfo at index 6 in the details holds the case, and tapping it opens the case
            // activity.
            var screen = _session.Run("tap lblInfo 6");
            Assert.IsType<CaseContainerActivity>(_session.Phone.Activity);
            Assert.Contains("Toolbar toolbar \"Verdi S.p.A. - Contratti\"", screen);

            var contact = _session.Run("menu nav_references", "row lvCaseReferents 0");
            // The expected toolbar title ends with a space.
            Assert.Contains("Toolbar icToolbar \"Verdi S.p.A. \"", contact);

            // Going up from the contact and then from the case returns to the main activity.
            _session.Run("nav icToolbar", "nav toolbar");
            Assert.IsType<MainActivity>(_session.Phone.Activity);
        }

        [Fact]
        public void J52_EditInTheCaseScreenSavesTheNotes()
        {
            // The case is reached from the appointment details and edited from its own screen.
            _session.Run("tap Riunione con Verdi S.p.A.", "tap lblInfo 6", "menu menu_edit");

            var screen = _session.Run("type edt_notes Nota dal caso", "menu menu_save");

            Assert.Contains("lblText \"Nota dal caso\"", screen);
            // The note is stored on the server case 78, the same case as in J51.
            lock (_session.Server.Store)
                Assert.Equal("Nota dal caso", _session.Server.Store.Cases.Single(c => c.Id == 78).Note);
        }
    }
}
