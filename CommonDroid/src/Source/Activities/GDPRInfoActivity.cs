/*
 * Shows a fixed GDPR information layout with a toolbar used as the action bar, titled from a
 * string resource. Its up arrow closes the screen. NewInstance starts it from any activity with no
 * extras.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

namespace CommonDroid.Source.Activities
{
    [Activity]
    public class GDPRInfoActivity : AppCompatActivity
    {
        public static void NewInstance(Activity currentActivity)
        {
            var intent = new Intent(currentActivity, typeof(GDPRInfoActivity));
            currentActivity.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GDPRInfoActivity);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);
            // These two calls together show the up arrow that OnOptionsItemSelected then catches
            // as the home item.
            SupportActionBar.SetHomeButtonEnabled(true);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.Title = GetString(Resource.String.GDPRInfo_Activity_Title);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // This is Android's android.R.id.home, the up/home button id;
            // tapping it closes the screen instead of navigating to a parent activity.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            else return base.OnOptionsItemSelected(item);
        }
    }
}
