/*
 * Shows the appointments for one chosen date with their total worked hours, and reports selections
 * to a parent. TimesheetService holds the loaded appointments. ReloadTimesheets fills it for the
 * current date, then refreshes the adapter, the total label and the UI state from that same list.
 * Loading starts at today's date and runs again whenever the date picker changes the date; the
 * reload button or a swipe can also start it. After the first load the parent receives the first
 * appointment, if there is one.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.App;
using Android.Content;
using CommonDroid.Adapters;
using Core;
using Core.Utils;
using CommonDroid.Extensions;
using CommonDroid.Utils;
using Core.Repository;
using CommonDroid.Views;
using Domain;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace CommonDroid.Fragments
{
    public sealed class TimesheetsListFragment : BaseFragment<TimesheetsListFragment.IParent>
    {
        public interface IParent
        {
            void OnAppointmentSelected(Appointment appointment, DateTime date);
            void OnNoAppointmentsInList();
            void OnDrawerButtonClicked();
            void FirstLoadFinished(Appointment appointment, DateTime date);
        }

        private ListView _lvTimesheets;
        private TextView _lblTotalHours;
        private DateChooserButtonView _btnDateChooser;
        private TimesheetItemAdapter _timesheetAdapter;
        private DateTime _date;
        private TimesheetService _service;

        public static TimesheetsListFragment NewInstance()
        {
            return new TimesheetsListFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fmTimesheetsList, container, false);
            // The arguments map in order to the loading, failure, success and no-results views:
            // the background, the progress view, the message layout and the refresh layout.
            InitStates(view, Resource.Id.LayoutBackground, Resource.Id.Timesheets_Progress, Resource.Id.Timesheets_Message, Resource.Id.Timesheets_Refresh);

            var toolbar = view.FindViewById<Toolbar>(Resource.Id.Toolbar);
            toolbar.SetTitle(Resource.String.appointments_list_title);
            toolbar.SetNavigationIcon(Resource.Drawable.ic_menu);
            toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnDrawerButtonClicked));

            // This success layout and the no-results layout below are swipe-refresh layouts wired
            // the same way, so pull to refresh is available in either state.
            var swpRefreshHidden = view.FindViewById<SwipeRefreshLayout>(Resource.Id.Timesheets_Message);
            swpRefreshHidden.SetColorSchemeColors(Color.DarkGreen, Color.DarkRed, Color.DarkBlue);
            // Passes UIUtils.Swipe_RefreshListener the invoicing sync module, a reload that keeps
            // the current state instead of switching to Loading, and a callback that switches to
            // Failure.
            swpRefreshHidden.Refresh += (sender, e) => UIUtils.Swipe_RefreshListener(sender, SyncModuleEnum.Invoicing, async () => await ReloadTimesheets(false), () => UiState = UiState.Failure);

            var swpRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.Timesheets_Refresh);
            swpRefresh.SetColorSchemeColors(Color.DarkGreen, Color.DarkRed, Color.DarkBlue);
            swpRefresh.Refresh += (sender, e) => UIUtils.Swipe_RefreshListener(sender, SyncModuleEnum.Invoicing, async () => await ReloadTimesheets(false), () => UiState = UiState.Failure);

            view.FindViewById(Resource.Id.btnReload).Click += async (sender, e) => await ReloadTimesheets(true);

            _lvTimesheets = view.FindViewById<ListView>(Resource.Id.lvTimesheets);
            _lvTimesheets.HideKeyboardOnScroll(Activity);
            _lvTimesheets.ItemClick += OnTimesheetItemClick;
            _timesheetAdapter = new TimesheetItemAdapter(Activity);
            _lvTimesheets.Adapter = _timesheetAdapter;

            _btnDateChooser = view.FindViewById<DateChooserButtonView>(Resource.Id.btnDateChooser);
            _btnDateChooser.Click += BtnDateChooser_Click;

            _lblTotalHours = view.FindViewById<TextView>(Resource.Id.lblTotalValue);
            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _date = System.DateTime.Today;
            _btnDateChooser.ValueText = DateTimeUtils.DateToString(_date);

            _service = Injector.Resolve<TimesheetService>();
            _service.Initialize();
            await ReloadTimesheets(true);
            // Checked after the awaited reload, so if loading failed or found nothing, the parent
            // gets no first-load call.
            if (_service.Appointments.Count > 0)
            {
                Parent.FirstLoadFinished(_service.Appointments[0], _date);
            }
        }

        public async Task ReloadTimesheets(bool showLoadingPanel)
        {
            // Cleared first so a failed load never leaves the previous date's total showing.
            _lblTotalHours.Text = string.Empty;
            if (showLoadingPanel)
            {
                UiState = UiState.Loading;
            }
            try
            {
                await _service.LoadByDateAsync(_date);
                var list = _service.Appointments;
                _lblTotalHours.Text = GetString(Resource.String.timesheet_list_total) + ": " + _service.GetTotalWorkedHours();
                _timesheetAdapter.SetItemsAndRefresh(list);
                // A null or empty list selects the no-results view instead of success.
                UiState = list.IsNullOrEmpty() ? UiState.NoResults : UiState.Success;
            }
            catch
            {
                // Any exception from loading ends here, and the total label stays empty.
                UiState = UiState.Failure;
            }
        }

        private void OnTimesheetItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ApplicationUtils.HideKeyboard(Activity);
            // Indexing the service's list by row position works because ReloadTimesheets gave the
            // adapter that same list.
            Parent.OnAppointmentSelected(_service.Appointments[e.Position], _date);
        }

        private void BtnDateChooser_Click(object sender, EventArgs e)
        {
            // The picker takes a zero-based month.
            var date = _date;
            new DatePickerDialog(Activity, async (s, evt) =>
            {
                // The new date is stored before reloading, so later reloads, including swipes, use
                // it.
                _date = evt.Date;
                _btnDateChooser.ValueText = DateTimeUtils.DateToString(_date);
                await ReloadTimesheets(true);

            }, date.Year, date.Month - 1, date.Day).Show();
        }
    }
}
