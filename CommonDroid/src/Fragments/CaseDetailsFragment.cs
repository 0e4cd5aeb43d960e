using System;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
 
using CommonDroid.Utils;
using Core;
using Core.Repository;

using Domain;

using Toolbar = Android.Support.V7.Widget.Toolbar;


namespace CommonDroid.Fragments 
{
    /// <summary>
    /// Case details, entered from any place as a ChildFragment
    /// </summary>
    public sealed class CaseDetailsFragment : BaseFragment<CaseDetailsFragment.IParent>, CaseDetailsGeneralFragment.IParent, CaseDetailsJudicialFragment.IParent, 
        CaseDetailsReferencesFragment.IParent, CaseDetailsActivitiesFragment.IParent
    {
        #region Fields

        /// <summary>
        /// The case id goes into the arguments so it survives recreation; the case object itself is
        /// lost then and is reloaded by id in OnViewCreated.
        /// </summary>
        public static CaseDetailsFragment NewInstance(Folder @case, bool setNavigationIcon) 
        {
            Bundle bundle = new Bundle();
            bundle.PutInt(CaseIdBundleKey, @case.Id);

            return new CaseDetailsFragment
            {
                _case = @case,
                _setNavigationicon = setNavigationIcon,
                Arguments = bundle
            };
        }

        // Keys of the Fragment Arguments
        private const string CaseIdBundleKey = "ci";

        #endregion Fields

        #region Attributes

        // Init Attribute
        private bool _setNavigationicon;

        // Old Values
        private int _oldDocumentFolderIdFilter;

        // Class objects 
        private Folder _case;
        private CaseService _caseService;

        // UI Components
        private BottomNavigationView _bottomNavigationView;
        private Toolbar _toolbar;

        #endregion Attributes

        #region Init

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) 
        {
            View root = inflater.Inflate(Resource.Layout.case_details_fragment, container, false);

            // Inicialize the Ui States
            base.InitStates(root, Resource.Id.fl_parent, Resource.Id.fl_states, Resource.Id.fl_content, null);

            // Inicialize the toolbar
            _toolbar = root.FindViewById<Toolbar>(Resource.Id.toolbar);

            if (_setNavigationicon)
            {
                _toolbar.SetNavigationIcon(Resource.Drawable.ic_ArrowBack_24dp);
            }
            _toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnBackArrowPress));

            _toolbar.InflateMenu(Resource.Menu.casedetails_menu);
            _toolbar.MenuItemClick += Toolbar_MenuItemClick;

            // Wire up settings and options for the bottom nav bar
            _bottomNavigationView = root.FindViewById<BottomNavigationView>(Resource.Id.bottomNavigationView);         
            _bottomNavigationView.NavigationItemSelected += BottomNavigation_NavigationItemSelected;

            // Reload the case when the refresh button is clicked
            root.FindViewById(Resource.Id.btnRefresh).Click += async (s, e) =>
            {
                await LoadCase();
            };

            return root;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState) 
        {   
            // The service comes from the parent and is shared through IParent with every tab
            // fragment, so they all read the same loaded case.
            _caseService = this.Parent.CaseService;

            // A restored fragment has lost the case object: it is reloaded by id before the
            // service is initialized with it.
            if (_case == null) 
            {
                var caseId = Arguments.GetInt(CaseIdBundleKey);
                _case = await RepoManager.FolderRepo.FindAsync(i => i.Id == caseId, true);
            }
            _caseService.InitializeFromCase(_case);

            // Save and assign the current DocumentFolderFilter
            _oldDocumentFolderIdFilter = RepoManager.DocumentRepo.Filter.FolderId;
            // The document repository filter is global; the previous folder id is saved so
            // OnDestroyView can restore it, and the documents tab shows only this case's documents
            // in between.
            RepoManager.DocumentRepo.Filter.FolderId = _case.ServerId;

            await LoadCase();
        }

        public override void OnDestroyView() 
        {
            // Restores the filter that was active before this view was created; it must run on
            // every view destroy to match the set in OnViewCreated.
            RepoManager.DocumentRepo.Filter.FolderId = _oldDocumentFolderIdFilter;
            base.OnDestroyView();
        }
        
        #endregion Init

        #region Properties

        CaseService CaseDetailsReferencesFragment.IParent.CaseService => _caseService;
        CaseService CaseDetailsJudicialFragment.IParent.CaseService => _caseService;
        CaseService CaseDetailsGeneralFragment.IParent.CaseService => _caseService;
        CaseService CaseDetailsActivitiesFragment.IParent.CaseService => _caseService;

        #endregion Properties

        #region CaseDetailsActivitiesFragment.IParent

        void CaseDetailsActivitiesFragment.IParent.OnAppointmentClick(Appointment appointment) 
        {
            Parent.OnAppointmentClick(appointment);
        }

        #endregion CaseDetailsActivitiesFragment.IParent

        #region CaseDetailsReferencesFragment.IParent 

        /// <summary>
        /// Invokes when a widget with a Contact in CaseDetailsReferencesFragment is selected and wants to show the Referent
        /// </summary>
        /// <param name="contact"></param>
        void CaseDetailsReferencesFragment.IParent.OnReferentClick(Contact contact) 
        {
            Parent.OnReferentClick(contact);
        }

        #endregion CaseDetailsReferencesFragment.IParent 
        
        #region Methods

        /// <summary>
        /// Loads the case specified - Used in searches
        /// </summary>
        /// <param name="case"></param>
        public async Task LoadCase(Folder @case = null) 
        {
            if (@case != null) 
            {
                _case = @case;
                // Another case than the service holds (the edited case is the service's own) gets
                // the service and the documents filter too.
                if (@case != _caseService.Case)
                {
                    _caseService.InitializeFromCase(@case);
                    RepoManager.DocumentRepo.Filter.FolderId = @case.ServerId;
                }
            }

            // _case must be set before this point; the title uses its ToString value.
            _toolbar.Title = _case.ToString();

            UiState = UiState.Loading;

            try
            {
                // Any failure while filling the details switches to the failure state, where the
                // refresh button can call LoadCase again.
                await Parent.CaseService.FillCaseDetailsAsync();

                // Show or hide the judicial tab
                if(!AppSettings.Instance.JudicialDataAccess)
                {
                    // Removing an item that was already removed on an earlier load has no effect,
                    // so repeated loads are harmless.
                    _bottomNavigationView.Menu.RemoveItem(Resource.Id.nav_judicial);
                }

                // Every successful load resets to the General tab, so the tab content is rebuilt
                // from the newly filled service.
                LoadFragment(Resource.Id.nav_general);
                // Setting the selected item can raise NavigationItemSelected, which would load the
                // General fragment again.
                _bottomNavigationView.SelectedItemId = Resource.Id.nav_general;
                UiState = UiState.Success;
            }
            catch
            {
                UiState = UiState.Failure;
            }
        }

        #endregion Methods
        
        #region Events

        /// <summary>
        /// When an item in the BottomNavigationView is chosed, we load the concrete fragment
        /// </summary>
        private void BottomNavigation_NavigationItemSelected(object sender, BottomNavigationView.NavigationItemSelectedEventArgs e) 
        {
            LoadFragment(e.Item.ItemId);
        }

        private void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e) 
        {
            switch (e.Item.ItemId)
            {
                // Handled here as well as by the navigation click listener, so both routes lead to
                // the parent's back action.
                case Android.Resource.Id.Home:
                    Parent.OnBackArrowPress();
                    break;
                case Resource.Id.menu_edit:
                    // Permission is checked against the local _case, while the parent receives the
                    // service's copy of the case.
                    if(PermissionsHelper.CanUpdate(_case))
                    {
                        Parent.OnEditCase(_caseService.Case);
                    }
                    else
                    {
                        Toast.MakeText(Activity, Resource.String.PermissionNotAllowed, ToastLength.Long).Show();
                    }
                    break;
            }
        }

        #endregion Events
        
        #region Helper

        /// <summary>
        /// Load the fragment identified with the param id
        /// </summary>
        private void LoadFragment(int id) 
        {
            // An id that matches no case leaves the fragment null and it is passed to Replace as
            // is.
            Android.Support.V4.App.Fragment fragment = null;

            switch (id) 
            {
                case Resource.Id.nav_general:
                    fragment = CaseDetailsGeneralFragment.NewInstance();
                    break;
                case Resource.Id.nav_judicial:
                    fragment = CaseDetailsJudicialFragment.NewInstance();
                    break;
                case Resource.Id.nav_references:
                    fragment = CaseDetailsReferencesFragment.NewInstance();
                    break;
                case Resource.Id.nav_activities:
                    fragment = CaseDetailsActivitiesFragment.NewInstance();
                    break;
                case Resource.Id.nav_documents:
                    // Main docs tab
                    fragment = DocumentsContainerFragment.NewInstance(false, false, false, Resource.Layout.case_details_documents_fragment);
                    break;
            }

            // Change fragment spoted in the FrameLayout
            ChildFragmentManager.BeginTransaction().Replace(Resource.Id.fl_detailsFragmentContainer, fragment).Commit();
        }

        #endregion Helper

        #region Interfaces

        /// <summary>
        /// Interface that must implement a parent Activity.
        /// </summary>
        public interface IParent 
        {
            /// <summary>
            /// Invokes when the Edit Case button is pressed
            /// </summary>
            /// <param name="case"></param>
            void OnEditCase(Folder @case);

            /// <summary>
            /// Inkokes when the user press the Back Arrow of the toolbar
            /// </summary>
            void OnBackArrowPress();

            /// <summary>
            /// Invokes when a Contact is clicked in the references fragment
            /// </summary>
            /// <param name="contact"></param>
            void OnReferentClick(Contact contact);

            /// <summary>
            /// Invokes when an Appointment is clicked in the activities fragment
            /// </summary>
            /// <param name="appointment"></param>
            void OnAppointmentClick(Appointment appointment);

            /// <summary>
            /// Service Layer, common for all CaseDetailsFragments
            /// </summary>
            CaseService CaseService { get; }
        }

        #endregion Interfaces                
    }
}
