/*
 * Each settings row is looked up by its key string, given the current value from _appSettings as
 * its summary or checked state, and wired to a click handler on this fragment. Switches instead
 * report their changes through the fragment's change listener. The toggle calls run last, once
 * every row is set up, so that the dependent rows match the stored values from the start.
 */
using Android.Preferences;
using Core;

namespace CommonDroid.Activities
{
    public sealed partial class SettingsFragment
    {
        /// <summary>
        /// Shows the edited settings in the preferences and attaches their click and change
        /// handlers. The initial sync date can be chosen only before the first login.
        /// </summary>
        private void InitPreferences()
        {
            var address = FindPreference(GetString(Resource.String.serverAddress_preference_key));
            address.Summary = _appSettings.ServerAddress;
            address.PreferenceClick += AddressPreference_PreferenceClick;

            var database = FindPreference(GetString(Resource.String.database_preference_key));
            database.Summary = _appSettings.DatabaseId;
            database.PreferenceClick += DatabasePreference_PreferenceClick;

            var fromSyncDate = FindPreference(GetString(Resource.String.fromSyncDate_preference_key));
            // ToShortDateString formats the date with the current culture's short date pattern.
            fromSyncDate.Summary = _appSettings.InitialSyncDate.ToShortDateString();
            // After the first login the row still shows the stored date, but it cannot be clicked.
            fromSyncDate.Enabled = _appSettings.FirstLogin;
            fromSyncDate.PreferenceClick += FromSyncDatePreference_PreferenceClick;

            // These two rows show no summary and only open their handlers.
            FindPreference(GetString(Resource.String.resourcesToSync_preference_key)).PreferenceClick += ResourcesToSyncPreference_PreferenceClick;
            FindPreference(GetString(Resource.String.logout_preference_key)).PreferenceClick += LogoutPreference_PreferenceClick;

            InitTwoStatePreference(Resource.String.appointmentSyncEnabled_preference_key, _appSettings.AppointmentSyncEnabled);
            InitTwoStatePreference(Resource.String.rememberPassword_preference_key, _appSettings.RememberLogin);
            InitTwoStatePreference(Resource.String.contactsEnabled_preference_key, _appSettings.ContactSyncEnabled);

            var contactsSyncType = FindPreference(GetString(Resource.String.contactsSyncType_preference_key));
            // The enum value is shown as text from GetContactsSyncTypeString rather than as its
            // raw name.
            contactsSyncType.Summary = GetContactsSyncTypeString(_appSettings.ContactSyncType);
            contactsSyncType.PreferenceClick += ContactsSyncTypePreference_PreferenceClick;

            var contactsIndexes = FindPreference(GetString(Resource.String.contactsIndexesSeparator_preference_key));
            contactsIndexes.Summary = _appSettings.ContactIndexKeys;
            contactsIndexes.PreferenceClick += ContactsIndexesPreference_PreferenceClick;

            // The index rows depend on the sync type and apply only when it is Native.
            ToggleAppointmentsSubPreferences(_appSettings.AppointmentSyncEnabled);
            ToggleContactsSubPreferences(_appSettings.ContactSyncEnabled);
            ToggleContactsIndexesPreferences(_appSettings.ContactSyncType == ContactSyncType.Native);
        }

        /// <summary>
        /// The switch shows the clone's value, and its changes reach the clone through
        /// OnPreferenceChange.
        /// </summary>
        private void InitTwoStatePreference(int keyResId, bool isChecked)
        {
            var preference = (TwoStatePreference)FindPreference(GetString(keyResId));
            preference.Checked = isChecked;
            // This fragment is the one listener for all three switches set up here.
            preference.OnPreferenceChangeListener = this;
        }
    }
}
