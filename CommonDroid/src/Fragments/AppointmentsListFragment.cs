/*
 * Shows the appointments chosen by AppointmentsFilterManager.Current in a ListView whose adapter
 * is bound once to the _filteredAppointments list. Every reload goes through
 * LoadAppointmentsAsync, which passes that same list to FilterList, notifies the adapter and sets
 * the UI state. Reloads come from the first view creation, search typing, pull-to-refresh after a
 * sync, and create, update or delete notices from the host. The host, reached through Parent as
 * IParent, hears about the first item after the first load or a search, about empty results, and
 * which dates the calendar should refresh. OnCreateView must run before OnViewCreated, which uses
 * _lvAppointments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
 
using CommonDroid.Adapters;
using CommonDroid.Utils;
using CommonDroid.Extensions;

using Core;
using Core.Extensions;
using Core.Repository;
using Core.Utils;

using Domain;

using Toolbar = Android.Support.V7.Widget.Toolbar;
using SearchView = Android.Support.V7.Widget.SearchView;

namespace CommonDroid.Fragments {
    /// <summary>
    /// Appointment List Fragment
    /// </summary>
    public sealed class AppointmentsListFragment : BaseFragment<AppointmentsListFragment.IParent>
    {
        #region Attributes

        private ListView _lvAppointments;
        private AppointmentItemAdapter _appointmentAdapter;
        /// <summary>
        /// The adapter holds this exact instance, so reloads hand it to FilterList instead of
        /// assigning a new list; replacing the field would leave the adapter showing the old one.
        /// </summary>
        private IList<Appointment> _filteredAppointments;
        /// <summary>
        /// Token source of the pending search reload, null until the first query change; each
        /// change cancels the previous source and creates a new one.
        /// </summary>
        private CancellationTokenSource _searchCancellationTokenSource = null;

        #endregion Attributes

        #region Creation

        /// <summary>
        /// Gets a new instance of the AppointmentsListFragment
        /// </summary>
        public static AppointmentsListFragment NewInstance()
        {
            return new AppointmentsListFragment();
        }

        #endregion Creation

        #region Overrides

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Applies to the host activity's whole window: the layout is neither resized nor
            // panned when the soft keyboard opens.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View root = inflater.Inflate(Resource.Layout.appointments_list_fragment, container, false);

            //Inicialize the Ui States - Attach the differents states and define the default state
            base.InitStates(root, Resource.Id.fl_parent, null, Resource.Id.srl_parent, Resource.Id.srl_states);

            // Inizialize the Toolbar
            Toolbar toolbar = root.FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.SetTitle(Resource.String.Appointments);
            toolbar.InflateMenu(Resource.Menu.appointments_menu);
            toolbar.MenuItemClick += Toolbar_MenuItemClick;
            toolbar.SetNavigationIcon(Resource.Drawable.ic_menu_navigation_normal_white_24dp);
            // Parent is read here, so the host must already be attached when the view is created.
            toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnDrawerButtonClicked));

            //Atach the event handler to the other controls
            root.FindViewById(Resource.Id.btnAddAppointment).Click += BtnAddAppointment_Click;
            // The menu must be inflated first or FindItem finds no item; JavaCast is needed
            // because ActionView comes back as a plain Java view reference.
            var searchView = toolbar.Menu.FindItem(Resource.Id.menuAction_search).ActionView.JavaCast<Android.Support.V7.Widget.SearchView>();
            searchView.QueryTextChange += ActionBarSearchView_QueryTextChange;

            // Refresh controls
            SwipeRefreshLayout refreshLayout = root.FindViewById<SwipeRefreshLayout>(Resource.Id.srl_parent);
            refreshLayout.SetColorSchemeColors(Color.DarkGreen, Color.DarkRed, Color.DarkBlue);
            // srl_parent and srl_states are both passed to InitStates, so both get the same
            // handler and a pull starts the appointments sync whichever layout is on screen.
            refreshLayout.Refresh += (sender, e) =>
            {
                // Once the appointments module has synced, SyncEnd reloads the list and tells the
                // host.
                UIUtils.Swipe_RefreshListener(sender: sender, syncModule: SyncModuleEnum.Appointments, afterSyncDataCode: async () =>
                {
                    await SyncEnd();
                });
            };
            SwipeRefreshLayout swipeRefreshLayout = root.FindViewById<SwipeRefreshLayout>(Resource.Id.srl_states);
            swipeRefreshLayout.SetColorSchemeColors(Color.DarkGreen, Color.DarkRed, Color.DarkBlue);
            swipeRefreshLayout.Refresh += (sender, e) =>
            {
                UIUtils.Swipe_RefreshListener(sender: sender, syncModule: SyncModuleEnum.Appointments, afterSyncDataCode: async () =>
                {
                    await SyncEnd();
                });
            };

            //Create the controls 
            _lvAppointments = root.FindViewById<ListView>(Resource.Id.lv_Appointments);
            _lvAppointments.HideKeyboardOnScroll(Activity);
            _lvAppointments.ItemClick += OnAppointmentItemClick;

            //if needed, for the first time show the alert of charged cost to the appointments (the message must be showed only one time)
            if (CoreContext.Current.ShowAppointmentCostsAlert)
            {
                CoreContext.Current.ShowAppointmentCostsAlert = false;

                // The accept action is an empty lambda, so the dialog only informs and changes no
                // state.
                DialogUtils.ShowDialog(Activity, null, Resource.String.appointment_costs_title,
                    true, Resource.String.accept, null,
                    () => { /* NOTHING TO DO */ }, null);
            }

            return root;
        }

        /// <summary>
        /// Binds an empty list to the adapter, then awaits the first load. Because this is async
        /// void, the lifecycle continues before loading ends, and FirstLoadFinished gets the first
        /// item or null only afterwards.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            UiState = UiState.Loading;

            // Create the objects 
            _filteredAppointments = new List<Appointment>();
            // The adapter receives the same list instance that later reloads refill.
            _appointmentAdapter = new AppointmentItemAdapter(Activity, this._filteredAppointments);
            _lvAppointments.Adapter = _appointmentAdapter;

            //Load the data
            await LoadAppointmentsAsync(showProgressDialog: true);

            //Notify to the parent the first appointment of the first load
            this.Parent.FirstLoadFinished(_filteredAppointments.Any() ? _filteredAppointments[0] : null);
        }
             
        #endregion Overrides

        #region Buttons

        /// <summary>
        /// Only the filter item is handled here; the search item works through its action view.
        /// </summary>
        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            if (e.Item.ItemId == Resource.Id.menuAction_filter)
            {
                Parent.OnFiltersRequested();
            }
        }

        /// <summary>
        /// Loads the information of the Appointments getting the filtered list from the AppointmentsFilterManager
        /// </summary>
        public async Task LoadAppointmentsAsync(CancellationToken? ct = null, bool showProgressDialog = true, bool forceDbAccess = false)
        {
            // If the call is a call from SearchView for preventing 30 requests in 10 seconds, skip responsability of the search to the CancellationTokenSource
            if (ct.HasValue)
            {
                // Debounce for search typing. Typing "a" then "b" within 500 ms cancels the token
                // of the "a" call during its delay, so only the "b" call reaches FilterList.
                await Task.Delay(500);

                if (ct.Value.IsCancellationRequested)
                {
                    return;
                }
            }

            // Background reloads (sync, CRUD) pass false, so the current list stays on screen
            // instead of the loading state.
            if (showProgressDialog)
            {
                UiState = UiState.Loading;
            }
            
            // Get the filtered Appointments
            await AppointmentsFilterManager.Current.FilterList(this._filteredAppointments, forceDbAccess);

            // Update the ListView 
            UpdateListView();

            // Fitering result
            if (_filteredAppointments.IsNullOrEmpty())
            {
                // With an empty result the host is told the list is empty and asked to refresh the
                // calendar at the filter's From date.
                UiState = UiState.NoResults;

                Parent.OnNoAppointmentsInList();
                Parent.OnRefreshCalendarRequested(AppointmentsFilterManager.Current.From);
            }
            else
            {
                UiState = UiState.Success;
            }
        }

        public void UpdateListView()
        {
            // The adapter is null until OnViewCreated, so earlier calls do nothing.
            if (_appointmentAdapter != null)
            {
                _appointmentAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Matches by Id, not by reference, so a separately loaded copy of an appointment still
        /// finds its row; a null or unlisted appointment leaves the selection unchanged.
        /// </summary>
        public void ScrollToAppointment(Appointment appointment)
        {
            if(appointment == null)
            {
                return;
            }

            var selectedAppointment = _filteredAppointments.FirstOrDefault(a => a.Id == appointment.Id);

            if (selectedAppointment != null)
            {
                var index = this._filteredAppointments.IndexOf(selectedAppointment);
                _lvAppointments.SetItemChecked(index, true);
                _lvAppointments.SetSelection(index);
            }
        }        

        /// <summary>
        /// Reading this property has a side effect: with a null or empty list it calls
        /// Parent.OnNoAppointmentsInList before returning null.
        /// </summary>
        public Appointment FirstAppointment
        {
            get
            {
                if(_filteredAppointments == null || !_filteredAppointments.Any())
                {
                    Parent.OnNoAppointmentsInList();
                    return null;
                }                

                return _filteredAppointments[0];
            }
        }

        /// <summary>
        /// Sends the change to the filter manager, reloads quietly, re-selects the appointment
        /// unless it was deleted, and refreshes the calendar at its date. The appointment is
        /// dereferenced at the end, so it must not be null.
        /// </summary>
        public async void OnCrudAppointmentEvent(Appointment appointment, CrudEnum crudEnum)
        {
            // Notices that arrive before OnViewCreated built the list and adapter are dropped.
            if (_appointmentAdapter == null || _filteredAppointments == null)
            {
                return;
            }

            bool scrollTo = true;

            switch (crudEnum)
            {
                case CrudEnum.Create:
                    AppointmentsFilterManager.Current.AddAppointmentToList(appointment);
                    break;
                case CrudEnum.Delete:
                    scrollTo = false;
                    AppointmentsFilterManager.Current.RemoveAppointmentFromList(appointment);
                    // The deleted item also leaves the bound list at once, and no scroll follows
                    // because its row is gone.
                    _filteredAppointments.Remove(appointment);
                    break;
                case CrudEnum.Update:
                    AppointmentsFilterManager.Current.UpdateAppointmentFromList(appointment);
                    break;

            }

            await LoadAppointmentsAsync(showProgressDialog: false);

            if (scrollTo)
            {
                ScrollToAppointment(appointment);
            }

            Parent.OnRefreshCalendarRequested(appointment.AppointmentDate);
        }

        /// <summary>
        /// Re-reads the appointment from the repository and copies only ServerId and ModifiedDate
        /// onto the instance the adapter holds. No other field changes and the adapter is not
        /// notified here; a missing stored or listed appointment ends the call.
        /// </summary>
        public async Task UpdateSingleAppointment(int appointmentId)
        {
            var refreshedAppointment = await RepoManager.AppointmentRepo.FindAsync(app => app.Id == appointmentId, true);

            if(refreshedAppointment == null)
            {
                return;
            }

            // _appointmentAdapter is dereferenced without a check, so this needs OnViewCreated to
            // have run.
            var appointment = _appointmentAdapter.GetItemById(appointmentId);

            if(appointment == null)
            {
                return;
            }

            appointment.ServerId = refreshedAppointment.ServerId;
            appointment.ModifiedDate = refreshedAppointment.ModifiedDate;

        }

        #endregion Buttons
         
        #region Events

        private void OnAppointmentItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ApplicationUtils.HideKeyboard(Activity);

            if (_filteredAppointments != null)
            {
                // e.Position indexes _filteredAppointments directly because the adapter shows that
                // same list.
                Parent.OnAppointmentSelected(_filteredAppointments[e.Position]);
            }
        }

        private async void ActionBarSearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Text changes before the adapter is bound are ignored, and the search string is not
            // stored.
            if (_lvAppointments == null || _lvAppointments.Adapter == null)
            {
                return;
            }

            var textFilter = e.NewText;

            // Empty text is stored as null, not as an empty string.
            AppointmentsFilterManager.Current.SearchString = string.IsNullOrEmpty(textFilter) ? null : textFilter;

            if (_searchCancellationTokenSource != null)
            {
                _searchCancellationTokenSource.Cancel();
            }

            _searchCancellationTokenSource = new CancellationTokenSource();
            // A cancelled call returns from its delay without filtering, so only the latest
            // query's reload updates the list.
            await LoadAppointmentsAsync(ct: _searchCancellationTokenSource.Token);

            // Runs after every call, including cancelled ones, and reports whatever the list holds
            // at that moment, or null when it is empty.
            Parent.OnTextSearchFirstItem(_filteredAppointments.Any() ? _filteredAppointments[0] : null);
        }

        private void BtnAddAppointment_Click(object sender, EventArgs e)
        {
            if (PermissionsHelper.CanCreateAppointments())
            {
                Parent.OnAddNewAppointment();
            }
            else
            {
                Toast.MakeText(Activity, Resource.String.PermissionNotAllowed, ToastLength.Long).Show();
            }
        }

        private async Task SyncEnd()
        {
            // The only path here that passes forceDbAccess as true; the loading state is not
            // shown.
            await LoadAppointmentsAsync(showProgressDialog: false, forceDbAccess: true);
            Parent.OnSyncEnd();
        }


        #endregion Events

        #region Interface

        /// <summary>
        /// Interface that must implement a parent Activity.
        /// </summary>
        public interface IParent
        {
            /// <summary>
            /// Called when a Appointment is choosed from the list
            /// </summary>
            void OnAppointmentSelected(Appointment appointment);

            /// <summary>
            /// Invoked when the user wants to add a new Appointment
            /// </summary>
            void OnAddNewAppointment();

            /// <summary>
            /// Invoked when there isnt an appointment in the current collection
            /// </summary>
            void OnNoAppointmentsInList();

            /// <summary>
            /// Invoked when the menu Button of the Toolbar is clicked
            /// </summary>
            void OnDrawerButtonClicked();

            /// <summary>
            /// Invoked when the filters button are clicked
            /// </summary>
            void OnFiltersRequested();

            /// <summary>
            /// Invoked when the Sync process ends.
            /// </summary>
            void OnSyncEnd();

            /// <summary>
            /// Invokes when an Appointment has been updated or deleted (and displays a new list without the deleted Appointment)
            /// </summary>
            void OnRefreshCalendarRequested(DateTime dt);

            /// <summary>
            /// Invokes when an filter found the first Appointment
            /// </summary>
            void OnTextSearchFirstItem(Appointment appointment);

            /// <summary>
            /// Invoked when the first Appointment of the first load is taken
            /// </summary>
            void FirstLoadFinished(Appointment appointment);
        }

        #endregion Interface
    }
}
