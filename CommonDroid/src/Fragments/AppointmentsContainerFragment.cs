/*
 * Hosts the appointments screen as child fragments: a list, a filters panel in an end-side drawer,
 * and a details area. The details area is either a separate pane or stacked over the list,
 * depending on whether the inflated layout has a details container. Child fragments report user
 * actions through the IParent interfaces implemented here. This class answers by adding, replacing
 * or popping child fragments, and by calling back into the list, details and filters fragments,
 * which it finds again by their tags. The editor, documents and costs views are pushed on the
 * child back stack, so back or their own close actions pop them.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Core;
using Core.Extensions;
using Domain;
using JetBrains.Annotations;

namespace CommonDroid.Fragments
{
    public sealed class AppointmentsContainerFragment : BaseFragment<AppointmentsContainerFragment.IParent>, AppointmentsListFragment.IParent, AppointmentDetailsFragment.IParent, AppointmentsFiltersFragment.IParent,
        AppointmentEditorFragment.IParent, DocumentsContainerFragment.IParent, CostsListFragment.IParent
    {
        #region Constants and Fields

        /// <summary>
        /// Tags under which the child fragments are registered in this fragment's child fragment
        /// manager. The handlers below find the list, details and filters fragments again by these
        /// tags.
        /// </summary>
        private const string ListKey = "appointments";
        private const string DetailsKey = "appointmentDetails";
        private const string EditorKey = "appointmentEditor";
        private const string FiltersKey = "filters";

        private View _mainContainer;
        private View _masterContainer;
        /// <summary>
        /// Null when the layout has no details pane. Every branch below treats null as the
        /// single-pane layout, where details are stacked over the list in the main container
        /// instead.
        /// </summary>
        private View _detailsContainer;
        private View _filtersContainer;

        /// <summary>
        /// Holds the filters panel at the end edge; closing it reloads the list with the stored
        /// filter cleared.
        /// </summary>
        private DrawerLayout _drawerLayout;

        #endregion

        #region Public Methods and Operators

        [NotNull]
        public static AppointmentsContainerFragment NewInstance()
        {
            return new AppointmentsContainerFragment();
        }

        /// <summary>
        /// Installs the initial children in one transaction: the list, the filters, and in two-pane
        /// layouts a placeholder prompting to pick an appointment. The master container, filters
        /// container and drawer are used without null checks, so the layout must provide them.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.full_screen_appointment_container, container, false);

            _mainContainer = view.FindViewById(Resource.Id.mainContainer);
            _masterContainer = view.FindViewById(Resource.Id.masterContainer);
            _detailsContainer = view.FindViewById(Resource.Id.detailsContainer);
            _filtersContainer = view.FindViewById(Resource.Id.filtersContainer);

            _drawerLayout = view.FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            _drawerLayout.DrawerClosed += DrawerLayout_DrawerClosed;

            var transaction = ChildFragmentManager.BeginTransaction();
            transaction.Replace(_masterContainer.Id, AppointmentsListFragment.NewInstance(), ListKey);
            transaction.Replace(_filtersContainer.Id, AppointmentsFiltersFragment.NewInstance(), FiltersKey);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.select_appointment)), DetailsKey);
            }

            transaction.Commit();

            return view;
        }

        /// <summary>
        /// Back is consumed in priority order: first any stacked child is popped, then an open
        /// filters drawer is closed. Returning false lets the caller handle the key when nothing is
        /// stacked and the drawer is closed.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                if (ChildFragmentManager.BackStackEntryCount > 0)
                {
                    ChildFragmentManager.PopBackStack();
                    return true;
                }

                if (_drawerLayout.IsOpen(GravityCompat.End))
                {
                    _drawerLayout.Close(GravityCompat.End);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the stored filter and reloads the list. The cast assumes the list fragment from
        /// OnCreateView is still registered under ListKey. Closing the drawer with the back key
        /// also ends up here.
        /// </summary>
        private async void DrawerLayout_DrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            AppointmentsFilterManager.Current.StoreFilter(null);
            await ((AppointmentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).LoadAppointmentsAsync(null, true);
        }

        #region AppointmentsListFragment.IParent Implementation
        void AppointmentsListFragment.IParent.OnAppointmentSelected(Appointment appointment)
        {
            ShowDetailsFragment(appointment);
        }

        void AppointmentsListFragment.IParent.OnAddNewAppointment()
        {
            ShowEditorFragment(null, true);
        }

        /// <summary>
        /// Only the two-pane layout needs resetting: the placeholder replaces whatever details the
        /// pane was showing. In single-pane mode nothing sits beside the list.
        /// </summary>
        void AppointmentsListFragment.IParent.OnNoAppointmentsInList()
        {
            if (_detailsContainer == null)
            {
                return;
            }

            ChildFragmentManager.BeginTransaction()
                                .Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.select_appointment)))
                                .Commit();
        }

        void AppointmentsListFragment.IParent.OnDrawerButtonClicked()
        {
            Parent.OnDrawerButtonClicked();
        }

        void AppointmentsListFragment.IParent.OnFiltersRequested()
        {
            // Toggle closes the drawer if it is open, so the same request both shows and hides the
            // filters.
            _drawerLayout.Toggle(GravityCompat.End);
        }

        void AppointmentsListFragment.IParent.OnRefreshCalendarRequested(DateTime dt)
        {
            UpdateCalendar(dt);
        }

        /// <summary>
        /// The first search hit is shown automatically only in two-pane mode. In single-pane mode
        /// it would stack details over the list, so the user picks instead.
        /// </summary>
        void AppointmentsListFragment.IParent.OnTextSearchFirstItem(Appointment appointment)
        {
            if (appointment != null && _detailsContainer != null)
            {
                ShowDetailsFragment(appointment);
            }
        }

        void AppointmentsListFragment.IParent.OnSyncEnd()
        {
            ChildFragmentManager.PopBackStack();
        }

        /// <summary>
        /// A null appointment changes nothing. Otherwise the filters calendar moves to the
        /// appointment's date in both layouts, while its details are shown only when a details pane
        /// exists.
        /// </summary>
        void AppointmentsListFragment.IParent.FirstLoadFinished(Appointment appointment)
        {
            if (appointment == null)
            {
                return;
            }

            if (_detailsContainer != null)
            {
                ShowDetailsFragment(appointment);
            }

            UpdateCalendar(appointment.AppointmentDate);
        }

        #endregion

        #region AppointmentDetailsFragment.IParent Implementation 
        void AppointmentDetailsFragment.IParent.OnEditAppointment(Appointment appointment)
        {
             ShowEditorFragment(appointment, false);
        }

        void AppointmentDetailsFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        /// <summary>
        /// Popping first removes the deleted appointment's details in single-pane mode; then the
        /// list drops it. In two-pane mode the pane shows the list's first remaining appointment
        /// and the list scrolls to it. If the list is empty, this method leaves the pane as it is.
        /// </summary>
        void AppointmentDetailsFragment.IParent.OnDeleteAppointment(Appointment appointment)
        {
            ChildFragmentManager.PopBackStack();
            var listFragment = (AppointmentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            listFragment.OnCrudAppointmentEvent(appointment, CrudEnum.Delete);

            if (_detailsContainer != null)
            {
                var firstAppointment = listFragment.FirstAppointment;
                if (firstAppointment != null)
                {
                    var transaction = ChildFragmentManager.BeginTransaction();
                    var newDetailFragment = AppointmentDetailsFragment.NewInstance(firstAppointment, _detailsContainer == null);
                    transaction.Replace(_detailsContainer.Id, newDetailFragment, DetailsKey);
                    transaction.Commit();
                    listFragment.ScrollToAppointment(firstAppointment);
                }
            }
        }

        /// <summary>
        /// The documents container is added on top and put on the back stack, so back or its drawer
        /// button pops it and reveals the appointment details again. In two-pane mode it covers
        /// only the details pane; otherwise it covers the whole main container.
        /// </summary>
        void AppointmentDetailsFragment.IParent.OnShowDocuments(Appointment appointment)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            var documentsFragment = DocumentsContainerFragment.NewInstance(true, true, true);

            if (_detailsContainer != null)
            {
                transaction.AddDefaultAnimation()
                .Add(_detailsContainer.Id, documentsFragment)
                .AddToBackStack(null);
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_mainContainer.Id, documentsFragment)
                           .AddToBackStack(null);
            }

            transaction.Commit();
        }

        void AppointmentDetailsFragment.IParent.OnShowTimeSheets(Appointment appointment)
        {
            // Appointments that cannot have costs get a short toast and no navigation.
            if (!appointment.CanHaveAppointmentCost())
            {
                Toast.MakeText(Activity, Resource.String.costs_not_available, ToastLength.Short).Show();
                return;
            }

            var transaction = ChildFragmentManager.BeginTransaction();

            var fragment = CostsListFragment.NewInstance(appointment.Id, PermissionsHelper.CanUpdate(appointment), true, false);

            if (_detailsContainer != null)
            {
                transaction.AddDefaultAnimation()
                       .Add(_detailsContainer.Id, fragment)
                       .AddToBackStack(null);
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_mainContainer.Id, fragment)
                           .AddToBackStack(null);
            }

            transaction.Commit();
        }

        #endregion

        #region AppointmentEditorFragment.IParent Implementation

        void AppointmentEditorFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        /// <summary>
        /// Pops the editor, then has the list apply the update. In two-pane mode a fresh details
        /// fragment replaces the pane. In single-pane mode the details fragment that was under the
        /// editor is still registered under DetailsKey, so it is found and reloaded instead.
        /// </summary>
        async void AppointmentEditorFragment.IParent.OnAppointmentEdit(Appointment appointment)
        {
            ChildFragmentManager.PopBackStack();
            var listFragment = (AppointmentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            listFragment.OnCrudAppointmentEvent(appointment, CrudEnum.Update);

            if (_detailsContainer != null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                AppointmentDetailsFragment detailsFragment = AppointmentDetailsFragment.NewInstance(appointment, _detailsContainer == null);
                transaction.Replace(_detailsContainer.Id, detailsFragment);
                transaction.Commit();
            }
            else
            {
                var detailsFragment = ChildFragmentManager.FindFragmentByTag(DetailsKey) as AppointmentDetailsFragment;
                if (detailsFragment != null)
                {
                    await detailsFragment.UpdateAppointment();
                }
            }
        }

        /// <summary>
        /// Pops the editor and inserts the new appointment into the list; only the two-pane layout
        /// also shows its details.
        /// </summary>
        void AppointmentEditorFragment.IParent.OnAppointmentCreated(Appointment appointment)
        {
            ChildFragmentManager.PopBackStack();
            var listFragment = (AppointmentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            listFragment.OnCrudAppointmentEvent(appointment, CrudEnum.Create);
            if (_detailsContainer != null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                var detailsFragment = AppointmentDetailsFragment.NewInstance(appointment, _detailsContainer == null);
                transaction.Replace(_detailsContainer.Id, detailsFragment);
                transaction.Commit();
            }
        }

        #endregion

        #region AppointmentsFiltersFragment.IParent implementation 

        /// <summary>
        /// Reloads the list with the same arguments the drawer close uses; no date is passed here.
        /// </summary>
        async void AppointmentsFiltersFragment.IParent.OnCalendarDateClicked()
        {
            await ((AppointmentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).LoadAppointmentsAsync(null, true);
        }

        #endregion

        #region DocumentsContainerFragment.IParent implementation 
        /// <summary>
        /// The documents container's drawer button acts as a close, popping what OnShowDocuments
        /// pushed.
        /// </summary>
        void DocumentsContainerFragment.IParent.OnDrawerButtonClicked()
        {
            ChildFragmentManager.PopBackStack();
        }
        #endregion

        #region CostsListFragment.IParent implementation 
        void CostsListFragment.IParent.OnDrawerButtonClicked()
        {
            ChildFragmentManager.PopBackStack();
        }

        /// <summary>
        /// Refreshes the list entry, and then any shown details, for that appointment. Each step is
        /// skipped if its fragment is not registered, and the details refresh starts only after the
        /// list refresh completes.
        /// </summary>
        async void CostsListFragment.IParent.CostEditAlsoOnlineSuccessfully(int appointmentId)
        {
            var listFragment = ChildFragmentManager.FindFragmentByTag(ListKey) as AppointmentsListFragment;
            if (listFragment != null)
            {
                // update list component
                await listFragment.UpdateSingleAppointment(appointmentId);
            }

            var detailsFragment = ChildFragmentManager.FindFragmentByTag(DetailsKey) as AppointmentDetailsFragment;
            if (detailsFragment != null)
            {
                // update details fragment
                await detailsFragment.UpdateAppointment();
            }
        }
        #endregion

        /// <summary>
        /// Hands the date selected in the filters panel to the editor, with a null appointment when
        /// creating. The as-cast result is dereferenced directly, so the filters fragment must be
        /// registered. In both layouts the editor covers the main container, only the animation
        /// differs, and the shared back stack entry lets back remove it.
        /// </summary>
        private void ShowEditorFragment(Appointment appointment, bool createNew)
        {
            var filters = ChildFragmentManager.FindFragmentByTag(FiltersKey) as AppointmentsFiltersFragment;
            var editorFragment = AppointmentEditorFragment.NewInstance(appointment, createNew, filters.SelectedDate);
            var transaction = ChildFragmentManager.BeginTransaction();
            if (_detailsContainer != null)
            {
                transaction.AddDefaultAnimationTablet()
                       .Add(_mainContainer.Id, editorFragment);
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_mainContainer.Id, editorFragment);
            }
            transaction.AddToBackStack(null).Commit();
        }

        /// <summary>
        /// In two-pane mode the pane content is replaced without a back stack entry, so back does
        /// not step through earlier selections. In single-pane mode details are added over the list
        /// with an entry, so back returns to the list. The DetailsKey tag lets later handlers find
        /// the fragment.
        /// </summary>
        private void ShowDetailsFragment(Appointment appointment)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            var detailsFragment = AppointmentDetailsFragment.NewInstance(appointment, _detailsContainer == null);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, detailsFragment, DetailsKey);
            }
            else
            {
                transaction.AddDefaultAnimation()
                       .Add(_mainContainer.Id, detailsFragment, DetailsKey)
                       .AddToBackStack(null);
            }
            transaction.Commit();
        }

        /// <summary>
        /// Does nothing if the filters fragment is not registered.
        /// </summary>
        private void UpdateCalendar(DateTime dt)
        {
            var filters = ChildFragmentManager.FindFragmentByTag(FiltersKey) as AppointmentsFiltersFragment;
            if (filters != null)
            {
                filters.UpdateCalendarAsync(dt);
            }
        }
        #endregion

        /// <summary>
        /// Implemented by the host of this fragment, which receives the drawer button press
        /// forwarded from the list.
        /// </summary>
        [PublicAPI]
        public interface IParent
        {
            void OnDrawerButtonClicked();
        }
    }
}
