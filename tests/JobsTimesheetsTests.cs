/*
 * Exercises the timesheet of a chosen day and the costs of an appointment in it. Through the cases
 * section, it also covers pull-to-refresh sync and the prompts shown when the replacement server
 * is down. Each test has its own logged-in session. Days are picked with the date chooser and a
 * date command in yyyy-MM-dd form. The assertions read the screen dump, the server's store and the
 * local repository.
 */
using System;
using System.Linq;
using Core.Repository;
using Core.Utils;
using Xunit;

namespace Tests
{
    /// <summary>
    /// J53–J56: the timesheet of a day, its costs, pull-to-refresh sync and the network prompt, on
    /// the device against the replacement server.
    /// </summary>
    public class JobsTimesheetsTests : IDisposable
    {
        private readonly AppSession _session = new AppSession();

        public void Dispose() => _session.Dispose();

        /// <summary>
        /// Opens the date chooser, enters the day that many days from today and returns the
        /// resulting screen.
        /// </summary>
        private string ChooseDay(int daysFromToday) =>
            _session.Run("tap btnDateChooser", "date " + DateTime.Today.AddDays(daysFromToday).ToString("yyyy-MM-dd"));

        [Fact]
        public void J53_TimesheetShowsTheDaysWorkedHoursAndTotal()
        {
            var today = _session.Run("nav", "menu nav_timesheet");
            // The header holds today's date in the app's own DateToString format.
            Assert.Contains($"lblValue \"{DateTime.Today.DateToString()}\"", today);
            Assert.Contains("lblContactName \"Udienza Bianchi c. Verdi\"", today);
            Assert.Contains("lblWorkedHours \"2.0\"", today);
            // Today's total reads 2.0 while yesterday's reads 2, and both texts are pinned
            // exactly.
            Assert.Contains("lblTotalValue \"Totale ore: 2.0\"", today);

            var yesterday = ChooseDay(-1);

            Assert.Contains("ListView lvTimesheets (1 rows", yesterday);
            Assert.Contains("lblContactName \"Studio pratica Ricci\"", yesterday);
            Assert.Contains("lblTotalValue \"Totale ore: 2\"", yesterday);
        }

        [Fact]
        public void J53_DayWithoutCostsShowsNoAppointments()
        {
            _session.Run("nav", "menu nav_timesheet");

            var screen = ChooseDay(2);

            // With no costs the list view is left out entirely, yet the refresh layout stays on
            // screen and the total reads 0.
            Assert.DoesNotContain("lvTimesheets", screen);
            Assert.Contains("SwipeRefreshLayout Timesheets_Refresh", screen);
            Assert.Contains("lblTotalValue \"Totale ore: 0\"", screen);
        }

        [Fact]
        public void J54_AppointmentRowShowsItsCostsOfThatDay()
        {
            _session.Run("nav", "menu nav_timesheet");

            // Row 0 opens that appointment's costs for the day: two rows, one of them half an
            // hour.
            var screen = _session.Run("row 0");

            Assert.Contains("ListView listViewCosts (2 rows", screen);
            Assert.Contains("lblContactName \"Preparazione udienza\"", screen);
            Assert.Contains("lblHours \"0.5\"", screen);
        }

        [Fact]
        public void J55_PullToRefreshSyncsAndReloadsTheList()
        {
            _session.Run("nav", "menu nav_cases");
            // Renames case 81 on the server under the store's lock and stamps it with the store's
            // current time as its modification date.
            lock (_session.Server.Store)
            {
                var folder = _session.Server.Store.Cases.Single(c => c.Id == 81);
                folder.Nome = "Romano - Divisione";
                folder.DataModifica = _session.Server.Store.Now;
            }

            var screen = _session.Run("refresh");

            Assert.Contains("first_line \"Romano - Divisione\"", screen);
            // The new name must reach both the screen and the local folder table, where it is
            // looked up by server id 81.
            Assert.Equal("Romano - Divisione", RepoManager.FolderRepo.FindAsync(f => f.ServerId == 81).GetAwaiter().GetResult().Name);
        }

        [Fact]
        public void J55_FailedSyncShowsTheConnectionToastAndTheFailure()
        {
            _session.Run("nav", "menu nav_cases");
            // The server stops after the cases list has loaded, so only the refresh fails.
            _session.Server.Dispose();

            var screen = _session.Run("refresh");

            Assert.Contains("toast \"Verifica la connessione\"", screen);
            Assert.Contains("Button marker_reload", screen);
            // Tapping the reload marker shows the five cases already kept on the device.
            Assert.Contains("ListView lv_cases (5 rows", _session.Run("tap marker_reload"));
        }

        [Fact]
        public void J56_ServerUnreachableAsksForTheNetworkSettings()
        {
            _session.Run("nav", "menu nav_cases");
            _session.Server.Dispose();

            // Searching needs the server, so the no-connection dialog appears, and its positive
            // button opens the system settings.
            var screen = _session.Run("search Ricci");

            Assert.Contains("-- dialog \"Nessuna connessione\" --", screen);
            Assert.Contains("intent android.settings.SETTINGS", _session.Run("button positive"));
        }
    }
}
