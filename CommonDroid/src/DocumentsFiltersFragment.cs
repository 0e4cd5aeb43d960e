/*
 * Documents filter panel that edits RepoManager.DocumentRepo.Filter in place: switches for mail
 * and in-document search, an optional date range, and folder and resource pickers. OnViewCreated
 * records the filter's folder and calls ResetComponents, which copies the filter into the controls
 * and turns the date filter off. From then on, each handler writes its change straight into the
 * shared filter.
 */
using Android.OS;
using Android.Views;
using CommonDroid.Fragments;
using CommonDroid.Utils;
using Core;
using Core.Repository;
using Domain;
using System;
using System.Linq;
using Core.Utils;
using CommonDroid.Views;

namespace CommonDroid
{
    public partial class DocumentsFiltersFragment : BaseFragment<DocumentsFiltersFragment.IParent>
    {
        private View _btnResetFilter;
        private View _datesContainer;
        private global::Android.Widget.Switch _swIncludeMail;
        private global::Android.Widget.Switch _swFindInDocument;
        private global::Android.Widget.Switch _enableDatesFilter;
        private DateChooserButtonView _btnFrom;
        private DateChooserButtonView _btnTo;
        private ListChooserButtonView _lcbFolder;
        private ListChooserButtonView _lcbOwner;
        /// <summary>
        /// Folder id the filter held when the view was created; the back control restores it.
        /// </summary>
        private int _initialFolderId;

        
        public static DocumentsFiltersFragment NewInstance()
        {
            return new DocumentsFiltersFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            
            var view = inflater.Inflate(Resource.Layout.content_documents_filters, container, false);
            _swIncludeMail = view.FindViewById<global::Android.Widget.Switch>(Resource.Id.chk_document_filter_search_in_mail);
            _swFindInDocument = view.FindViewById<global::Android.Widget.Switch>(Resource.Id.chk_document_filter_search_in_document);
            _btnFrom = view.FindViewById<DateChooserButtonView>(Resource.Id.btn_from_date);
            _btnTo = view.FindViewById<DateChooserButtonView>(Resource.Id.btn_to_date);
            _lcbFolder = view.FindViewById<ListChooserButtonView>(Resource.Id.btn_folders);
            _lcbOwner = view.FindViewById<ListChooserButtonView>(Resource.Id.btn_ownwes);
            _btnResetFilter = view.FindViewById(Resource.Id.ly_back);
            _enableDatesFilter = view.FindViewById<global::Android.Widget.Switch>(Resource.Id.sw_dates_filters);
            _datesContainer = view.FindViewById(Resource.Id.ly_enable_date_filters);
            // These use CheckedChange, so they also run when code sets Checked, as ResetComponents
            // does.
            _swIncludeMail.CheckedChange += HandleIncludeMailChange;
            _swFindInDocument.CheckedChange += HandleFindInDocumentChange;
            _btnFrom.Click += HandleFromDateClick;
            _btnTo.Click += HandleToDateClick;
            _lcbFolder.Click += HandleFolderClick;
            _lcbOwner.Click += HandleResourcesClick;
            // The back control resets the switches, the folder and the dates; the folder goes back to
            // the one the view was created with (a case's own documents keep their case).
            // AvailableResources keeps its value.
            _btnResetFilter.Click += (sender, e) => {
                RepoManager.DocumentRepo.Filter.FolderId = _initialFolderId;
                ResetComponents();
            };
            _enableDatesFilter.CheckedChange += (sender, e) =>
            {
                SetDates(e.IsChecked);
            };
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // Captured before ResetComponents runs, so the back control can return to this folder
            // later.
            _initialFolderId = RepoManager.DocumentRepo.Filter.FolderId;
            ResetComponents();
        }

        private void ResetComponents()
        {
            // The folder button shows the generic title rather than a folder name, even when
            // FolderId is set.
            _lcbFolder.Text = GetString(Resource.String.title_folders);
            _btnTo.ValueText = RepoManager.DocumentRepo.Filter.To.ToShortDateString();
            _btnFrom.ValueText = RepoManager.DocumentRepo.Filter.From.ToShortDateString();
            _swFindInDocument.Checked = RepoManager.DocumentRepo.Filter.SearchInDocuments;
            _swIncludeMail.Checked = RepoManager.DocumentRepo.Filter.SearchInEmail;
            // Setting Checked to false raises CheckedChange only if the switch was on. The
            // explicit SetDates(false) below covers the case where it was already off, so the
            // range always ends up unbounded and any range the filter held is discarded.
            _enableDatesFilter.Checked = false;
            SetDates(false);
        }

