/*
 * Hosts the signed-in screens: a navigation drawer whose items swap container fragments in one
 * content frame. OnCreate disables the drawer items the user lacks permission for, shows the first
 * permitted section and labels the cases item by application type. Picking a drawer item only
 * stores the switch in ChangePendingFragment; HandleDrawerClosed runs it once the drawer has
 * closed. Every switch goes through SwitchScreen, which commits the transaction and records
 * CurrentFragment; the Show methods use CurrentFragment to skip a section that is already shown,
 * and back handling passes Back to it first. Each container fragment calls back through its
 * IParent to toggle the drawer.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using CommonDroid.Fragments;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Core;
using Android.Widget;
using Domain;
using Android.Support.V7.App;
using Android.Support.Design.Widget;
using Android.Views;
using CommonDroid.Utils;

namespace CommonDroid.Activities
{
    /// <summary>
    /// Because locale, screen-size and orientation changes are declared here, Android hands these
    /// changes to the running activity instead of recreating it, so the shown fragment and the
    /// drawer state survive a rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Locale|ConfigChanges.ScreenSize|ConfigChanges.Orientation)]
    public sealed class MainActivity : AppCompatActivity, AppointmentsContainerFragment.IParent, ContactsContainerFragment.IParent, DocumentsContainerFragment.IParent, CasesContainerFragment.IParent, TimesheetsContainerFragment.IParent
    {
		/// <summary>
		/// Holds the last section chosen in the drawer. It is not cleared after it runs, so every
		/// later drawer close runs it again; that is harmless because each Show method returns
		/// early when its section is already current.
		/// </summary>
		Action ChangePendingFragment;
        private DrawerLayout _drawerLayout;
        /// <summary>
        /// Set by SwitchScreen as soon as a transaction is committed. It stays null if the user may
        /// open no section, which the null-conditional in OnBackPressed allows for.
        /// </summary>
        private BaseFragment CurrentFragment;
        private const int ContentFrameId = Resource.Id.Content_Frame;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.Main);

			if (!CommonDroid.Utils.ApplicationUtils.DeviceIsTablet())
			{
				RequestedOrientation = ScreenOrientation.Portrait;
			}

			_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
			_drawerLayout.DrawerClosed += HandleDrawerClosed;

            var navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
			navigationView.NavigationItemSelected += NavigationView_NavigationItemSelected;

            var headerView = navigationView.InflateHeaderView(Resource.Layout.NavigationDrawerHeaderView);
			var lbl = headerView.FindViewById<TextView>(Resource.Id.lblUserName);
			// The drawer header shows CurrentUser's ToString text.
			lbl.Text = CoreContext.Current.CurrentUser.ToString();

			// Items for sections the user cannot open are disabled, so they can't be picked, but
			// they stay in the menu.
			if (!PermissionsHelper.CanAccessAppointments())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_appointments).SetEnabled(false);
			}

			if (!PermissionsHelper.CanAccessContacts())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_contacts).SetEnabled(false);
			}

			if (!PermissionsHelper.CanAccessDocuments())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_documents).SetEnabled(false);
			}

			if (!PermissionsHelper.CanAccessCases())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_cases).SetEnabled(false);
			}

			if (!PermissionsHelper.CanAccessTimeSheets())
			{
                navigationView.Menu.FindItem(Resource.Id.nav_timesheet).SetEnabled(false);
			}

			// The first permitted section in this order is shown: appointments, contacts,
			// documents, cases, timesheets. For example, a user allowed only cases and timesheets
			// starts on cases, with that item checked. With no permission at all, nothing is
			// loaded into the content frame.
			if (PermissionsHelper.CanAccessAppointments())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_appointments).SetChecked(true);
                ShowAppointmentsFragment(false);
			}
			else if (PermissionsHelper.CanAccessContacts())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_contacts).SetChecked(true);
                ShowContactsFragment(false);
			}
            else if (PermissionsHelper.CanAccessDocuments())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_documents).SetChecked(true);
                ShowDocumentsFragment(false);
			}
            else if (PermissionsHelper.CanAccessCases())
			{
				navigationView.Menu.FindItem(Resource.Id.nav_cases).SetChecked(true);
                ShowCasesFragment(false);
			}
                   else if (PermissionsHelper.CanAccessTimeSheets())
			{
                navigationView.Menu.FindItem(Resource.Id.nav_timesheet).SetChecked(true);
                ShowTimesheetsFragment(false);
			}

            


			// The same drawer item reads folders in the Finance application type and cases
			// otherwise.
			navigationView.Menu.FindItem(Resource.Id.nav_cases).SetTitle(
				CoreContext.Current.ApplicationType == ApplicationType.Finance ? Resource.String.folders : Resource.String.cases
			);

		}

        /// <summary>
        /// Back closes the navigation drawer, then goes back inside the shown section (details,
        /// editors, the filter drawer), and only then leaves the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            // The fragment receives Back as an OnKeyUp call with a null event. Comparing to true
            // treats both a null CurrentFragment and a false return as "not handled".
            if (DrawerLayoutUtils.IsOpen(_drawerLayout, (int)GravityFlags.Start))
                DrawerLayoutUtils.Close(_drawerLayout, (int)GravityFlags.Start);
            else if (CurrentFragment?.OnKeyUp(Keycode.Back, null) != true)
                base.OnBackPressed();
        }

        void NavigationView_NavigationItemSelected(object sender, NavigationView.NavigationItemSelectedEventArgs e)
        {
			var item = e.MenuItem;
			// Section items only record the switch and check the item. Settings opens its activity
			// at once and leaves the pending switch as it was.
			switch (item.ItemId)
			{
				case Resource.Id.nav_appointments:
                    ChangePendingFragment = () => ShowAppointmentsFragment(false);
					item.SetChecked(true);
					break;
				case Resource.Id.nav_contacts:
                    ChangePendingFragment = () => ShowContactsFragment(false);
					item.SetChecked(true);
					break;
				case Resource.Id.nav_documents:
                    ChangePendingFragment = () => ShowDocumentsFragment(false);
					item.SetChecked(true);
					break;
				case Resource.Id.nav_cases:
                    ChangePendingFragment = () => ShowCasesFragment(false);
					item.SetChecked(true);
					break;
                case Resource.Id.nav_timesheet:
                    ChangePendingFragment = () => ShowTimesheetsFragment(false);
                    item.SetChecked(true);
					break;
				case Resource.Id.nav_settings:
					StartActivity(typeof(SettingsActivity));
					break;
			}

			// Closing the drawer raises DrawerClosed, which runs the switch stored above.
			DrawerLayoutUtils.Close(_drawerLayout, (int)GravityFlags.Start);
        }

      
        private void HandleDrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            if (ChangePendingFragment != null)
            {
                ChangePendingFragment();
            }
        }

		/// <summary>
		/// Every call here passes animated true, addToBackstack false and add false. So each
		/// section replaces the previous one in the content frame without a back-stack entry, and
		/// Back does not walk between sections. Commit only schedules the transaction, but
		/// CurrentFragment is updated at once, so a type check made right after already sees the
		/// new fragment.
		/// </summary>
		private void SwitchScreen(BaseFragment fragment, string tag, bool animated, bool addToBackstack, bool add = false)
		{
            var ft = SupportFragmentManager.BeginTransaction();

			if (animated)
            {
                ft.SetCustomAnimations(
                    Resource.Animation.accordion_up_enter,
                    Resource.Animation.accordion_down_exit,
                    Resource.Animation.accordion_up_enter,
                    Resource.Animation.accordion_down_exit);
            }

            if (addToBackstack)
            {
                ft.AddToBackStack(null);
            }

            if (add)
            {
                ft.Add(ContentFrameId, fragment, tag);
            }
            else
            {
                ft.Replace(ContentFrameId, fragment, tag);
            }
                    
            ft.Commit();
            CurrentFragment = fragment;
		}


		private void ShowAppointmentsFragment(bool forceShow = false)
		{
            // With forceShow false, which every call here passes, picking the section already
            // shown does nothing and its state is kept.
            if (CurrentFragment is AppointmentsContainerFragment && !forceShow)
				return;

			var fragment = AppointmentsContainerFragment.NewInstance();
			SwitchScreen(fragment, "appointmentsContainer", true, false, false);
		}

		private void ShowContactsFragment(bool forceShow = false)
		{
            if (CurrentFragment is ContactsContainerFragment && !forceShow)
				return;

			var fragment = ContactsContainerFragment.NewInstance();
			SwitchScreen(fragment, "contactsContainer", true, false, false);
		}

		private void ShowDocumentsFragment(bool forceShow = false)
		{
            if (CurrentFragment is DocumentsContainerFragment && !forceShow)
				return;

			var fragment = DocumentsContainerFragment.NewInstance(false, false, true, Resource.Layout.full_screen_document_container);
			SwitchScreen(fragment, "documentsContainer", true, false, false);
		}
		private void ShowCasesFragment(bool forceShow = false)
		{
            if (CurrentFragment is CasesContainerFragment && !forceShow)
				return;

			var fragment = CasesContainerFragment.NewInstance();
			SwitchScreen(fragment, "casesContainer", true, false, false);
		}

		private void ShowTimesheetsFragment(bool forceShow = false)
		{
			if (CurrentFragment is TimesheetsContainerFragment && !forceShow)
				return;

			var fragment = TimesheetsContainerFragment.NewInstance();
			SwitchScreen(fragment, "timesheetsContainer", true, false, false);
		}


		#region AppointmentsContainerFragment Parent implementation
		/// <summary>
		/// Each container's drawer button toggles the start drawer; the five IParent
		/// implementations below are identical.
		/// </summary>
		void AppointmentsContainerFragment.IParent.OnDrawerButtonClicked()
		{
			DrawerLayoutUtils.Toggle(_drawerLayout, (int)GravityFlags.Start);
		}

		#endregion

		#region ContactsContainerFragmentInterface implementation
        void ContactsContainerFragment.IParent.OnDrawerButtonClicked()
		{
			DrawerLayoutUtils.Toggle(_drawerLayout, (int)GravityFlags.Start);
		}


		#endregion

        #region DocumentsContainerFragment Parent implementation
        void DocumentsContainerFragment.IParent.OnDrawerButtonClicked()
        {
            DrawerLayoutUtils.Toggle(_drawerLayout, (int)GravityFlags.Start);
        }

        #endregion

        #region CasesContainerFragment implementation
        void CasesContainerFragment.IParent.OnDrawerButtonClicked()
        {
			DrawerLayoutUtils.Toggle(_drawerLayout, (int)GravityFlags.Start);
        }
     	#endregion

		#region TimesheetsContainerFragment implementation
		void TimesheetsContainerFragment.IParent.OnDrawerButtonClicked()
		{
			DrawerLayoutUtils.Toggle(_drawerLayout, (int)GravityFlags.Start);
		}
		#endregion
    }
}
