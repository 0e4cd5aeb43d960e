/*
 * Settings screen: sets a toolbar as the action bar with an up arrow and the settings title, then
 * puts a SettingsFragment into the content frame. It uses the framework FragmentManager, not the
 * support one. When the fragment reports Back through IParent, the activity finishes and control
 * returns to the screen that opened it.
 */
using Android.App;
using Android.Support.V7.App;

namespace CommonDroid.Activities
{
    [Activity]
    public sealed class SettingsActivity : AppCompatActivity, SettingsFragment.IParent
    {
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SettingsActivity);

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.settings_toolbar);
            SetSupportActionBar(toolbar);

            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            SupportActionBar.Title = GetString(Resource.String.settings);

            var ft = FragmentManager.BeginTransaction();
            var settingsFragment = new SettingsFragment();
            ft.Replace(Resource.Id.fragment_content, settingsFragment, null);
            ft.Commit();
        }

        #region SettingsFragment.IParent implementation

        void SettingsFragment.IParent.OnBackPressed()
        {
            Finish();
        }

        #endregion
    }
}
