/*
 * Lets the user edit the case filter held by the parent's CasesService. A switch turns date
 * filtering on or off and expands or collapses the date panel, two date buttons open Android date
 * pickers, and a button opens a resource selector. Every control writes straight into
 * Parent.CaseService.CasesFilter through the Filter property, so the fragment keeps no copy of its
 * own. OnCreateView only finds views and wires handlers. OnViewCreated awaits
 * InitializeFiltersAsync before reading the filter, so the labels and switch show the filter's
 * values only once that call completes.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;
using Core.Repository;
using Domain;

namespace CommonDroid.Fragments
{
    public class CasesFiltersFragment : BaseFragment<CasesFiltersFragment.IParent>
    {
        private View _btResources;
        private Switch _swEnableDateFilter;
        private LinearLayout _lyDatesFilters;
        private DateChooserButtonView _btnToDate;
        private DateChooserButtonView _btnFromDate;

        public static CasesFiltersFragment NewInstance()
        {
            return new CasesFiltersFragment();
        }

        //Proxy property to current filter
        private Core.CasesFilter Filter => Parent.CaseService.CasesFilter;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.CasesFilters, container, false);

            _btnToDate = view.FindViewById<DateChooserButtonView>(Resource.Id.btnToDate);
            _btnFromDate = view.FindViewById<DateChooserButtonView>(Resource.Id.btnFromDate);

            _btResources = view.FindViewById(Resource.Id.btResources);

            _swEnableDateFilter = view.FindViewById<Switch>(Resource.Id.swEnableDateFilter);
            _lyDatesFilters = view.FindViewById<LinearLayout>(Resource.Id.lyDatesFilters);

            // Click is used rather than a checked-change event, so setting Checked in code in
            // OnViewCreated does not fire it; that is why ToggleDatesFilter is also called there
            // directly.
            _swEnableDateFilter.Click += OnEnableDateFilterClick;
            _btnToDate.Click += OnToDateButtonClickHandler;
            _btnFromDate.Click += OnFromDateButtonClickHandler;

            _btResources.Click += ShowResourcesPopup;

            return view;
        }

        /// <summary>
        /// Runs after OnCreateView, so the view fields it writes to are already assigned.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            await Parent.CaseService.InitializeFiltersAsync();
            _btnFromDate.ValueText = Filter.FromDate.ToShortDateString();
            _btnToDate.ValueText = Filter.ToDate.ToShortDateString();
            _swEnableDateFilter.Checked = Filter.FilterByDates;
            // Besides animating the panel, this writes the switch state back into
            // Filter.FilterByDates, which here is the same value just read at the line above.
            ToggleDatesFilter();
        }

        private void OnEnableDateFilterClick(object sender, EventArgs e)
        {
            ToggleDatesFilter();
        }

        private void OnFromDateButtonClickHandler(object sender, EventArgs evnt)
        {
            var currDate = Filter.FromDate;
            // DatePickerDialog takes zero-based months while DateTime.Month is 1 to 12. For
            // example, 5 March opens the picker with year, 2, 5.
            var picker = new DatePickerDialog(Activity,
                (s, e) =>
                {
                    Filter.FromDate = e.Date;
                    _btnFromDate.ValueText = Filter.FromDate.ToShortDateString();

                    // The check only restyles labels, so running it after the text update here, or
                    // before it as the To handler does, gives the same result.
                    CheckIfDateRangeIsConsistent(_btnFromDate);
                }, currDate.Year, currDate.Month - 1, currDate.Day);

            picker.Show();
        }

        private void OnToDateButtonClickHandler(object sender, EventArgs evnt)
        {
            var currDate = Filter.ToDate;
            var picker = new DatePickerDialog(Activity,
                (s, e) =>
                {
                    Filter.ToDate = e.Date;

                    CheckIfDateRangeIsConsistent(_btnToDate);

                    _btnToDate.ValueText = Filter.ToDate.ToShortDateString();
                }, currDate.Year, currDate.Month - 1, currDate.Day);
            picker.Show();
        }

        private void ShowResourcesPopup(object sender, EventArgs e)
        {
            // The selector starts from the current list, and the callback replaces
            // Filter.AvailableResources with a new list built from whatever it returns.
            UIUtils.ShowResourcesSelector(Activity, Filter.AvailableResources,
                result => { Filter.AvailableResources = result.ToList(); });
        }

        /// <summary>
        /// When From is later than To, only the button just changed is flagged, and the other keeps
        /// its style. Once the range is consistent again, both are cleared. For example, with From
        /// 10 June, setting To to 5 June flags To; moving From to 1 June clears both. Equal dates
        /// compare as 0 and count as consistent.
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
        /// Shared by the switch click and the initial load. It keeps Filter.FilterByDates equal to
        /// the switch and animates the date panel over the duration taken from the
        /// cardview_animation_duration resource.
        /// </summary>
        private void ToggleDatesFilter()
        {
            Filter.FilterByDates = _swEnableDateFilter.Checked;
            if (_swEnableDateFilter.Checked)
            {
                AnimationUtils.Expand(_lyDatesFilters, Resources.GetInteger(Resource.Integer.cardview_animation_duration));
            }
            else
            {
                AnimationUtils.Collapse(_lyDatesFilters, Resources.GetInteger(Resource.Integer.cardview_animation_duration));
            }
        }

        /// <summary>
        /// Implemented by the host, which gives the fragment access to the shared service whose
        /// filter it edits.
        /// </summary>
        public interface IParent
        {
            CasesService CaseService { get; }
        }
    }
}