        private void SetDates(bool enabled)
        {
            // Enabling sets the last two months up to now (on 15 May: 15 March to 15 May, times of
            // day included); disabling uses MinValue..MaxValue, meaning no bound.
            if(enabled)
            {
                AnimationUtils.Expand(_datesContainer, 400);
                RepoManager.DocumentRepo.Filter.From = DateTime.Now.AddMonths(-2);
                RepoManager.DocumentRepo.Filter.To = DateTime.Now;
            }
            else
            {
                AnimationUtils.Collapse(_datesContainer, 400);
                RepoManager.DocumentRepo.Filter.From = DateTime.MinValue;
                RepoManager.DocumentRepo.Filter.To = DateTime.MaxValue;
            }
            _btnTo.ValueText = RepoManager.DocumentRepo.Filter.To.ToShortDateString();
            _btnFrom.ValueText = RepoManager.DocumentRepo.Filter.From.ToShortDateString();
        }

        private void HandleFromDateClick(object sender, System.EventArgs evt)
        {
            var currDate = RepoManager.DocumentRepo.Filter.From;
            // Month - 1 because the picker counts months from zero; the button shows the picked
            // date before it is stored and checked.
            new global::Android.App.DatePickerDialog(Activity, (s, e) =>
            {
                _btnFrom.ValueText = e.Date.ToShortDateString();
                RepoManager.DocumentRepo.Filter.From = e.Date;
                CheckIfDateRangeIsConsistent(_btnFrom);
            }, currDate.Year, currDate.Month - 1, currDate.Day).Show();
        }

        private void HandleToDateClick(object sender, System.EventArgs evt)
        {
            var currDate = RepoManager.DocumentRepo.Filter.To;
            new global::Android.App.DatePickerDialog(Activity, (s, e) =>
            {
                _btnTo.ValueText = e.Date.ToShortDateString();
                RepoManager.DocumentRepo.Filter.To = e.Date;
                CheckIfDateRangeIsConsistent(_btnTo);
            }, currDate.Year, currDate.Month - 1, currDate.Day).Show();
        }

        private void HandleResourcesClick(object sender, System.EventArgs e)
        {

            var title = ApplicationUtils.Context.GetString(Resource.String.title_resources);
            // On confirm, the chosen resources replace AvailableResources with a new list; nothing
            // else in the filter changes.
            DialogUtils.ShowFragmentDialog(new DialogUtils.CheckBoxListViewDialogFragment<Domain.Resource>(Activity, RepoManager.DocumentRepo.Filter.AvailableResources, false, false, true, title, item => item.ToString(),
               result => RepoManager.DocumentRepo.Filter.AvailableResources = result.ToList()), Activity, DialogUtils.ResourceFragmentTag);
        }

        /// <summary>
        /// Loads every folder first, then shows them in a single-choice dialog; the choice stores
        /// the folder's ServerId in the filter and its Name on the button.
        /// </summary>
        private async void HandleFolderClick(object sender, System.EventArgs e)
        {
            var title = ApplicationUtils.Context.GetString(Resource.String.title_folders);
            var dataSource = await RepoManager.FolderRepo.GetAllAsync();
            DialogUtils.ShowFragmentDialog(new DialogUtils.ListViewDialogFragment<Folder>(Activity, dataSource.ToList(), false, false, title, true, 
                (Folder result, int position) =>
                {
                    RepoManager.DocumentRepo.Filter.FolderId = result.ServerId;
                    _lcbFolder.Text = result.Name;
                }), Activity, DialogUtils.AppointmentFolderChooserFragmentTag);
        }

        /// <summary>
        /// Static because it touches only the shared repository filter, not the fragment.
        /// </summary>
        private static void HandleFindInDocumentChange(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            RepoManager.DocumentRepo.Filter.SearchInDocuments = e.IsChecked;
        }
        private static void HandleIncludeMailChange(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
        {
            RepoManager.DocumentRepo.Filter.SearchInEmail = e.IsChecked;
        }


        /// <summary>
        /// Flags only the edited button when From is after To, and clears both flags once the order
        /// is valid again; equal dates pass.
        /// </summary>
        void CheckIfDateRangeIsConsistent(DateChooserButtonView editedButton)
        {
            if (RepoManager.DocumentRepo.Filter.From.CompareTo(RepoManager.DocumentRepo.Filter.To) > 0)
            {
                editedButton.Invalidate = true;
            }
            else
            {
                _btnFrom.Invalidate = false;
                _btnTo.Invalidate = false;
            }
        }
    }
}
