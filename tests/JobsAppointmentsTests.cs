/*
 * Drives the agenda through text commands sent to a device session, then checks the screen text it
 * returns, the filter state in AppointmentsFilterManager.Current and the server's in-memory store.
 * A test that needs changed server data assigns _sessionOrNull, with a change callback applied
 * before login, before anything reads _session; every other test gets a default session built on
 * first use. Server reads lock the store object, and ServerAppointment runs the projection inside
 * that lock. DayCell reads the calendar straight from the view tree, because the screen text does
 * not show cell backgrounds.
 */
using System;
using System.Linq;
using Android.Views;
using Android.Widget;
using Core;
using Core.Utils;
using Domain;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J19–J31: the agenda, its calendar and filters, an appointment's details, editor, documents
    /// and costs, done on the device against the replacement server as the user Avvocato.
    /// </summary>
    public class JobsAppointmentsTests : IDisposable
    {
        /// <summary>
        /// Stays null until the first read of _session or until a test assigns its own session;
        /// Dispose relies on the null to skip tests that never started one.
        /// </summary>
        private AppSession _sessionOrNull;

        /// <summary>
        /// The ??= builds the default session once and hands the same one to every later read in
        /// the test.
        /// </summary>
        private AppSession _session => _sessionOrNull ??= new AppSession();

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so each session
        /// lives for one test only.
        /// </summary>
        public void Dispose() => _sessionOrNull?.Dispose();

        /// <summary>
        /// Returns the screen text left after the last command; tests search it for view ids and
        /// quoted texts, or split it on '\n' to compare rows by position.
        /// </summary>
        private string Run(params string[] commands) => _session.Run(commands);

        /// <summary>
        /// The read delegate runs inside the lock, so tests project what they need (a tuple, a
        /// sorted array) instead of carrying the live object out of the lock.
        /// </summary>
        private T ServerAppointment<T>(int id, Func<Server.AppointmentDto, T> read)
        {
            // FirstOrDefault passes null to read when no appointment has the id, which J26 uses to
            // prove a delete.
            lock (_session.Server.Store)
                return read(_session.Server.Store.Appointments.FirstOrDefault(a => a.Id == id));
        }

        /// <summary>The day cells of the month shown in the filter drawer's calendar, by day number.</summary>
        private TextView DayCell(int day)
        {
            // The month grid is taken as the second child of the scroll_calendar container; every
            // child of the grid is cast to TextView.
            var grid = (ViewGroup)((ViewGroup)_session.Phone.Find("scroll_calendar")).GetChildAt(1);
            // Several cells can carry the same number, so only one that has a background set is
            // accepted; First throws if none matches.
            return Enumerable.Range(0, grid.ChildCount).Select(i => (TextView)grid.GetChildAt(i))
                .First(t => t.Text == day.ToString() && t.Background != null);
        }

        [Fact]
        public void J19_AgendaListsTheWeekGroupedByDay()
        {
            // With no command run, Screen returns the agenda as it first opens after login.
            var screen = _session.Phone.Screen();

            // The expected header is built with the DateToString extension, so it tracks that
            // format instead of a fixed date string.
            Assert.Contains($"lbl_header \"{DateTime.Today.AddDays(1).DateToString()}\"", screen);
            Assert.Contains("first_line \"Riunione con Verdi S.p.A.\"", screen);
            Assert.Contains("first_line \"Udienza di appello Esposito\"", screen);
            // Hearings and ordinary appointments carry different icons, and both must appear in
            // the default view.
            Assert.Contains("image=hearing", screen);
            Assert.Contains("image=appointment", screen);
            // Both are left out by default: one appears once the from-date moves back a day (J21,
            // J26), the other once it is noticed from today (J22).
            Assert.DoesNotContain("Sopralluogo a Monza", screen);
            Assert.DoesNotContain("Studio pratica Ricci", screen);
        }

        [Fact]
        public void J19_AHearingEndsAfterItsWholeLength()
        {
            // Opening the drawer, picking today and closing it reloads the list; the text is split
            // into lines so each row can be located by position.
            var lines = Run("menu menuAction_filter", "tap text_view_today", "drawer close end").Split('\n');
            var row = Array.FindIndex(lines, l => l.Contains("first_line \"Udienza Bianchi c. Verdi\""));

            // The from label sits two lines above the row's first_line and the to label one line
            // above; if the row is missing, FindIndex gives -1 and the indexing throws.
            Assert.Contains("list_item_agenda_time_from \"09:30\"", lines[row - 2]);
            Assert.Contains("list_item_agenda_time_to \"11:00\"", lines[row - 1]);
        }

        [Fact]
        public void J19_OnlyACancelledAppointmentIsGrey()
        {
            // Replacing the session before any use means the lazy default is never built;
            // appointment 900 gets Tipo "AN" before login.
            _sessionOrNull = new AppSession(change: store => store.Appointments.Single(a => a.Id == 900).Tipo = "AN");

            Run("menu menuAction_filter", "tap text_view_today", "tap chk_enable_appointments", "drawer close end");

            // Find returns a first_line view, whose default text colour must be plain black, not
            // grey.
            Assert.Equal((int)Android.Graphics.Color.Black, ((TextView)_session.Phone.Find("first_line")).TextColors.DefaultColor);
        }

        [Fact]
        public void J20_CalendarMarksBusyDaysAndItsArrowsDaysAndTodayReloadTheList()
        {
            Run("menu menuAction_filter");
            // On opening, today is both the selected day and a day with an event, so its cell
            // shows the combined background.
            Assert.Equal("Calendar_event_and_clicked_day_background", DayCell(DateTime.Today.Day).Background.ToString());

            // The right arrow moves From one month ahead; AddMonths clamps the day, e.g. 31
            // January gives the last day of February.
            Run("tap right");
            Assert.Equal(DateTime.Today.AddMonths(1), AppointmentsFilterManager.Current.From);
            // left returns to the current month, then tapping the cell labelled 10 sets From to
            // day 10 of that month.
            Run("tap left", "tap 10");
            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 10), AppointmentsFilterManager.Current.From);
            // Removing "event_and_" lets the check pass whether or not day 10 has an event; the
            // cell must show as clicked either way.
            Assert.Equal("Calendar_clicked_day_background", DayCell(10).Background.ToString().Replace("event_and_", ""));

            // text_view_today sets From back to today and reloads, so today's hearing must be
            // listed again.
            var screen = Run("tap text_view_today");
            Assert.Equal(DateTime.Today, AppointmentsFilterManager.Current.From);
            Assert.Contains("first_line \"Udienza Bianchi c. Verdi\"", screen);
        }

        [Fact]
        public void J21_FiltersApplyWhenTheDrawerCloses()
        {
            // The tap alone changes nothing; closing the drawer applies the filter, and the
            // returned screen is the reloaded list.
            var screen = Run("menu menuAction_filter", "tap chk_enable_hearings", "drawer close end");
            Assert.DoesNotContain("image=hearing", screen);
            Assert.Contains("Riunione con Verdi S.p.A.", screen);

            // The second tap on chk_enable_hearings turns hearings back on before the date filter
            // is switched on; the from-date picker opens on today.
            screen = Run("menu menuAction_filter", "tap chk_enable_hearings", "tap chk_enable_date_filter", "tap btn_from_date");
            Assert.Contains($"date picker {DateTime.Today:yyyy-MM-dd}", screen);
            // Moving From back one day brings the past entry into the list, and hearings show
            // again.
            screen = Run($"date {DateTime.Today.AddDays(-1):yyyy-MM-dd}", "drawer close end");
            Assert.Contains("Studio pratica Ricci", screen);
            Assert.Contains("image=hearing", screen);

            // The fourth category is (TE) Telefonata.
            screen = Run("menu menuAction_filter", "tap ly_all_categories", "row 3", "tap dialog_ok_Btn", "drawer close end");
            // With that single category picked and the date filter still on, entries of other
            // categories, including the past one, drop out.
            Assert.Contains("Telefonata Ferrari", screen);
            Assert.DoesNotContain("Studio pratica Ricci", screen);
        }

        [Fact]
        public void J21_OnlyOwnHearingsHidesTheHearingsOfOthers()
        {
            // A link with IdRisorsa 12 is added to appointment 908 before login, so the hearing is
            // listed with a resource code in parentheses.
            _sessionOrNull = new AppSession(change: store =>
                store.Appointments.Single(a => a.Id == 908).ListaInAgendaDi.Add(new Server.LinkAppointmentDto { IdAttivita = 908, IdRisorsa = 12 }));
            Assert.Contains("(ANN) Udienza Ricci", _session.Phone.Screen());

            // Ticking chk_only_own_hearing and closing the drawer must hide that hearing while
            // keeping the user's own.
            var screen = Run("menu menuAction_filter", "tap chk_only_own_hearing", "drawer close end");

            Assert.DoesNotContain("Udienza Ricci", screen);
            Assert.Contains("Udienza di appello Esposito", screen);
        }

        [Fact]
        public void J21_ChoosingAResourceNotSyncedOffersTheSettings()
        {
            // The fourth resource is (ANN) Anna Neri, whose agenda this device does not sync.
            var screen = Run("menu menuAction_filter", "tap ly_resources", "row 3", "tap dialog_ok_Btn");
            // Instead of being applied, the choice of a resource the device doesn't sync raises a
            // confirmation dialog.
            Assert.Contains("-- dialog \"Configurare le risorse?\" --", screen);
            // While the dialog is open, the filter still holds its earlier resources, 12 and 15.
            Assert.Equal(new[] { 12, 15 }, AppointmentsFilterManager.Current.ReadResource());

            // Accepting the dialog leaves the agenda for the settings activity.
            Run("button positive");
            Assert.IsType<CommonDroid.Activities.SettingsActivity>(_session.Phone.Activity);
        }

        [Fact]
        public void J22_SearchNarrowsTheList()
        {
            // The search command enters the query in the list's search box; only rows whose text
            // matches stay.
            var screen = Run("search Telefonata");

            Assert.Contains("Telefonata Ferrari", screen);
            Assert.DoesNotContain("Riunione con Verdi S.p.A.", screen);
        }

        [Fact]
        public void J22_ASpanningAppointmentLeftOutBySearchAtAReloadComesBackWhenTheSearchIsCleared()
        {
            // The call and the site visit are noticed from today, so each shows on every day up to its own.
            _sessionOrNull = new AppSession(change: store =>
            {
                foreach (var appointment in store.Appointments.Where(a => a.Id == 902 || a.Id == 910))
                    appointment.DataPreavviso = DateTime.Today;
            });

            // The search hides the site visit, and a today-filter reload then runs while the
            // search is still active.
            Run("search Telefonata", "menu menuAction_filter", "tap text_view_today", "drawer close end");
            // search with no text clears the query; the entry left out at that reload must come
            // back.
            var screen = Run("search");

            Assert.Contains("Sopralluogo a Monza", screen);
        }

        [Fact]
        public void J23_DetailsShowTheAppointment()
        {
            // Tapping a row by its visible title opens the details screen.
            var screen = Run("tap Riunione con Verdi S.p.A.");

            Assert.Contains("Toolbar tb_appointments_view \"Riunione con Verdi S.p.A.\"", screen);
            Assert.Contains("lblInfo \"Verdi S.p.A. - Contratti\"", screen);
            Assert.Contains("lblInfo \"(RI) Riunione\"", screen);
            Assert.Contains("lblInfo \"Ferrari Marco\"", screen);
        }

        [Fact]
        public void J23_SomeoneElsesReservedAppointmentShowsNoDetails()
        {
            _sessionOrNull = new AppSession(change: store =>
            {
                // With another responsible and the reserved flag set, the row is listed under the
                // text "Riservato", which is what the next tap targets.
                var call = store.Appointments.Single(a => a.Id == 902);
                (call.Responsabile, call.Riservato) = ("SEG", 1);
            });

            var screen = Run("tap Riservato");

            // The failure view takes the place of the details: there is no delete action and no
            // phone number of the linked contact.
            Assert.Contains("TextView rl_appointment_state_failure \"Appuntamento riservato\"", screen);
            Assert.DoesNotContain("action_view_appointment_delete", screen);
            Assert.DoesNotContain("+39 02 5550202", screen);
        }

        [Fact]
        public void J24_CreatedAppointmentReachesTheServerAndComesBackInTheNextSync()
        {
            var day = DateTime.Today.AddDays(1);
            // Choosers take their option by zero-based index: pick 0 is the first entry and pick 1
            // the second.
            Run("tap btnAddAppointment", "type edtDescription Nuovo incontro", "tap rbTypeAppointment",
                "tap btnStartDate", $"date {day:yyyy-MM-dd}", "tap btnEndDate", $"date {day:yyyy-MM-dd}",
                "tap btnFolder", "pick 0", "tap btnCategory", "pick 1", "tap btnContact", "pick 0", "tap btnLocal", "pick 0",
                "menu menu_item_save_appointment");

            lock (_session.Server.Store)
            {
                var created = _session.Server.Store.Appointments.Single(a => a.DescrizioneAgenda == "Nuovo incontro");
                // Responsabile is never picked in the flow, so "AVV" comes from the editor's own
                // default; DataAgenda is compared without its time part.
                Assert.Equal(("AA", 77, "AVV", day), (created.Tipo, created.IdPratica, created.Responsabile, created.DataAgenda.Date));
                Assert.Equal(("RI", 100, "TRIB"), (created.Categoria, created.IdAnagrafica, created.Luogo));
            }
            // The row must appear exactly once after the refresh, so the server's copy arriving in
            // the sync doesn't duplicate the local one.
            Assert.Single(Run("refresh").Split('\n'), line => line.Contains("first_line \"Nuovo incontro\""));
        }

        [Fact]
        public void J24_J25_WithAColleagueChosen_TheAppointmentStaysInTheOwnAgenda()
        {
            var day = DateTime.Today.AddDays(1);
            // btnAvaliableby opens a list dialog; row 0 ticks its first entry and dialog_ok_Btn
            // confirms before saving.
            var screen = Run("tap btnAddAppointment", "type edtDescription Incontro Colombo", "tap rbTypeAppointment",
                "tap btnStartDate", $"date {day:yyyy-MM-dd}", "tap btnEndDate", $"date {day:yyyy-MM-dd}",
                "tap btnAvaliableby", "row 0", "tap dialog_ok_Btn", "menu menu_item_save_appointment");
            Assert.Contains("first_line \"Incontro Colombo\"", screen);
            // The appointment stays in the own agenda both right after saving and after a sync.
            Assert.Contains("first_line \"Incontro Colombo\"", Run("refresh"));
            // ListaInAgendaDi must hold both resources; sorting the ids makes the check
            // independent of their stored order.
            lock (_session.Server.Store)
                Assert.Equal(new[] { 12, 13 }, _session.Server.Store.Appointments.Single(a => a.DescrizioneAgenda == "Incontro Colombo")
                    .ListaInAgendaDi.Select(l => l.IdRisorsa).OrderBy(id => id));

            // Rescheduling and only confirming the resource dialog, without ticking anything, must
            // not drop the own resource from an existing appointment.
            Run("tap Riunione con Verdi S.p.A.", "menu action_view_appointment_reschedule", "tap btnAvaliableby", "tap dialog_ok_Btn",
                "menu menu_item_save_appointment", "back");
            Assert.Contains("first_line \"Riunione con Verdi S.p.A.\"", Run("refresh"));
            Assert.Equal(new[] { 12, 15 }, ServerAppointment(901, a => a.ListaInAgendaDi.Select(l => l.IdRisorsa).OrderBy(id => id).ToArray()));
        }

        [Fact]
        public void J24_EditorRefusesAnAppointmentWithoutDescription()
        {
            // Saving straight away leaves the description empty.
            var screen = Run("tap btnAddAppointment", "menu menu_item_save_appointment");

            Assert.Contains("message \"Inserire la descrizione\"", screen);
            // Dismissing the message leaves the editor open with its toolbar.
            Assert.Contains("toolbar_appointmenteditor", Run("button positive"));
        }

        [Fact]
        public void J24_NoPermissionToCreateAnAppointment()
        {
            // The appointment flags keep Access, Read, Update and Delete and leave out every other
            // permission flag.
            _sessionOrNull = new AppSession(change: store => store.Users.Single(u => u.Username == "Avvocato").AppointmentsFlags =
                (int)(Permission.Access | Permission.Read | Permission.Update | Permission.Delete));

            var screen = Run("tap btnAddAppointment");

            // The tap is refused with a toast, and the editor never opens.
            Assert.Contains("toast \"Operazione non consentita\"", screen);
            Assert.DoesNotContain("toolbar_appointmenteditor", screen);
        }

        [Fact]
        public void J24_DatePickersOpenOnThePickedDay()
        {
            var day = DateTime.Today.AddDays(1);
            // Walks from tomorrow to the next 31st: if today is 30 March, tomorrow is already the
            // 31st and the loop doesn't run; if today is 30 April, it runs on to 31 May.
            while (day.Day != 31)
                day = day.AddDays(1);

            // Opening btnStartDate a second time must show the day just chosen, not today.
            var screen = Run("tap btnAddAppointment", "tap btnStartDate", $"date {day:yyyy-MM-dd}", "tap btnStartDate");

            Assert.Contains($"date picker {day:yyyy-MM-dd}", screen);
        }

        [Fact]
        public void J24_HoursMadeValidByAnEarlierStartCanBeSaved()
        {
            // Start 10:00 and end 09:00 put the end first; moving the start to 08:00 makes the
            // pair valid again before saving.
            Run("tap btnAddAppointment", "type edtDescription Nuovo incontro", "tap btnStartHour", "time 10:00",
                "tap btnEndHour", "time 09:00", "tap btnStartHour", "time 08:00", "menu menu_item_save_appointment");

            // A stored appointment shows the earlier invalid pair didn't block the save.
            lock (_session.Server.Store)
                Assert.Contains(_session.Server.Store.Appointments, a => a.DescrizioneAgenda == "Nuovo incontro");
        }

        [Fact]
        public void J25_RescheduleReachesTheServerAndMovesTheAppointmentInTheAgenda()
        {
            var day = DateTime.Today.AddDays(5);
            // Rescheduling opens the editor on the existing appointment; the description and both
            // dates are changed before saving.
            var screen = Run("tap Riunione con Verdi S.p.A.", "menu action_view_appointment_reschedule",
                "type edtDescription Riunione spostata", "tap btnStartDate", $"date {day:yyyy-MM-dd}",
                "tap btnEndDate", $"date {day:yyyy-MM-dd}", "menu menu_item_save_appointment");

            Assert.Contains("Toolbar tb_appointments_view \"Riunione spostata\"", screen);
            Assert.Contains($"lblInfo \"{day.DateToString()}\"", screen);
            // Both DataInizio and DataAgenda on the server move to the new day, compared as dates.
            Assert.Equal(("Riunione spostata", day, day), ServerAppointment(901, a => (a.DescrizioneAgenda, a.DataInizio.Date, a.DataAgenda.Date)));
            // Back on the agenda, a refresh must show a header for the new day.
            Assert.Contains($"lbl_header \"{day.DateToString()}\"", Run("back", "refresh"));
        }

        [Fact]
        public void J25_RescheduleKeepsAnotherUsersResponsible()
        {
            // Appointment 901 is given responsible "SEG" before login, so the agenda lists it with
            // that code in front.
            _sessionOrNull = new AppSession(change: store => store.Appointments.Single(a => a.Id == 901).Responsabile = "SEG");

            Run("tap (SEG) Riunione con Verdi S.p.A.", "menu action_view_appointment_reschedule");
            // The editor must show the other user's code, not the logged-in user's.
            Assert.Equal("SEG", ((CommonDroid.Views.ListChooserButtonView)_session.Phone.Find("btnResponsible")).Text);

            Run("menu menu_item_save_appointment");
            // Saving without touching the field keeps "SEG" on the server.
            Assert.Equal("SEG", ServerAppointment(901, a => a.Responsabile));
        }

        [Fact]
        public void J26_DeleteRemovesTheAppointmentOnTheServer()
        {
            var screen = Run("tap Riunione con Verdi S.p.A.", "menu action_view_appointment_delete");
            // Delete asks for confirmation before anything is removed.
            Assert.Contains("Vuoi eliminare l'appuntamento?", screen);

            screen = Run("button positive");
            Assert.DoesNotContain("Riunione con Verdi S.p.A.", screen);
            // ServerAppointment passes null when the id is gone, so the appointment was removed
            // from the server too.
            Assert.Null(ServerAppointment(901, a => a));
        }

        [Fact]
        public void J26_PastAppointmentCannotBeDeleted()
        {
            // The past appointment is listed only after From moves back one day.
            var screen = Run("menu menuAction_filter", "tap chk_enable_date_filter", "tap btn_from_date",
                $"date {DateTime.Today.AddDays(-1):yyyy-MM-dd}", "drawer close end", "tap Studio pratica Ricci",
                "menu action_view_appointment_delete");

            Assert.Contains("toast \"Non è possibile eliminare appuntamenti passati\"", screen);
            // The refusal leaves appointment 909 on the server.
            Assert.NotNull(ServerAppointment(909, a => a));
        }

        [Fact]
        public void J27_LinkedDocumentsOfTheAppointment()
        {
            // Today's hearing is reached through the today filter before its documents are opened.
            var screen = Run("menu menuAction_filter", "tap text_view_today", "drawer close end",
                "tap Udienza Bianchi c. Verdi", "menu action_view_appointment_documents");

            Assert.Contains("txt_fourth_line \"Atto di citazione.txt\"", screen);
            Assert.Contains("txt_fourth_line \"Memoria integrativa.txt\"", screen);
            // The toolbar's nav button closes the documents screen, so its id is gone from the
            // next screen.
            Assert.DoesNotContain("toolbar_actionbar", Run("nav toolbar_actionbar"));
        }

        [Fact]
        public void J28_CostsAreAddedEditedAndDeletedOnTheServer()
        {
            // The hours are typed with a comma as decimal mark.
            Run("tap Riunione con Verdi S.p.A.", "menu action_viewAppointment_timeSheet", "tap fabAddCost",
                "type edtDescription Telefonata cliente", "type edtHours 2,5", "tap btnSave");
            // "2,5" reaches the server as 2.5, so the field reads the comma as the decimal
            // separator.
            Assert.Equal(2.5m, ServerAppointment(901, a => a.ListaCosti.Single(c => c.Descrizione == "Telefonata cliente").Qta));

            // Tapping the new cost reopens it for editing.
            var screen = Run("tap Telefonata cliente", "type edtHours 3", "tap btnSave");
            Assert.Contains("lblHours \"3\"", screen);
            Assert.Equal(3m, ServerAppointment(901, a => a.ListaCosti.Single(c => c.Descrizione == "Telefonata cliente").Qta));

            screen = Run("tap Telefonata cliente", "tap btnDelete");
            Assert.DoesNotContain("Telefonata cliente", screen);
            // Only the appointment's earlier cost remains, so the delete removed just the added
            // one.
            Assert.Equal(new[] { "Riunione" }, ServerAppointment(901, a => a.ListaCosti.Select(c => c.Descrizione).ToArray()));
        }

        [Fact]
        public void J28_AnAbsenceHasNoCosts()
        {
            var day = DateTime.Today.AddDays(1);
            // An absence is created for tomorrow, synced back, opened and asked for its costs.
            var screen = Run("tap btnAddAppointment", "type edtDescription Ferie", "tap rbTypeAbsence",
                "tap btnStartDate", $"date {day:yyyy-MM-dd}", "tap btnEndDate", $"date {day:yyyy-MM-dd}",
                "menu menu_item_save_appointment", "refresh", "tap Ferie", "menu action_viewAppointment_timeSheet");

            // A toast refuses it, and the cost screen's toolbar never appears.
            Assert.Contains("toast \"Spese non disponibili per questo appuntamento\"", screen);
            Assert.DoesNotContain("toolbarCost", screen);
        }

        [Fact]
        public void J29_TheCaseOpensInItsOwnScreen()
        {
            // The case number shown in the details links to the case.
            var screen = Run("tap Riunione con Verdi S.p.A.", "tap 2025/021");

            Assert.IsType<CommonDroid.Source.Activities.CaseContainerActivity>(_session.Phone.Activity);
            Assert.Contains("Toolbar toolbar \"Verdi S.p.A. - Contratti\"", screen);
        }

        [Fact]
        public void J30_PhoneRowDials()
        {
            var screen = Run("tap Riunione con Verdi S.p.A.", "tap +39 02 5550202");

            // The phone row sends a DIAL intent carrying the number.
            Assert.Contains("intent android.intent.action.DIAL tel:+39 02 5550202", screen);
        }

        [Fact]
        public void J31_CostsNoticeIsShownOnceAfterTheCostMigration()
        {
            // Leaving the agenda for contacts first makes the later return a fresh entry to the
            // appointments section.
            Run("nav toolbar", "menu nav_contacts");
            // An app updated from a version without costs: synced before, costs not yet migrated.
            AppSettings.Instance.AppointmentCostsMigrationCompleted = false;
            // Saving writes the flag out, so the app sees the costs as not yet migrated.
            AppSettings.Instance.Save();

            // A sync, then a return to the agenda, must raise the notice.
            var screen = Run("refresh", "nav", "menu nav_appointments");
            Assert.Contains("-- dialog \"Da ora puoi registrare le spese degli appuntamenti\" --", screen);

            // Once accepted, another round trip through contacts must show no dialog at all.
            screen = Run("button positive", "nav", "menu nav_contacts", "nav", "menu nav_appointments");
            Assert.DoesNotContain("-- dialog", screen);
        }
    }
}
