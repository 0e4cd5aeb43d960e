/*
 * Lists contacts from ContactRepo using two lists: _contacts holds the full loaded set, and
 * _filteredContacts, the instance bound to the adapter, holds what is shown. Loading, searching
 * and resetting rebuild _filteredContacts in place and notify the adapter. Search filters in
 * memory and never hits the repository. Create and update notices from the host edit the lists,
 * and every notice re-sorts both with Contact.OrderCriteria. The host, reached through Parent as
 * IParent, hears about selections, the first match of a search and the first item after the first
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Runtime;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;

using Core;
using Core.Repository;
using Core.Extensions;

using Domain;

using CommonDroid.Adapters;
using CommonDroid.Utils;
using CommonDroid.Extensions;

using Toolbar = Android.Support.V7.Widget.Toolbar;
using SearchView = Android.Support.V7.Widget.SearchView;


namespace CommonDroid.Fragments 
{
    /// <summary>
    /// Contact List Fragment
    /// </summary>
    public sealed class ContactsListFragment : BaseFragment<ContactsListFragment.IParent> 
    {
        #region Attributes
         
        private ListView _lvContacts;
        /// <summary>
        /// Full set behind the search; loads and each CRUD notice assign a new list object here, so
        /// nothing else should keep a reference to it.
        /// </summary>
        private IList<Contact> _contacts; 
        /// <summary>
        /// Bound to the adapter in OnViewCreated and only changed in place; assigning a new list
        /// would detach it from the adapter.
        /// </summary>
        private IList<Contact> _filteredContacts;
        private ContactItemAdapter _contactAdapter;
        /// <summary>
        /// Kept so the search handler can read Query from the view itself.
        /// </summary>
        private SearchView _actionBarSearchView;

        #endregion Attributes

        #region Creation
         
        /// <summary>
        /// Gets a new instance of the ContactsListFragment
        /// </summary>
        public static ContactsListFragment NewInstance() 
        {
            return new ContactsListFragment();
        }

        #endregion Creation

        #region Overrides
         
        public override void OnCreate(Bundle savedInstanceState) 
        {
            base.OnCreate(savedInstanceState);
            // Affects the host activity's whole window: the soft keyboard does not resize or pan
            // the layout.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) 
        {
            View root = inflater.Inflate(Resource.Layout.contacts_list_fragment, container, false);

            // Inicialize the Ui States
            base.InitStates(root, Resource.Id.fl_parent, null, Resource.Id.srl_parent, Resource.Id.srl_states);

            // Inizialize the Toolbar
            var toolbar = root.FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.SetTitle(Resource.String.Contacts);
            toolbar.InflateMenu(Resource.Menu.contacts_menu);
            toolbar.SetNavigationIcon(Resource.Drawable.ic_menu_navigation_normal_white_24dp);
            // Parent is dereferenced here, so the host must already be attached.
            toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnDrawerButtonClicked));

            // Inicialize the SearchView and the we attach the QueryTextChange event
            _actionBarSearchView = toolbar.Menu.FindItem(Resource.Id.menuAction_search).ActionView.JavaCast<SearchView>();
            _actionBarSearchView.QueryTextChange += ActionBarSearchView_QueryTextChange;

            // Attach the event handlers
            root.FindViewById(Resource.Id.btnAddContact).Click += BtnAddContact_Click;

            //Create the objects
            SwipeRefreshLayout refreshLayout = root.FindViewById<SwipeRefreshLayout>(Resource.Id.srl_parent);
            refreshLayout.SetColorSchemeColors(Color.DarkGreen, Color.DarkRed, Color.DarkBlue);
            // Both layouts passed to InitStates get the same handler, so a pull syncs contacts
            // whether the list or a state view is shown.
            refreshLayout.Refresh += (sender, e) =>
            {
                UIUtils.Swipe_RefreshListener(sender: sender, syncModule: SyncModuleEnum.Contacts, afterSyncDataCode: async () => 
                {
                    // After the sync the list reloads without the loading panel, so current rows
                    // stay visible.
                    await LoadContactsAsync(showLoadingPanel: false);                    
                });
            };
            SwipeRefreshLayout swipeRefreshLayout = root.FindViewById<SwipeRefreshLayout>(Resource.Id.srl_states);
            swipeRefreshLayout.SetColorSchemeColors(Color.DarkGreen, Color.DarkRed, Color.DarkBlue);
            swipeRefreshLayout.Refresh += (sender, e) =>
            {
                UIUtils.Swipe_RefreshListener(sender: sender, syncModule: SyncModuleEnum.Contacts, afterSyncDataCode: async () =>
                {
                    await LoadContactsAsync(showLoadingPanel: false);
                });
            };

            _lvContacts = root.FindViewById<ListView>(Resource.Id.lv_Contacts);
            _lvContacts.HideKeyboardOnScroll(Activity);
            _lvContacts.ItemClick += OnContactItemClick;
            
            return root;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState) 
        {
            // Create the objects 
            _contacts = new List<Contact>(); 
            // Created before the adapter, which receives this exact instance.
            _filteredContacts = new List<Contact>();
            _contactAdapter = new ContactItemAdapter(Activity, this._filteredContacts);
            _lvContacts.Adapter = _contactAdapter;
            
            // Load the data
            await LoadContactsAsync();

            //Notify to the parent the first contact of the first load
            this.Parent.FirstLoadFinished(_filteredContacts.Any() ? _filteredContacts[0] : null);
        }

        #endregion Overrides

        #region Contacts

        /// <summary>
        /// Loads the information of the Contacts using the Service
        /// </summary>
        public async Task LoadContactsAsync(bool showLoadingPanel = true) 
        {
            // Sync reloads pass false so the loading state is skipped.
            if (showLoadingPanel) {
                this.UiState = UiState.Loading;
            }

            // Loads the full set again; any text left in the search view is not reapplied, so
            // every contact is shown after a reload.
            _contacts = await Core.Repository.RepoManager.ContactRepo.GetAllListContacts();

            // Cleared and refilled rather than replaced, because the adapter holds this instance.
            _filteredContacts.Clear();
            _filteredContacts.AddRange(_contacts);
            
            // Update the ListView 
            UpdateListView();

            // Zero contacts gives NoResults; one or more gives Success.
            this.UiState = _filteredContacts.Count > 0 ? UiState.Success : UiState.NoResults;
        }

        public void UpdateListView()
        {
            // Does nothing before the view is created.
            if (_lvContacts != null) 
            {
                _contactAdapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Scroll to the Contact selected in the right list
        /// </summary>
        /// <param name="contact"></param>
        public void ScrollListToContact(Contact contact) 
        {
            if(contact == null) {
                return;
            }

            // Looked up by Id so a different instance of the same contact still finds its row;
            // nothing happens when it is not listed.
            var newSelectedContact = _filteredContacts.FirstOrDefault(c => c.Id == contact.Id);

            if (newSelectedContact != null)
            {
                var index = this._filteredContacts.IndexOf(newSelectedContact);
                _lvContacts.SetItemChecked(index, true);
                _lvContacts.SetSelection(index);
            }
        }

        /// <summary>
        /// Adjusts the lists for one change without going back to the repository, then re-sorts and
        /// refreshes. Notices that arrive before OnViewCreated are dropped.
        /// </summary>
        public void OnCrudContactsEvent(Contact contact, CrudEnum crudEnum)
        {         
            if(_contactAdapter == null || _filteredContacts == null) 
            {
                return;
            }

             switch(crudEnum)
            {
                case CrudEnum.Create:
                    // A created contact joins both lists even when it does not match the current
                    // search text.
                    this._filteredContacts.Add(contact);
                    this._contacts.Add(contact);
                    break;
                case CrudEnum.Update:
                    // The editor changes the listed instance itself; the filtered list takes the
                    // passed one in its place.
                    var contactToRefresh = _filteredContacts.FirstOrDefault(c => c.Id == contact.Id);

                    // An updated contact missing from the filtered list leaves that list as it is.
                    if(contactToRefresh != null)
                    {
                        var index = this._filteredContacts.IndexOf(contactToRefresh);
                        _filteredContacts[index] = contact;
                    }

                    break;   
                case CrudEnum.Delete:
                    // Delete leaves both lists unchanged; only the re-sort and refresh below run.
                    break;

            }        

            // The lists are re-sorted with Contact.OrderCriteria so a created or renamed contact
            // lands in order, also once the search is cleared; the filtered one is copied back
            // into the same list instance the adapter is bound to.
            _contacts = System.Linq.Enumerable.ToList(from c in _contacts orderby Contact.OrderCriteria(c) select c);
            // The sorted copy must exist before the Clear below, since clearing first would empty
            // the very list being sorted.
            var oldList = System.Linq.Enumerable.ToList(from c in _filteredContacts orderby Contact.OrderCriteria(c) select c);

            _filteredContacts.Clear();
            _filteredContacts.AddRange(oldList);
            
            UpdateListView(); 
        }

        #endregion Contacts

        #region Events

        private void ActionBarSearchView_QueryTextChange(object sender, SearchView.QueryTextChangeEventArgs e) 
        {
            if (_lvContacts == null || _lvContacts.Adapter == null || _contacts == null)
            {
                return;
            }

            // Reads Query from the view instead of e.NewText.
            var queryString = _actionBarSearchView.Query;            

            if (queryString == null || queryString.Equals(string.Empty)) 
            {
                // An empty or null query copies the full set back.
                ResetFilter();
            } 
            else 
            {
                _filteredContacts.Clear();

                // Keeps contacts whose LastName or Name matches by ContainsIgnoreCase, in
                // _contacts order; _contacts is unchanged, so clearing the search restores
                // everything.
                foreach (var c in _contacts.Where(c => c.LastName.ContainsIgnoreCase(queryString) || c.Name.ContainsIgnoreCase(queryString)).ToList())
                {
                    _filteredContacts.Add(c);
                }
            } 
            
            // The state follows the filtered count, so a search with no match shows NoResults even
            // though contacts are loaded.
            this.UiState = _filteredContacts.Count > 0 ? UiState.Success : UiState.NoResults;

            _contactAdapter.NotifyDataSetChanged();

            // With no match, nothing is scrolled and the host is not called, unlike the
            // appointments list, which reports null.
            if(_filteredContacts != null && _filteredContacts.Any())
            {
                ScrollListToContact(_filteredContacts[0]);
                Parent.OnTextSearchFirstItem(_filteredContacts[0]);
            }
        }

        private void OnContactItemClick(object sender, AdapterView.ItemClickEventArgs e) 
        {
            if (_filteredContacts != null) 
            {
                // e.Position indexes _filteredContacts because the adapter displays that same
                // list; the host is asked to show the edit button.
                Parent.OnContactSelected(_filteredContacts[e.Position], true);
            }
        }

        private void ResetFilter() 
        {
            // Nothing happens before both lists exist.
            if (_filteredContacts == null || _contacts == null) 
            {
                return;
            }

            _filteredContacts.Clear();
            foreach (var contact in _contacts)
            {
                _filteredContacts.Add(contact);
            }

            _contactAdapter.NotifyDataSetChanged();
        }

        private void BtnAddContact_Click(object sender, EventArgs e) 
        {
            // Without create permission the host is not called and a toast is shown instead.
            if (PermissionsHelper.CanCreateContacts())
            {
                Parent.OnAddNewContact();
            }
            else
            {
                Toast.MakeText(Activity, Resource.String.PermissionNotAllowed, ToastLength.Long).Show();
            }
        }

        #endregion Events
         
        #region Interface

        /// <summary>
        /// Interface that must implement a parent Activity.
        /// </summary>
        public interface IParent 
        {
            /// <summary>
            /// Invokes when an a new Contact has been selected
            /// </summary>
            /// <param name="contact">Contact selected</param>
            void OnContactSelected(Contact contact, bool showEditButton);

            /// <summary>
            /// Invokes when the user wants to add a new Contact
            /// </summary>
            void OnAddNewContact();

            /// <summary>
            /// Invoked when the menu Button of the Toolbar is clicked
            /// </summary>
            void OnDrawerButtonClicked();

            /// <summary>
            /// Invokes when an filter found the first Contact
            /// </summary>
            void OnTextSearchFirstItem(Contact contact);

            /// <summary>
            /// Invoked when the first Contact of the first load is taken
            /// </summary>
            void FirstLoadFinished(Contact contact);
        }

        #endregion Interface
    }
}
