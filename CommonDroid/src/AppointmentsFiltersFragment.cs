/*
 * Builds the appointments filter panel: a month calendar, type switches, a date range, and
 * category and resource pickers, all reading and writing the shared
 * AppointmentsFilterManager.Current object. OnCreateView binds the views and wires the handlers.
 * OnViewCreated then awaits AppointmentsFilterManager.Initialize before copying the stored filter
 * into the switches and date buttons. Each handler writes its change straight into the shared
 * filter and refreshes the matching button text. Month changes and date taps fetch that month's
 * busy dates to mark days on the calendar, and a date tap also notifies the host through IParent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonDroid.Activities;
using CommonDroid.Fragments;
using CommonDroid.Utils;
using Core;
using Core.Repository;
using Domain;
using LanteRia.Droid;
using static Android.Widget.TextView;
using Core.Utils;

namespace CommonDroid
{
    public class AppointmentsFiltersFragment : BaseFragment<AppointmentsFiltersFragment.IParent>
    {
        private View _btResources;
        private View _btnAllCategories;
        private Switch _swOwn;
        private Switch _swDones;
        private Switch _swAbsences;
        private Switch _swEnableToDo;
        private Switch _swEnableHearings;
        private Switch _swEnableDateFilter;
        private Switch _swOnlyFutureEvents;
        private Switch _swEnableAppointments;
        private LinearLayout _lyDatesFilters;
        private CalendarMonthView _calendar;
        private global::CommonDroid.Views.DateChooserButtonView _btnToDate;
        private global::CommonDroid.Views.DateChooserButtonView _btnFromDate;
        /// <summary>
        /// Counts busy-date requests; UpdateCalendarAsync compares its own number with this one
        /// after the await to tell whether a newer request started in the meantime.
        /// </summary>
        private int _busyDatesRequest;

        /// <summary>
        /// Reads the calendar view directly, so it can be used only after OnCreateView has assigned
        /// _calendar.
        /// </summary>
        public DateTime SelectedDate {
            get
            {
                return _calendar.Date;
            }
        }

        public static AppointmentsFiltersFragment NewInstance()
        {
            return new AppointmentsFiltersFragment();
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.content_appointments_filters, container, false);
            _calendar = view.FindViewById<CalendarMonthView>(Resource.Id.scroll_calendar);
            _btnAllCategories = view.FindViewById(Resource.Id.ly_all_categories);
            _btnToDate = view.FindViewById<global::CommonDroid.Views.DateChooserButtonView>(Resource.Id.btn_to_date);
            _btnFromDate = view.FindViewById<global::CommonDroid.Views.DateChooserButtonView>(Resource.Id.btn_from_date);
            _btResources = view.FindViewById(Resource.Id.ly_resources);
            _swEnableDateFilter = view.FindViewById<Switch>(Resource.Id.chk_enable_date_filter);
            _lyDatesFilters = view.FindViewById<LinearLayout>(Resource.Id.ly_dates_filters);
            _swOnlyFutureEvents = view.FindViewById<Switch>(Resource.Id.chk_only_future_events);
            _swEnableAppointments = view.FindViewById<Switch>(Resource.Id.chk_enable_appointments);
            _swEnableHearings = view.FindViewById<Switch>(Resource.Id.chk_enable_hearings);
            _swEnableToDo = view.FindViewById<Switch>(Resource.Id.chk_enable_todo);
            _swAbsences = view.FindViewById<Switch>(Resource.Id.chk_enable_absences);
            _swOwn = view.FindViewById<Switch>(Resource.Id.chk_only_own_hearing);
            _swDones = view.FindViewById<Switch>(Resource.Id.chk_exclude_done);

            // These switch handlers are attached to Click rather than CheckedChange, so they run
            // on a user tap and not when code sets Checked, as OnViewCreated does.
            _swOwn.Click += (sender, e) =>
            {
                AppointmentsFilterManager.Current.OnlyMineHearings = _swOwn.Checked;
            };

            // The switch is on when done items are shown, so its state is stored inverted as
            // ExcludeDone; OnViewCreated applies the same inversion when reading the value back.
            _swDones.Click += (sender, e) =>
            {
                AppointmentsFilterManager.Current.ExcludeDone = !_swDones.Checked;
            };

            TextView today = view.FindViewById<TextView>(Resource.Id.text_view_today);
            today.Text = DateTimeUtils.DateToString(DateTime.Today);
            today.Click += OnTodayLabelClick;

            // The month arrows lose their text and become 40 dp square image buttons; both buttons
            // share one LayoutParams instance.
            _calendar.BtnPrevMonth.Text = string.Empty;
            _calendar.BtnNextMonth.Text = string.Empty;
            var squareSide = ApplicationUtils.ConvertDpToPixel(this.Activity, 40);
            var layoutParams = new LinearLayout.LayoutParams(squareSide, squareSide);
            _calendar.BtnPrevMonth.LayoutParameters = layoutParams;
            _calendar.BtnPrevMonth.SetBackgroundResource(Resource.Drawable.left);
            _calendar.BtnNextMonth.LayoutParameters = layoutParams;
            _calendar.BtnNextMonth.SetBackgroundResource(Resource.Drawable.right);

            _calendar.OnDateSelected += OnCalendarDateClick;

            // Each month change refreshes the busy-day markers for the month now shown.
            _calendar.OnMonthChanged += UpdateCalendarAsync;
            _swEnableAppointments.Click += OnEnableAppointmentClick;
            _swEnableHearings.Click += OnEnableHearingsClick;
            _swEnableToDo.Click += OnEnableToDoClick;
            _swAbsences.Click += OnEnableAbsenceClick;
            _swEnableDateFilter.Click += OnEnableDateFilterClick;
            _swOnlyFutureEvents.Click += OnOnlyFutureEventsClick;
            _btnToDate.Click += OnToDateButtonClickHandler;
            _btnFromDate.Click += OnFromDateButtonClickHandler;
            _btnAllCategories.Click += ShowAllCategoriesPopup;
            _btResources.Click += ShowResourcesPopup;

            return view;
        }

        /// <summary>
        /// As an async void override, the lifecycle does not wait for it: the switches take their
        /// stored values only once Initialize finishes, after the view is already on screen.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            await AppointmentsFilterManager.Initialize();

            _swOnlyFutureEvents.Checked = AppointmentsFilterManager.Current.OnlyNextEvents;
            // A switch is on when its type is in AvailableTypes; Canceled has no switch of its own
            // and follows the appointment switch in OnEnableAppointmentClick.
            _swEnableAppointments.Checked = AppointmentsFilterManager.Current.AvailableTypes.Contains(AppointmentType.Appointment);
            _swEnableHearings.Checked = AppointmentsFilterManager.Current.AvailableTypes.Contains(AppointmentType.Hearing);
            _swEnableToDo.Checked = AppointmentsFilterManager.Current.AvailableTypes.Contains(AppointmentType.Todo);
            _swAbsences.Checked = AppointmentsFilterManager.Current.AvailableTypes.Contains(AppointmentType.Absence);

            _swDones.Checked = !AppointmentsFilterManager.Current.ExcludeDone;
            _swOwn.Checked = AppointmentsFilterManager.Current.OnlyMineHearings;

            _btnFromDate.ValueText = AppointmentsFilterManager.Current.From.ToShortDateString();
            _btnToDate.ValueText = AppointmentsFilterManager.Current.To.ToShortDateString();

            // The absence row is hidden for this application type only.
            if (CoreContext.Current.ApplicationType == ApplicationType.dallaTec_Managers)
            {
                view.FindViewById(Resource.Id.lay_enable_absence).Visibility = ViewStates.Gone;
            }
            // Dependent switches are made visible here when their parent type is enabled; nothing
            // in this method hides them.
            if (_swEnableAppointments.Checked)
            {
                _swAbsences.Visibility = ViewStates.Visible;
            }

            if (_swEnableHearings.Checked)
            {
                _swOwn.Visibility = ViewStates.Visible;
            }

            if (_swEnableToDo.Checked)
            {
                _swDones.Visibility = ViewStates.Visible;
            }
            
        }

        public async void UpdateCalendarAsync(DateTime dt)
        {
            // Example: a month change takes number 1, and a date tap takes number 2 before the
            // first fetch returns; when fetch 1 completes, 1 != 2 and its dates are discarded.
            var request = ++_busyDatesRequest;
            var dates = await RepoManager.AppointmentRepo.MonthBusyDates(dt);
            // Only the latest request sets the markers; an earlier one that ends later is dropped.
            if (request != _busyDatesRequest)
                return;
            // The predicate captures this month's list. A date counts as busy when any entry falls
            // on the same calendar day, ignoring the time of day, and an empty list marks no day.
            _calendar.HasDateAnEvent = date =>
            {
                var result = false;
                dates.ForEach(d => result |= d.Date == date.Date);
                return result;
            };
        }
        
        /// <summary>
        /// Refreshes the markers for the tapped date's month and moves the filter to that date. It
        /// then redraws both buttons from whatever From and To the manager holds after that
        /// assignment, and finally tells the host.
        /// </summary>
        private void OnCalendarDateClick(DateTime dt)
        {
            UpdateCalendarAsync(dt);
            AppointmentsFilterManager.Current.Date = dt;
            _btnFromDate.ValueText = AppointmentsFilterManager.Current.From.ToShortDateString();
            _btnToDate.ValueText = AppointmentsFilterManager.Current.To.ToShortDateString();
            Parent.OnCalendarDateClicked();
        }

        /// <summary>
        /// Resets the range to today through seven days later (3 March gives 3 to 10 March) and
        /// moves the calendar back to today.
        /// </summary>
        private void OnTodayLabelClick(object sender, EventArgs e)
        {
            AppointmentsFilterManager.Current.From = DateTime.Today;
            AppointmentsFilterManager.Current.To = DateTime.Today.AddDays(7);
            _btnFromDate.ValueText = AppointmentsFilterManager.Current.From.ToShortDateString();
            _btnToDate.ValueText = AppointmentsFilterManager.Current.To.ToShortDateString();
            _calendar.Date = DateTime.Today;
        }

        /// <summary>
        /// Canceled appointments are added and removed together with ordinary appointments, so one
        /// switch governs both types.
        /// </summary>
        private void OnEnableAppointmentClick(object sender, EventArgs e)
        {
            if (_swEnableAppointments.Checked)
            {
                AppointmentsFilterManager.Current.AvailableTypes.Add(AppointmentType.Appointment);
                AppointmentsFilterManager.Current.AvailableTypes.Add(AppointmentType.Canceled);
            }
            else
            {
                AppointmentsFilterManager.Current.AvailableTypes.Remove(AppointmentType.Appointment);
                AppointmentsFilterManager.Current.AvailableTypes.Remove(AppointmentType.Canceled);
            }
        }

        private void OnEnableAbsenceClick(object sender, EventArgs e)
        {
            if (_swAbsences.Checked)
            {
                AppointmentsFilterManager.Current.AvailableTypes.Add(AppointmentType.Absence);
            }
            else
            {
                AppointmentsFilterManager.Current.AvailableTypes.Remove(AppointmentType.Absence);
            }
        }

        private void OnEnableToDoClick(object sender, EventArgs e)
        {
            if (_swEnableToDo.Checked)
            {
                AppointmentsFilterManager.Current.AvailableTypes.Add(AppointmentType.Todo);
                // The done-items switch only matters for to-do items, so it expands and collapses
                // with the to-do type; the hearings handler does the same for the own-hearings
                // switch.
                AnimationUtils.Expand(_swDones, Resources.GetInteger(Resource.Integer.anim_duration_long));
            }
            else
            {
                AppointmentsFilterManager.Current.AvailableTypes.Remove(AppointmentType.Todo);
                AnimationUtils.Collapse(_swDones, Resources.GetInteger(Resource.Integer.anim_duration_long));
            }
        }

        private void OnEnableHearingsClick(object sender, EventArgs e)
        {
            if (_swEnableHearings.Checked)
            {
                AppointmentsFilterManager.Current.AvailableTypes.Add(AppointmentType.Hearing);
                AnimationUtils.Expand(_swOwn, Resources.GetInteger(Resource.Integer.anim_duration_long));
            }
            else
            {
                AppointmentsFilterManager.Current.AvailableTypes.Remove(AppointmentType.Hearing);
                AnimationUtils.Collapse(_swOwn, Resources.GetInteger(Resource.Integer.anim_duration_long));
            }
        }

        private void OnOnlyFutureEventsClick(object sender, EventArgs e)
        {
            // Turning on future-only events also turns off an active date filter. Toggle does not
            // raise Click, so OnEnableDateFilterClick does not run, and the date layout is hidden
            // here directly, without animation.
            if (_swEnableDateFilter.Checked && _swOnlyFutureEvents.Checked)
            {
                _swEnableDateFilter.Toggle();
                _lyDatesFilters.Visibility = ViewStates.Gone;
            }

            // Whatever the new switch state, the range becomes now through one month ahead,
            // including the time of day.
            AppointmentsFilterManager.Current.From = DateTime.Now;
            AppointmentsFilterManager.Current.To = DateTime.Now.AddMonths(1);

            AppointmentsFilterManager.Current.OnlyNextEvents = _swOnlyFutureEvents.Checked;
            _btnFromDate.ValueText = AppointmentsFilterManager.Current.From.ToShortDateString();
            _btnToDate.ValueText = AppointmentsFilterManager.Current.To.ToShortDateString();
        }

        private void OnEnableDateFilterClick(object sender, EventArgs e)
        {
            // Enabling starts from a default range of today plus seven days. Disabling widens the
            // range to MinValue..MaxValue, so no date bounds the results.
            if (_swEnableDateFilter.Checked)
            {
                AnimationUtils.Expand(_lyDatesFilters, Resources.GetInteger(Resource.Integer.anim_duration_long));

                AppointmentsFilterManager.Current.From = DateTime.Today;
                AppointmentsFilterManager.Current.To = DateTime.Today.AddDays(7);
                _btnFromDate.ValueText = AppointmentsFilterManager.Current.From.ToShortDateString();
                _btnToDate.ValueText = AppointmentsFilterManager.Current.To.ToShortDateString();
            }
            else
            {
                AnimationUtils.Collapse(_lyDatesFilters, Resources.GetInteger(Resource.Integer.anim_duration_long));
                AppointmentsFilterManager.Current.From = DateTime.MinValue;
                AppointmentsFilterManager.Current.To = DateTime.MaxValue;
            }
        }

        /// <summary>
        /// Opens the picker on the current From. Android's DatePickerDialog counts months from
        /// zero, hence Month - 1 (March, month 3, is passed as 2).
        /// </summary>
        private void OnFromDateButtonClickHandler(object sender, System.EventArgs evnt)
        {
            var currDate = AppointmentsFilterManager.Current.From;
            new DatePickerDialog(Activity, (s, e) =>
            {
                AppointmentsFilterManager.Current.From = e.Date;
                _btnFromDate.ValueText = AppointmentsFilterManager.Current.From.ToShortDateString();
                CheckIfDateRangeIsConsistent(_btnFromDate);
            }, currDate.Year, currDate.Month - 1, currDate.Day).Show();
        }

        private void OnToDateButtonClickHandler(object sender, System.EventArgs evnt)
        {
            var currDate = AppointmentsFilterManager.Current.To;
            // Works like the From handler, except that the range check runs before the button text
            // is updated; the check reads only the filter, so the order does not change its
            // outcome.
            new DatePickerDialog(Activity, (s, e) =>
            {
                AppointmentsFilterManager.Current.To = e.Date;
                CheckIfDateRangeIsConsistent(_btnToDate);
                _btnToDate.ValueText = AppointmentsFilterManager.Current.To.ToShortDateString();
            }, currDate.Year, currDate.Month - 1, currDate.Day).Show();
        }

        /// <summary>
        /// The dialog starts from the current categories and, on confirm, replaces
        /// AvailableCategory with a new list of the chosen items.
        /// </summary>
        private void ShowAllCategoriesPopup(object sender, EventArgs e)
        {
            var title = ApplicationUtils.Context.GetString(Resource.String.hint_categories);
            DialogUtils.ShowFragmentDialog(new DialogUtils.CheckBoxListViewDialogFragment<SystemTableEntity>(Activity, AppointmentsFilterManager.Current.AvailableCategory, false, false, true, title, item => item.ToString(),
                result => AppointmentsFilterManager.Current.AvailableCategory = result.ToList()), Activity, DialogUtils.CategoryFragmentTag);
        }

        /// <summary>
        /// The chosen resources replace the filter's list and the filter is stored. If
        /// HasUnavailableResources then reports any, the user is asked whether to open
        /// SettingsActivity to configure them.
        /// </summary>
        private void ShowResourcesPopup(object sender, EventArgs e)
        {
            UIUtils.ShowResourcesSelector(Activity, AppointmentsFilterManager.Current.AvailableResources, result =>
            {
                AppointmentsFilterManager.Current.AvailableResources = result.ToList();
                AppointmentsFilterManager.Current.StoreFilter(null);
                if (AppointmentsFilterManager.Current.HasUnavailableResources())
                {
                    DialogUtils.ShowDialog(Activity, Resource.String.message_warning_unavailable_resource, Resource.String.question_configure_resources, true, Resource.String.message_positive_yes, Resource.String.message_negative_no,
                            () =>
                            {
                                Intent i = new Intent(Activity, typeof(SettingsActivity));
                                StartActivity(i);
                            });
                }                
            });
        }

        #region Utils
        /// <summary>
        /// Only the edited button is flagged when From is after To; once the order is restored,
        /// both flags are cleared, so a mark left on the other button also goes. Example: From 10
        /// March and To 5 March flags the edited button; changing To to 12 March clears both. Equal
        /// dates count as consistent.
        /// </summary>
        void CheckIfDateRangeIsConsistent(global::CommonDroid.Views.DateChooserButtonView editedButton)
        {
            if (AppointmentsFilterManager.Current.From.CompareTo(AppointmentsFilterManager.Current.To) > 0)
            {
                editedButton.Invalidate = true;
            }
            else
            {
                _btnFromDate.Invalidate = false;
                _btnToDate.Invalidate = false;
            }
        }

        #endregion

        /// <summary>
        /// Contract the hosting component implements to be told about calendar date taps.
        /// </summary>
        public interface IParent
        {
            /// <summary>
            /// When calendar component receives an acton on date press
            /// </summary>
            void OnCalendarDateClicked();
        }
    }
}
