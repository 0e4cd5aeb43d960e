/*
 * Edits a deep copy of the shared app settings through a preference screen, and the shared
 * settings change only when the user saves. OnCreate clones AppSettings.Instance into
 * _appSettings. The click handlers, dialog callbacks and OnPreferenceChange write into that copy
 * and update the tapped preference's summary or enabled state. The save menu item passes the copy
 * to Validate, and the result decides whether the screen closes, shows an address error, or asks
 * to store the copy and log out. The host activity must implement IParent, which is captured in
 * OnAttach and used to close the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Annotation;
using Android.App;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using static Android.Views.View;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using CommonDroid.Utils;
using Core;
using Core.Extensions;
using Core.Utils;
using CommonDroid.Extensions;
using static Android.Preferences.Preference;
using Android.Content;
using Android.App.Job;
using Domain;
using Core.Exceptions;

namespace CommonDroid.Activities
{
    public sealed partial class SettingsFragment : PreferenceFragment, ISharedPreferencesOnSharedPreferenceChangeListener, IOnPreferenceChangeListener
    {
        /// <summary>
        /// Host activity, cast in OnAttach, so it is set before any menu or dialog callback can
        /// reach it.
        /// </summary>
        private IParent _parent;
        /// <summary>
        /// Working copy of the settings; edits land here and reach the shared instance only through
        /// StoreFlag in SaveSettings.
        /// </summary>
        private AppSettings _appSettings;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The shared instance is fixed before cloning, so the copy also starts with "1" rather
            // than "-1".
            if (AppSettings.Instance.DatabaseId == "-1")
            {
                AppSettings.Instance.DatabaseId = "1";
            }

            _appSettings = AppSettings.Instance.DeepClone();
            // Union removes duplicates, so enabled [1,2] and pending [2,3] give pending [1,2,3],
            // and enabled resources start out selected.
            _appSettings.AppointmentPendingResources = _appSettings.AppointmentEnabledResources.Union(_appSettings.AppointmentPendingResources).ToList();

            // The preference tree has to be loaded before anything looks preferences up by key, or
            // FindPreference would find nothing.
            AddPreferencesFromResource(Resource.Xml.preferences);

            SetHasOptionsMenu(true);
            InitPreferences();
        }

        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
        {
            var updatedPref = FindPreference(key);

            // A key with no matching preference gives null, which fails the is test, so the change
            // is ignored.
            if (updatedPref is EditTextPreference)
            {
                updatedPref.Summary = ((EditTextPreference)updatedPref).Text;
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Registered only while the fragment is in the foreground; OnPause removes it, so the
            // listener is never registered twice.
            PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
        }

        public override void OnPause()
        {
            base.OnPause();
            PreferenceScreen.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
        }

        [TargetApi(Value = 17)]
        [Obsolete("deprecation")]
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            // Uses the fragment's Activity, not the parameter; a host that does not implement
            // IParent throws InvalidCastException here.
            this._parent = (IParent)this.Activity;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.BlankMenu, menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home leaves without storing anything, so unsaved edits in _appSettings are
                // dropped.
                case Android.Resource.Id.Home:
                    _parent.OnBackPressed();
                    return true;
                case Resource.Id.saveOption:
                    SaveSettings();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue)
        {
            // Returning true lets the preference keep the new value; the false at the end rejects
            // changes to any other key.
            if (preference.Key == GetString(Resource.String.appointmentSyncEnabled_preference_key))
            {
                _appSettings.AppointmentSyncEnabled = (bool)newValue;
                ToggleAppointmentsSubPreferences(_appSettings.AppointmentSyncEnabled);
                return true;
            }

            if (preference.Key == GetString(Resource.String.rememberPassword_preference_key))
            {
                _appSettings.RememberLogin = (bool)newValue;
                return true;
            }

            if (preference.Key == GetString(Resource.String.contactsEnabled_preference_key))
            {
                _appSettings.ContactSyncEnabled = (bool)newValue;
                ToggleContactsSubPreferences(_appSettings.ContactSyncEnabled);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validation compares the copy with the current settings, and only a result other than
        /// None or Address leads to storing.
        /// </summary>
        private void SaveSettings()
        {
            var result = AppSettings.Instance.Validate(_appSettings);

            if (result == AppSettingsValidationError.None)
            {
                _parent.OnBackPressed();
            }
            else if (result == AppSettingsValidationError.Address)
            {
                DialogUtils.ShowDialog(this.Activity, Resource.String.InvalidServerAddress, Resource.String.settings_title,
                                        true, Resource.String.dialogOk);
            }
            else
            {
                DialogUtils.ShowDialog(this.Activity,
                                        Resource.String.dialogSavePrompt,
                                        Resource.String.settings_title,
                                        true,
                                        Resource.String.dialogOk,
                                        Resource.String.dialogCancel,
                                        () =>
                                        {
                                            // Stores the copy and logs out; Cancel leaves the
                                            // screen with the stored settings unchanged.
                                            AppSettings.Instance.StoreFlag(result, _appSettings);
                                            UIUtils.Logout(this.Activity, true);
                                        },
                                        () =>
                                        {
                                            _parent.OnBackPressed();
                                        });
            }
        }

        /// <summary>
        /// Gives the label for a sync type. The labels must match the order of the list in
        /// ContactsSyncTypePreference_PreferenceClick, and ServerReadOnly maps to the "Both" label.
        /// </summary>
        private string GetContactsSyncTypeString(ContactSyncType contactSyncType)
        {
            var nativeContactsSource = "";
            switch (contactSyncType)
            {
                case ContactSyncType.Server:
                    nativeContactsSource = GetString(Resource.String.contactNativeSourceServerWriteEnabled);
                    break;
                case ContactSyncType.ServerReadOnly:
                    nativeContactsSource = GetString(Resource.String.contactNativeSourceBoth);
                    break;
                case ContactSyncType.Native:
                    nativeContactsSource = GetString(Resource.String.contactNativeSourceNative);
                    break;
                default:
                    // Any value without a label throws, so the empty starting string is never
                    // returned.
                    throw new ShouldNeverHappenException("Unsupported contacts sync type");
            }

            return nativeContactsSource;
        }

        private void ContactsSyncTypePreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            new DialogUtils.ListViewDialogFragment<string>(
                this.Activity,
                new List<string>()
                {
                    GetString(Resource.String.contactNativeSourceServerWriteEnabled),
                    GetString(Resource.String.contactNativeSourceBoth),
                    GetString(Resource.String.contactNativeSourceNative)
                },
                false,
                false,
                GetString(Resource.String.contactSourceDialogTitle),
                false,
                (string result, int position) =>
                {
                    // Positions follow the list above, so picking the third entry (position 2)
                    // sets Native.
                    switch (position)
                    {
                        case 0:
                            _appSettings.ContactSyncType = ContactSyncType.Server;
                            break;
                        case 1:
                            _appSettings.ContactSyncType = ContactSyncType.ServerReadOnly;
                            break;
                        case 2:
                            _appSettings.ContactSyncType = ContactSyncType.Native;
                            break;
                        default:
                            throw new ShouldNeverHappenException("Unsupported contacts sync type");
                    }

                    e.Preference.Summary = result;
                    // Index keys are editable only for Native; choosing Server or ServerReadOnly
                    // disables them again.
                    ToggleContactsIndexesPreferences(position == 2);
                }
            ).Show(((FragmentActivity)this.Activity).SupportFragmentManager, null);
        }

        private void ContactsIndexesPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // A null value is shown as an empty field instead of null.
            string currentIndexKeys = string.IsNullOrEmpty(_appSettings.ContactIndexKeys) ? string.Empty : _appSettings.ContactIndexKeys;

            DialogUtils.ShowTextInputDialog(
                this.Activity,
                GetString(Resource.String.contactIndexesTitle),
                GetString(Resource.String.contactIndexesTitle),
                currentIndexKeys,
                false,
                GetString(Resource.String.dialogOk),
                GetString(Resource.String.dialogCancel),
                (string indexes) =>
                {
                    // Trimmed before storing, so "  a;b " is saved and shown as "a;b".
                    var indexKeys = indexes.Trim();
                    _appSettings.ContactIndexKeys = indexKeys;
                    e.Preference.Summary = indexKeys;
                });
        }

        /// <summary>
        /// The preference must exist in the loaded XML, since a failed lookup returns null and the
        /// Enabled assignment would throw.
        /// </summary>
        private void ToggleAppointmentsSubPreferences(bool enable)
        {
            var appointmentsSyncDirectionPreference = FindPreference(GetString(Resource.String.appointmentsSyncDirection_preference_key));
            appointmentsSyncDirectionPreference.Enabled = enable;
        }

        private void ToggleContactsSubPreferences(bool enable)
        {
            var contactSyncTypePreference = FindPreference(GetString(Resource.String.contactsSyncType_preference_key));
            contactSyncTypePreference.Enabled = enable;
        }

        private void ToggleContactsIndexesPreferences(bool enable)
        {
            var contactsIndexesPreference = FindPreference(GetString(Resource.String.contactsIndexesSeparator_preference_key));
            contactsIndexesPreference.Enabled = enable;
        }

        private void FromSyncDatePreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // The start date can be picked only on first login; later taps do nothing.
            if (!_appSettings.FirstLogin)
            {
                return;
            }

            var date = _appSettings.InitialSyncDate;

            var dialog = new DatePickerDialog(this.Activity, (s, evt) =>
            {
                _appSettings.InitialSyncDate = evt.Date;
                e.Preference.Summary = evt.Date.ToShortDateString();
            }, date.Year, date.Month - 1, date.Day);

            // Limits the picker to today or earlier, in milliseconds since 1970 as Android
            // expects.
            dialog.DatePicker.MaxDate = DateTimeUtils.GetMillisecondsSince1970(DateTime.Now);
            dialog.Show();
        }

        private void DatabasePreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            // After the first login the database cannot be changed here; the user is offered a
            // logout instead.
            if (!_appSettings.FirstLogin)
            {
                UIUtils.LogoutWithDialog(this.Activity, true, Resource.String.RequiredLogoutToModifyConnection, true);
                return;
            }

            var preference = e.Preference;
            // The current summary is used as the field's starting text, with empty text when there
            // is none.
            var currentValue = preference.Summary ?? string.Empty;

            DialogUtils.ShowTextInputDialog(
                this.Activity,
                GetString(Resource.String.databasePreferences_title),
                GetString(Resource.String.databasePreferences_title),
                currentValue,
                false,
                GetString(Resource.String.dialogOk),
                GetString(Resource.String.dialogCancel),
               (string databaseId) =>
               {
                   // Stored trimmed, and the summary shows the same trimmed value.
                   _appSettings.DatabaseId = databaseId.Trim();
                   preference.Summary = databaseId.Trim();
               });
        }

        private void AddressPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            var preference = e.Preference;

            // Same rule as the database preference: after first login, changing the address
            // requires logging out.
            if (!_appSettings.FirstLogin)
            {
                UIUtils.LogoutWithDialog(this.Activity, false, Resource.String.RequiredLogoutToModifyConnection, true);
                return;
            }

            var currentValue = preference.Summary ?? string.Empty;

            DialogUtils.ShowTextInputDialog(
                this.Activity,
                GetString(Resource.String.serverPreferences_title),
                GetString(Resource.String.serverPreferences_title),
                currentValue,
                false,
                GetString(Resource.String.dialogOk),
                GetString(Resource.String.dialogCancel),
               (string address) =>
               {
                   _appSettings.ServerAddress = address.Trim();
                   preference.Summary = address.Trim();
               });
        }

        private async void ShowResourcesToSyncDialog()
        {
            // Loads the cached list (refreshList false) with resource codes included.
            var resources = await _appSettings.GetSyncResources(refreshList: false, showResourceCode: true);

            if (resources == null || !resources.Any())
            {
                // A null or empty list shows a toast and no selector.
                Toast.MakeText(this.Activity, Resource.String.loggedInMessage, ToastLength.Short).Show();
                return;
            }

            UIUtils.ShowResourcesSelector(
                (FragmentActivity)this.Activity,
                resources,
                result =>
                {
                    // The selection replaces the earlier pending list, and a null list is created
                    // first so AddRange has a target.
                    if (_appSettings.AppointmentPendingResources == null)
                    {
                        _appSettings.AppointmentPendingResources = new List<int>();
                    }
                    else
                    {
                        _appSettings.AppointmentPendingResources.Clear();
                    }

                    // Keeps only the entries marked true and stores their server ids.
                    _appSettings.AppointmentPendingResources.AddRange(result.Where(r => r.Value).Select(r => r.Key.ServerId).ToList());
                });
        }

        private void LogoutPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            UIUtils.LogoutWithDialog(this.Activity, false, Resource.String.logoutFromApplicationMessage, false);
        }

        private void ResourcesToSyncPreference_PreferenceClick(object sender, PreferenceClickEventArgs e)
        {
            ShowResourcesToSyncDialog();
        }

        /// <summary>
        /// Contract the host activity must meet so the fragment can close itself.
        /// </summary>
        public interface IParent
        {
            void OnBackPressed();
        }
    }
}
