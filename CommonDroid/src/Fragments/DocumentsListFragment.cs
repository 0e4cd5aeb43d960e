/*
 * Lists documents in a ListView, either from the appointment service's linked documents or page by
 * page from the document repository. OnViewCreated picks the source from the 'ifa' argument, binds
 * an adapter over the shared list and, in repository mode, loads the first page. After that,
 * scrolling to the end and debounced search text load further pages through LoadDocumentsAsync.
 * _updatingList keeps scroll events from starting a second load while one runs, and CheckIfVoid
 * reports an empty list to the parent and switches to the no-results layout.
 */
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Utils;
using Core;
using Core.Repository;
using Core.Repository.CustomRepository;
using Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SearchView = Android.Support.V7.Widget.SearchView;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace CommonDroid.Fragments
{
    public sealed class DocumentsListFragment : BaseFragment<DocumentsListFragment.IParent>
    {
        /// <summary>
        /// Host callbacks; FirstLoadFinished gets the first document, or null, after a load that
        /// started from an empty list.
        /// </summary>
        public interface IParent
        {
            void OnNoDocument();

            void OnDocumentClicked(Domain.Document document);

            void OnShowFiltersRequested();

            void OnDrawerButtonClicked();

            void FirstLoadFinished(Domain.Document firstDocument);
        }
        #region Fields

        ListView _listView;

        /// <summary>
        /// Shared with the adapter, so changes here appear after UpdateListView; item positions
        /// from the ListView index straight into it.
        /// </summary>
        List<Domain.Document> _documentsList;

        DocumentItemAdapter _adapter;

        CancellationTokenSource _searchCancellationTokenSource;

        bool _updatingList;

        /// <summary>
        /// Set while a delayed scroll reposition is pending, so repeated failures schedule only
        /// one.
        /// </summary>
        private bool _movingToTop;

        /// <summary>
        /// Visible row count from the latest scroll event, used when repositioning after a failed
        /// load.
        /// </summary>
        int visibleItems;

        #endregion

        #region Factory

        /// <summary>
        /// Flags are stored under short keys ('sba' for the back arrow, 'sni' for the navigation
        /// icon, 'ifa' for appointment mode) and read back in OnCreateView, OnViewCreated and
        /// LoadDocumentsAsync.
        /// </summary>
        public static DocumentsListFragment NewInstance(bool isFromAppointment, bool showBackArrow, bool showNavigationIcon)
        {
            var bundle = new Bundle();

            bundle.PutBoolean("sba", showBackArrow);
            bundle.PutBoolean("sni", showNavigationIcon);
            bundle.PutBoolean("ifa", isFromAppointment);

            return new DocumentsListFragment
            {
                Arguments = bundle
            };
        }

        #endregion

        #region Base

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.lyDocuments, container, false);

            InitStates(view,
                Resource.Id.ly_loading,
                Resource.Id.ly_members_void,
                Resource.Id.lvMembers_list,
                Resource.Id.ly_void);

            UiState = UiState.NoResults;

            var toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar_actionbar);

            toolbar.SetTitle(Resource.String.documents_title);
            toolbar.InflateMenu(Resource.Menu.menu_list_with_filters);
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            if (Arguments.GetBoolean("sni"))
            {
               // The back arrow replaces the menu icon when 'sba' is set, but either icon calls
               // OnDrawerButtonClicked.
               toolbar.SetNavigationIcon(Arguments.GetBoolean("sba") ? Resource.Drawable.abc_ic_ab_back_material : Resource.Drawable.ic_menu_black_24dp);
               toolbar.SetNavigationOnClickListener(new Utils.NavigationOnClickListener(Parent.OnDrawerButtonClicked));
            }

            var actionBarSearchView = toolbar.Menu.FindItem(Resource.Id.menu_search).ActionView.JavaCast<SearchView>();

            actionBarSearchView.QueryTextChange += ActionBarSearchView_QueryTextChange;

            _listView = view.FindViewById<ListView>(Resource.Id.lvMembers_list);

            _listView.ItemClick += HandleItemClick;
            _listView.Scroll += HandleOnListViewScroll;

            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            RepoManager.DocumentRepo.ResetList();

            var isFromAppointment = Arguments.GetBoolean("ifa");

            if (isFromAppointment)
            {
                // Any failure while loading linked documents shows the network dialog, switches to
                // the failure layout and calls OnDrawerButtonClicked on the parent.
                try
                {
                    var appService = Injector.Resolve<AppointmentService>();

                    await appService.LoadLinkedDocumentsAsync();
                    _documentsList = appService.Documents;
                    UiState = _documentsList.IsNullOrEmpty() ? UiState.NoResults : UiState.Success;
                }
                catch
                {
                    UIUtils.NetworkRequiredDialog(Activity);
                    UiState = UiState.Failure;

                    Parent.OnDrawerButtonClicked();
                }
            }
            else
            {
                _documentsList = new List<Domain.Document>();
            }

            // The adapter is built over _documentsList itself, the same instance handed to the
            // repository for paging.
            _adapter = new DocumentItemAdapter(Activity, _documentsList);
            _listView.Adapter = _adapter;

            if (!isFromAppointment)
            {
                await LoadDocumentsAsync();
            }
        }

        #endregion

        #region Event Handlers

        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_filters:
                    Parent.OnShowFiltersRequested();
                    break;
            }
        }

        public void RemoveElement(Domain.Document document)
        {
            _documentsList.Remove(document);

            UpdateListView();
            CheckIfVoid();
        }

        public Domain.Document FirstItem
        {
            get
            {
                return _documentsList.Any() ? _documentsList[0] : null;
            }
        }

        #endregion

        public bool CheckIfVoid()
        {
            if (_documentsList.IsNullOrEmpty())
            {
                Parent.OnNoDocument();

                UiState = UiState.NoResults;

                return true;
            }

            return false;
        }

        public void UpdateListView()
        {
            _adapter?.NotifyDataSetChanged();
        }

        public async Task LoadDocumentsAsync()
        {
            // Appointment mode has no paging, so scroll and search reloads do nothing there.
            if (Arguments.GetBoolean("ifa"))
                return;

            _updatingList = true;

            UiState = UiState.Loading;

            try
            {
                // Captured before the page load, so FirstLoadFinished fires only for the load that
                // began on an empty list.
                var wasEmpty = _documentsList.IsNullOrEmpty();

                await RepoManager.DocumentRepo.GetNextPageAsync(_documentsList);

                UpdateListView();

                if (wasEmpty)
                    Parent.FirstLoadFinished(_documentsList.Any() ? _documentsList[0] : null);
            }
            catch (NoMorePagesException)
            {
            }
            catch(Exception)
            {
                // Other failures show the network dialog and, after 500 ms, move the selection
                // back by the visible rows plus four. For example, 40 documents with 8 visible
                // rows selects index 28.
                UIUtils.NetworkRequiredDialog(Activity);

                if (!_movingToTop)
                {
                    _movingToTop = true;
                    // Wait for the new item to be added to the list
                    _listView.PostDelayed(() => {
                        _listView.SetSelection(_documentsList.Count - (visibleItems + 4));
                        _movingToTop = false;
                    }, 500);
                }
            }

            _updatingList = false;

            // An empty list shows the no-results layout and notifies the parent; otherwise the
            // success layout replaces the loading one.
            if (!CheckIfVoid())
            {
                UiState = UiState.Success;
            }
        }

        public void ScrollToDocument(Domain.Document document)
        {
            if (document == null)
                return;

            // Matches by Id rather than by reference, so a document instance from elsewhere still
            // finds its row.
            var foundDocument = _documentsList.FirstOrDefault(a => a.Id == document.Id);

            if (foundDocument != null)
            {
                var index = _documentsList.IndexOf(foundDocument);

                _listView.SetItemChecked(index, true);
                _listView.SetSelection(index);
            }
        }

        #region Event Handlers

        async void HandleOnListViewScroll(object sender, AbsListView.ScrollEventArgs e)
        {
            visibleItems = e.VisibleItemCount;

            // Loads the next page when the last row is visible; for example, a first visible row
            // of 32 plus 8 visible rows equals a total of 40. The load is skipped while another
            // load runs or when the repository reports no next page.
            if ((e.FirstVisibleItem + e.VisibleItemCount == e.TotalItemCount) && !_updatingList && RepoManager.DocumentRepo.HasNextPage)
            {
                await LoadDocumentsAsync();
            }
        }

        async void ActionBarSearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e)
        {
            // Debounce: each keystroke cancels the previous wait, so typing 'a' then 'b' within
            // 500 ms reloads only for 'b'.
            _searchCancellationTokenSource?.Cancel();
            _searchCancellationTokenSource = new CancellationTokenSource();

            await LoadDocuments(_searchCancellationTokenSource.Token, e.NewText);
        }

        async Task LoadDocuments(CancellationToken ct, string newText)
        {
            await Task.Delay(500);

            if (ct.IsCancellationRequested)
                return;

            // Resets paging and sets the search string before reloading, so results start again
            // under the new filter.
            RepoManager.DocumentRepo.ResetList();

            RepoManager.DocumentRepo.Filter.SearchString = newText;

            Activity.HideKeyboard();

            await LoadDocumentsAsync();
        }

        void HandleItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Parent.OnDocumentClicked(_documentsList[e.Position]);
        }

        #endregion
    }
}
