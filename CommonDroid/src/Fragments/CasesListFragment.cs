/*
 * Shows the paged list of cases with text search, a filters button and pull-to-refresh. Items come
 * from the parent's CasesService.CasesPagedEnumerable through CaseItemPagedAdapter. ReloadCases
 * resets the enumerable and asks the adapter for the next page. The adapter's PageLoaded event
 * then sets the UI state and reports the first case, or an empty list, to the parent. Search text
 * is written into CasesFilter.SearchString, and a 600 ms delay lets a newer keystroke cancel an
 * older search before it reloads.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Extensions;
using CommonDroid.Utils;
using Core;
using Core.Utils;
using Domain;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using System.Threading;

namespace CommonDroid.Fragments
{
	public sealed class CasesListFragment : BaseFragment<CasesListFragment.IParent>
	{
		public interface IParent
		{
			void OnCaseSelected(Folder @case);
			void OnNoCaseInList();
			void OnDrawerButtonClicked();
			void OnFiltersRequested();
			void OnTextSearchFirstItem(Folder @case);
			void FirstLoadFinished(Folder @case);

			CasesService CaseService { get; }
		}
		
		private ListView _lvCases;
		private CaseItemPagedAdapter _caseAdapter;
		private CasesService _service;

		/// <summary>
		/// Holds the source of the latest search only; each new keystroke cancels the previous one
		/// and replaces it.
		/// </summary>
		private CancellationTokenSource _searchCancellationTokenSource;

		public static CasesListFragment NewInstance()
		{
			return new CasesListFragment();
		}
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// AdjustPan shifts the window instead of resizing it when the keyboard opens for the
			// search field.
			Activity.Window.SetSoftInputMode(SoftInput.AdjustPan);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var rootView = inflater.Inflate(Resource.Layout.fragment_cases_list, container, false);
            InitStates(rootView, Resource.Id.cases_container, Resource.Id.state_failure, Resource.Id.state_no_results, Resource.Id.vs_empty_content);
            var toolbar = rootView.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

			// The title depends on the application type.
			toolbar.SetTitle(CoreContext.Current.ApplicationType == ApplicationType.Legal ? Resource.String.cases_payment_reference : Resource.String.cases_title);
			toolbar.InflateMenu(Resource.Menu.cases_list_item);
			toolbar.MenuItemClick += Toolbar_MenuItemClick;
			toolbar.SetNavigationIcon(Resource.Drawable.ic_menu);
			toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnDrawerButtonClicked));

			var searchMenuItem = toolbar.Menu.FindItem(Resource.Id.menu_search);
			var searchView = searchMenuItem.ActionView.JavaCast<Android.Support.V7.Widget.SearchView>();
			searchView.QueryTextChange += ActionBarSearchView_QueryTextChange;

			// Both swipe layouts, the no-results one and the empty-content one, get the same
			// handler, so refresh works from either state. They reload with showLoadingPanel false
			// and set Failure if the refresh fails.
			var swipeRefreshLayout = rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.state_no_results);
			swipeRefreshLayout.SetColorSchemeColors(Android.Graphics.Color.DarkGreen, Android.Graphics.Color.DarkRed, Android.Graphics.Color.DarkBlue);
			swipeRefreshLayout.Refresh += (sender, e) => { UIUtils.Swipe_RefreshListener(sender, SyncModuleEnum.Cases, async () => { await ReloadCases(false); }, () => { UiState = UiState.Failure; }); };

			swipeRefreshLayout = rootView.FindViewById<SwipeRefreshLayout>(Resource.Id.vs_empty_content);
			swipeRefreshLayout.SetColorSchemeColors(Android.Graphics.Color.DarkGreen, Android.Graphics.Color.DarkRed, Android.Graphics.Color.DarkBlue);
			swipeRefreshLayout.Refresh += (sender, e) => { UIUtils.Swipe_RefreshListener(sender, SyncModuleEnum.Cases, async () => { await ReloadCases(false); }, () => { UiState = UiState.Failure; }); };

			rootView.FindViewById(Resource.Id.marker_reload).Click += async (sender, e) =>
			{
				await ReloadCases(true);
			};

			_lvCases = rootView.FindViewById<ListView>(Resource.Id.lv_cases);
            _lvCases.HideKeyboardOnScroll(Activity);

            _lvCases.ItemClick += OnCaseItemClick;	

			return rootView;
		}
		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			// The service is taken from the parent here, once OnCreateView has run.
			_service = Parent.CaseService;

			_caseAdapter = new CaseItemPagedAdapter(Activity, _service.CasesPagedEnumerable);
            // Only page 1 reports FirstLoadFinished. For example, a first page of 20 items gives
            // FirstLoadFinished(items[0]) and Success, while an empty first page gives
            // FirstLoadFinished(null), then NoResults and OnNoCaseInList.
            _caseAdapter.PageLoaded += (page, items) =>
            {
                if (page == 1)
                {
                    Parent.FirstLoadFinished(items.Any() ? items[0] : null);
                }
                if (items.IsNullOrEmpty())
                {
                    UiState = UiState.NoResults;
                    Parent.OnNoCaseInList();
                }
                else
                {
                    UiState = UiState.Success;
                }
            };
			await ReloadCases(true);
			// The adapter is attached only after the first load has been awaited; until then the
			// search handler returns early because Adapter is null.
			_lvCases.Adapter = _caseAdapter;

			
		}

		private void Toolbar_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			var itemId = e.Item.ItemId;
			switch (itemId)
			{
				case Resource.Id.menu_filter:
					Parent.OnFiltersRequested();
					break;
			}
		}

		/// <summary>
		/// Matches by Id, so the passed case may be a different object; its index in Items is its
		/// row position. Does nothing when the case is null or not among the loaded items.
		/// </summary>
		public void ScrollToCase(Folder @case)
		{
			if (@case == null)
				return;
			Folder foundCase = _service.CasesPagedEnumerable.Items.FirstOrDefault(a => a.Id == @case.Id);
			if (foundCase != null)
			{
				int index = _service.CasesPagedEnumerable.Items.IndexOf(foundCase);
				_lvCases.SetItemChecked(index, true);
				_lvCases.SetSelection(index);
			}
		}

		public async Task ReloadCases(bool showLoadingPanel, CancellationToken? ct = null)
		{
			// The enumerable is reset first, so the load that follows starts over instead of
			// adding to earlier pages.
			_service.CasesPagedEnumerable.Reset();
			if (showLoadingPanel)
				UiState = UiState.Loading;

			try
			{
				await _caseAdapter.LoadNextPageAsync(ct);
			}
			catch
			{
				// Any load failure is reported as a network problem and shows the failure state; a
				// cancelled search is no failure: LoadNextPageAsync returns without one.
				UIUtils.NetworkRequiredDialog(Activity);
				UiState = UiState.Failure;
			}
		}

		private void OnCaseItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			ApplicationUtils.HideKeyboard(Activity);

			if (_service.CasesPagedEnumerable.Items != null)
			{
				// e.Position indexes Items directly, so rows and Items must keep the same order.
				Parent.OnCaseSelected(_service.CasesPagedEnumerable.Items[e.Position]);
			}
		}


		private async void ActionBarSearchView_QueryTextChange(object sender, Android.Support.V7.Widget.SearchView.QueryTextChangeEventArgs e)
		{
			// Text changes before the first load has attached the adapter are ignored.
			if (_lvCases == null || _lvCases.Adapter == null)
				return;

			var enteredText = e.NewText;
			// Empty text is stored as null, so the filter carries no search string.
			Parent.CaseService.CasesFilter.SearchString = string.IsNullOrEmpty(enteredText) ? null : enteredText;
			Parent.CaseService.ResetCases();

			// Cancelling the older token makes its pending search return after the delay. For
			// example, typing "a" then "b" quickly cancels the "a" search, and only "ab" reloads.
			if (_searchCancellationTokenSource != null)
			{
				_searchCancellationTokenSource.Cancel();
			}

			_searchCancellationTokenSource = new CancellationTokenSource();

			await SearchCasesByTextAsync(_searchCancellationTokenSource.Token, showProgressDialog: true);

			// The first item of the current results, or null, goes to the parent, which opens it
			// when a details pane exists.
			Parent.OnTextSearchFirstItem(_service.CasesPagedEnumerable.Items.Any() ? _service.CasesPagedEnumerable.Items[0] : null);
		}

		private async Task SearchCasesByTextAsync(CancellationToken? ct = null, bool showProgressDialog = true, bool forceDbAccess = false)
		{
			if (ct.HasValue)
			{
				// The delay applies only when a token is given; without one the reload starts at
				// once.
				await Task.Delay(600);
				if (ct.Value.IsCancellationRequested)
					return;
			}
			await ReloadCases(true, ct);
			
		}

    }
}
