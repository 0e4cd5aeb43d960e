/*
 * Shows a case's activities list with a collapsible filter panel. The date switch, the from/to
 * dates, the responsible resource and the category are all written straight into the
 * CaseActivitiesFilter held by the parent's CaseService, and no query runs until the submit button
 * calls ApplyActivitiesFilters. After that, the adapter is notified and its count picks the UI
 * state. Tapping an item loads the full appointment and passes it to the parent. Every async
 * handler checks Activity after its await, because the fragment may have been detached in the
 * meantime.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;
using Core.Repository;
using Core.Utils;
using Domain;
using static CommonDroid.Utils.DialogUtils;

namespace CommonDroid.Fragments
{
	public sealed class CaseDetailsActivitiesFragment : BaseFragment<CaseDetailsActivitiesFragment.IParent>
	{
		private View _filterContainer;
		private Switch _swEnabledDateFilter;
		private LinearLayout _lyDatesFilters;
		private ListChooserButtonView _btResources;
		private ListChooserButtonView _btCategory;
		private DateChooserButtonView _btnToDate;
		private DateChooserButtonView _btnFromDate;
		private AppointmentItemAdapter _adapter;

		/// <summary>
		/// Not cached: each access reads the parent's service, so the filter values live in the
		/// service rather than in this fragment.
		/// </summary>
		private CaseActivitiesFilter Filter => Parent.CaseService.CaseActivitiesFilter;

		public static CaseDetailsActivitiesFragment NewInstance()
		{
			var args = new Bundle();
			return new CaseDetailsActivitiesFragment {Arguments = args};
		}

		public override View OnCreateView(
			LayoutInflater inflater,
			ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.f_case_details_activities, container, false);
			Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);

			// The ids follow the order used by the other fragments here: loading, failure,
			// content, and optionally empty. UiState assignments in this class switch between
			// them.
			InitStates(view, Resource.Id.uc_loading, Resource.Id.uc_failure, Resource.Id.lv_appointments, Resource.Id.uc_empty);
			_filterContainer = view.FindViewById(Resource.Id.lyFilterParameters);
			view.FindViewById(Resource.Id.btnFiltersToggle).Click += BtnToggleFilter_Click;
			view.FindViewById(Resource.Id.btnSubmit).Click += BtnSearch_Click;
			// The OK button inside the panel reuses the toggle handler. Since the panel is open
			// when OK is tapped, this collapses it.
			view.FindViewById(Resource.Id.btnOK).Click += BtnToggleFilter_Click;
			_swEnabledDateFilter = view.FindViewById<Switch>(Resource.Id.swFilterByDate);
			_btnToDate = view.FindViewById<DateChooserButtonView>(Resource.Id.dtToDate);
			_btnFromDate = view.FindViewById<DateChooserButtonView>(Resource.Id.dtFromDate);
			_btResources = view.FindViewById<ListChooserButtonView>(Resource.Id.dbResources);
			_btCategory = view.FindViewById<ListChooserButtonView>(Resource.Id.dbCategories);
			_lyDatesFilters = view.FindViewById<LinearLayout>(Resource.Id.lyDatesFilter);

			// The switch must be set before ToggleDatesFilter, which reads Checked, writes it back
			// to the filter, and expands or collapses the date row to match.
			_swEnabledDateFilter.Checked = Filter.FilterByDates;
			ToggleDatesFilter();
			_btnToDate.ValueText = Filter.ToDate.ToShortDateString();
			_btnFromDate.ValueText = Filter.FromDate.ToShortDateString();

			_swEnabledDateFilter.Click += OnEnableDateFilterClick;
			_btnToDate.Click += OnToDateButtonClickHandler;
			_btnFromDate.Click += OnFromDateButtonClickHandler;
			_btResources.Click += ShowResourcesPopup;
			_btCategory.Click += ShowCategoriesPopup;

			var resultsLV = view.FindViewById<ListView>(Resource.Id.lv_appointments);
			// The adapter is built once over the service's CaseActivities. BtnSearch_Click only
			// calls NotifyDataSetChanged on it and never creates a new adapter.
			_adapter = new AppointmentItemAdapter(Activity, Parent.CaseService.CaseActivities);
			resultsLV.Adapter = _adapter;
			resultsLV.ItemClick += LvResults_ItemClick;

			return view;
		}

		private void OnFromDateButtonClickHandler(object sender, EventArgs evnt)
		{
			var date = Filter.FromDate;
			// DatePickerDialog takes a zero-based month, hence Month - 1; for example, 15 March is
			// passed as 2015-ish year, month 2, day 15. e.Date in the callback is an ordinary
			// DateTime again.
			new DatePickerDialog(Activity, (s, e) =>
			{
				Filter.FromDate = e.Date;
				_btnFromDate.ValueText = Filter.FromDate.ToShortDateString();
				CheckIfDateRangeIsConsistent(_btnFromDate);

			}, date.Year, date.Month - 1, date.Day).Show();
		}

		private void OnToDateButtonClickHandler(object sender, EventArgs evnt)
		{
			var date = Filter.ToDate;
			new DatePickerDialog(Activity, (s, e) =>
			{
				Filter.ToDate = e.Date;
				CheckIfDateRangeIsConsistent(_btnToDate);
				_btnToDate.ValueText = Filter.ToDate.ToShortDateString();

			}, date.Year, date.Month - 1, date.Day).Show();
		}

		/// <summary>
		/// A "-" entry with ServerId -1 is put first; choosing it clears Responsible to null (no
		/// resource filter). Any other choice filters by the resource's Signature.
		/// </summary>
		private async void ShowResourcesPopup(object sender, EventArgs e)
		{
			var title = ApplicationUtils.Context.GetString(Resource.String.header_resources);
			var resources = await RepoManager.ResourceRepo.FilterByPermission(true);
			// The user may have left the screen meanwhile.
			if (Activity == null) return;
			resources.Insert(0, new Domain.Resource { ServerId = -1, Name = "-" });
			DialogUtils.ShowFragmentDialog(new ListViewDialogFragment<Domain.Resource>(Activity, resources, false, false,
				title, true, (result, position) =>
				{
					Filter.Responsible = result.ServerId == -1 ? null : result.Signature;
					_btResources.Text = result.Name;
				}), Activity, "1");
		}

		private async void ShowCategoriesPopup(object sender, EventArgs e)
		{
			var title = ApplicationUtils.Context.GetString(Resource.String.header_categories);
			try
			{
				var items = await Parent.CaseService.GetAvailableActivitiesCategoriesAsync();
				if (Activity == null) return;
				// Same pattern as the resource popup: the "-1" key is a first-row "no category"
				// choice that maps to a null Category.
				items.Insert(0, new Pair<string, string> { First = "-1", Second = "-" });
				DialogUtils.ShowFragmentDialog(new ListViewDialogFragment<Pair<string, string>>(Activity, items,
					false, false,
					title, true, (result, position) =>
					{

						Filter.Category = result.First == "-1" ? null : result.First;
						_btCategory.Text = result.Second;
					}, i => i.Second), Activity, "1");
			}
			catch
			{
				// Any failure while fetching categories shows a toast, but only if the fragment is
				// still attached.
				if (Activity != null)
					Toast.MakeText(Activity, Resource.String.categories_not_found_error, ToastLength.Short).Show();
			}

		}

		/// <summary>
		/// If From is later than To, only the button just changed is flagged. Once the range is
		/// valid, both flags are cleared, because the other button may have been flagged earlier.
		/// Example: From set to the 10th with To on the 5th flags From; then setting To to the 12th
		/// clears both. Equal dates count as consistent.
		/// </summary>
		private void CheckIfDateRangeIsConsistent(DateChooserButtonView changedButton)
		{
			if (Filter.FromDate.CompareTo(Filter.ToDate) > 0)
				changedButton.Invalidate = true;
			else
			{
				_btnFromDate.Invalidate = false;
				_btnToDate.Invalidate = false;
			}
		}


		/// <summary>
		/// The panel counts as closed only when its Visibility is Gone; any other state collapses
		/// it.
		/// </summary>
		private void BtnToggleFilter_Click(object sender, EventArgs e)
		{
			if (_filterContainer.Visibility == ViewStates.Gone)
			{
				AnimationUtils.Expand(_filterContainer, Activity.Resources.GetInteger(Resource.Integer.slow_transition));
			}
			else
			{
				AnimationUtils.Collapse(_filterContainer, Activity.Resources.GetInteger(Resource.Integer.slow_transition));
			}
		}

		/// <summary>
		/// Closes the panel and shows loading, then applies the filter. An empty adapter gives
		/// NoResults, and any exception gives Failure.
		/// </summary>
		private async void BtnSearch_Click(object sender, EventArgs e)
		{
			AnimationUtils.Collapse(_filterContainer, Activity.Resources.GetInteger(Resource.Integer.slow_transition));
			UiState = UiState.Loading;
			try
			{
				await Parent.CaseService.ApplyActivitiesFilters();
				_adapter.NotifyDataSetChanged();
				UiState = _adapter.Count > 0 ? UiState.Success : UiState.NoResults;
			}
			catch
			{
				UiState = UiState.Failure;
			}
		}

		private async void LvResults_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position indexes the service list directly, the same list the adapter was given.
			// Null entries are ignored.
			var appointment = Parent.CaseService.CaseActivities[e.Position];
			if (appointment == null) return;
			appointment = await Parent.CaseService.GetAppointmentAsync(appointment);
			if (Activity == null) return;
			// A null result from GetAppointmentAsync means the appointment could not be found, so
			// a toast is shown instead of opening it.
			if (appointment == null)
			{
				Toast.MakeText(Activity, Resource.String.appointment_not_found_error, ToastLength.Short).Show();
				return;
			}
			Parent.OnAppointmentClick(appointment);
		}

		private void OnEnableDateFilterClick(object sender, EventArgs e)
		{
			ToggleDatesFilter();
		}


		/// <summary>
		/// Keeps Filter.FilterByDates in step with the switch, and shows or hides the date row to
		/// match.
		/// </summary>
		private void ToggleDatesFilter()
		{
			Filter.FilterByDates = _swEnabledDateFilter.Checked;
			if (_swEnabledDateFilter.Checked)
				AnimationUtils.Expand(_lyDatesFilters, Resources.GetInteger(Resource.Integer.medium_transition));
			else
				AnimationUtils.Collapse(_lyDatesFilters, Resources.GetInteger(Resource.Integer.medium_transition));
		}

		/// <summary>
		/// The host provides the CaseService shared with the other case-detail fragments and
		/// receives tapped appointments.
		/// </summary>
		public interface IParent
		{
			CaseService CaseService { get; }
			void OnAppointmentClick(Appointment appointment);
		}
	}
}
