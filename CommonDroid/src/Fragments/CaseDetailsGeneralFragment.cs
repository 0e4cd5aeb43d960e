/*
 * Shows the general fields of one case as a vertical stack of label and value rows. When the view
 * is created, and again when the reload marker is tapped, LoadGeneralData reads the case held by
 * the parent's CaseService. FillUiFields then appends to the dynamic container one row and one
 * separator for each field that has a value. The UI state moves to Loading, then to Success, or to
 * Failure if building the rows throws.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;
using Core.Utils;
using Domain;
using System;
using System.Text;
using System.Threading.Tasks;

namespace CommonDroid.Fragments
{
    public sealed class CaseDetailsGeneralFragment : BaseFragment<CaseDetailsGeneralFragment.IParent>
    {
        /// <summary>
        /// Host contract. The case is not passed in the arguments; it is read from CaseService.Case
        /// each time the data loads.
        /// </summary>
        public interface IParent
        {
            CaseService CaseService { get; }
        }

        private ViewGroup _lyDynamicContent;

        public static CaseDetailsGeneralFragment NewInstance()
        {
            // The bundle stays empty because the fragment keeps no state of its own and takes
            // everything from the parent.
            Bundle arguments = new Bundle();
            return new CaseDetailsGeneralFragment
            {
                Arguments = arguments
            };
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.fragment_case_details_general, container, false);
            // These ids are the views that InitStates ties to the UiState values set later in
            // LoadGeneralData.
            InitStates(rootView, Resource.Id.cases_container, Resource.Id.state_failure, Resource.Id.scroll_view);

            rootView.FindViewById(Resource.Id.marker_reload).Click += async (sender, e) =>
            {
                await LoadGeneralData();
            };
            // This field is assigned here, before OnViewCreated starts the first load, so
            // FillUiFields has its container on that path.
            _lyDynamicContent = rootView.FindViewById<ViewGroup>(Resource.Id.ly_dynamic_content);

            return rootView;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            await LoadGeneralData();
        }

        private async Task LoadGeneralData()
        {
            UiState = UiState.Loading;
            try
            {
                // Any exception thrown while reading the case or building the views, for example
                // when Case is null, goes to the catch and shows the failure state.
                FillUiFields(Parent.CaseService.Case);
                UiState = UiState.Success;
            }
            catch
            {
                UiState = UiState.Failure;
            }
        }

        /// <summary>
        /// Rows are added in a fixed order: name, then status, subject, category, number, protocol
        /// and start date when each is set, and then the note as its own section. For example, a
        /// case with Name "A" and Status "Open" and nothing else gives four views: name row,
        /// separator, status row, separator.
        /// </summary>
        private void FillUiFields(Folder @case)
        {
            // The name row is added without any check, even when the name is null or empty.
            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.name), @case.Name));
            _lyDynamicContent.AddView(new SeparatorView(Activity));
            if (!string.IsNullOrEmpty(@case.Status))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.cases_status), @case.Status));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            if (!string.IsNullOrEmpty(@case.Subject))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.cases_subject), @case.Subject));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            if (!string.IsNullOrEmpty(@case.Category))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.cases_category), @case.Category));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            if (!string.IsNullOrEmpty(@case.Number))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.cases_case_number), @case.Number));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            if (!string.IsNullOrEmpty(@case.Protocol))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.cases_protocol), @case.Protocol));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            // DateTime.MinValue stands for "no start date"; any other value is formatted through
            // DateTimeUtils.
            if (@case.StartDate != DateTime.MinValue)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.cases_start_date), DateTimeUtils.DateToString(@case.StartDate)));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (!string.IsNullOrEmpty(@case.Note))
            {
                // The note gets a section header and a free-text view instead of a label and value
                // row, so long text is not squeezed into a value column.
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, Activity.GetString(Resource.String.appointment_note)));
                _lyDynamicContent.AddView(new DetailsItemTextView(Activity, @case.Note));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
        }
    }
}
