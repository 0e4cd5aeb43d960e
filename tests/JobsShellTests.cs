/*
 * Checks the app's shell on the simulated phone: moving between sections with the navigation
 * drawer, disabling sections the user may not use, and the order in which Back closes things.
 * Sessions start logged out so that each test picks which user logs in.
 */
using System;
using CommonDroid.Activities;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The shell (J17, J18): the drawer between the sections and Back inside a section, on the
    /// device against the replacement server.
    /// </summary>
    public class JobsShellTests : IDisposable
    {
        private readonly AppSession _session = new AppSession(login: false);

        public void Dispose() => _session.Dispose();

        private void LogIn(string username)
        {
            // The server address is set first because the login goes to the replacement server.
            _session.SetServerAddress();
            _session.LogIn(username, "DEFAULT_PASSWORD");
        }

        [Fact]
        public void J17_DrawerMovesBetweenTheFiveSections()
        {
            LogIn("Avvocato");

            // Each section is recognised by a list or a toolbar title that only it has.
            Assert.Contains("lv_Contacts", _session.Run("nav", "menu nav_contacts"));
            Assert.Contains("Toolbar toolbar_actionbar \"Documenti\"", _session.Run("nav", "menu nav_documents"));
            Assert.Contains("Toolbar toolbar \"Pratiche\"", _session.Run("nav", "menu nav_cases"));
            Assert.Contains("Toolbar Toolbar \"Foglio ore\"", _session.Run("nav", "menu nav_timesheet"));
            // Opening the drawer again after choosing the agenda shows which entry is now checked.
            var screen = _session.Run("nav", "menu nav_appointments", "nav");

            Assert.Contains("lv_Appointments", screen);
            Assert.Contains("[nav_appointments \"Agenda\" (checked)] [nav_contacts \"Contatti\"]", screen);
        }

        [Fact]
        public void J17_SectionsWithoutPermissionAreDisabled()
        {
            LogIn("Segreteria");

            // This user's permissions leave the cases entry disabled while contacts stays enabled.
            var screen = _session.Run("nav");

            Assert.Contains("[nav_cases \"Pratiche\" (disabled)]", screen);
            Assert.Contains("[nav_contacts \"Contatti\"]", screen);
        }

        [Fact]
        public void J18_BackClosesDetailsTheFilterDrawerAndTheMenuBeforeLeaving()
        {
            LogIn("Avvocato");

            // Back closes, in turn, the appointment details, the filter drawer and the navigation
            // drawer, and after all three MainActivity is still open.
            Assert.Contains("tb_appointments_view", _session.Run("row 0"));
            Assert.DoesNotContain("tb_appointments_view", _session.Run("back"));
            Assert.Contains("drawerLayout (drawer open)", _session.Run("menu menuAction_filter"));
            Assert.DoesNotContain("(drawer open)", _session.Run("back"));
            Assert.Contains("drawer_layout (drawer open)", _session.Run("nav"));
            Assert.DoesNotContain("(drawer open)", _session.Run("back"));
            Assert.IsType<MainActivity>(_session.Phone.Activity);

            // Only when nothing is left to close does Back leave, and no activity remains current.
            _session.Run("back");
            Assert.Null(_session.Phone.Activity);
        }
    }
}
