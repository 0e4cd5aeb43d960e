/*
 * Hosts the cases screen and places its child fragments: the list, the filters drawer, case
 * details, the note editor, and the contact or appointment details opened from a case. It
 * implements each child's IParent interface, so children call back here and this class decides
 * where each fragment goes through ChildFragmentManager. The layout sets the mode. When
 * container_details exists, details replace that pane; otherwise they are added over the main
 * container and pushed onto the back stack. CasesService serves the list and filters, CaseService
 * serves a single case, and both are resolved from Injector and handed to children through the
 * explicit interface properties.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Utils;
using System;
using Android.Content;
using Android.Support.V4.Content;
using Android.Content.PM;
using Domain;
using Microsoft.Azure.Mobile;
using Microsoft.Azure.Mobile.Analytics;
using Core;
using Microsoft.Azure.Mobile.Crashes;
using Android.Content.Res;
using Android.Preferences;
using CommonDroid.Extensions;
using CommonDroid.Views;

namespace CommonDroid.Fragments
{
    public sealed class CasesContainerFragment : BaseFragment<CasesContainerFragment.IParent>,
        CasesListFragment.IParent, CaseDetailsFragment.IParent, CasesFiltersFragment.IParent, CaseEditorFragment.IParent,
        DocumentsContainerFragment.IParent, ContactDetailsFragment.IParent, AppointmentDetailsFragment.IParent
    {
        public interface IParent
        {
            void OnDrawerButtonClicked();
        }
        /// <summary>
        /// Tags used to find child fragments later. DetailsKey is shared by case, contact and
        /// appointment details.
        /// </summary>
        private const string ListKey = "cases";
        private const string DetailsKey = "caseDetails";
        private const string EditorKey = "caseEditor";
        private const string FiltersKey = "filters";
        private View _mainContainer;
        private View _masterContainer;
        /// <summary>
        /// Null on layouts without a details pane; every placement choice below checks this field.
        /// </summary>
        private View _detailsContainer;
        private View _filtersContainer;
        private DrawerLayout _drawerLayout;
        private CaseService _caseService;
        private CasesService _casesService;

        public static CasesContainerFragment NewInstance()
        {
            return new CasesContainerFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.fragment_cases, container, false);
            _mainContainer = rootView.FindViewById(Resource.Id.main_container);
            _masterContainer = rootView.FindViewById(Resource.Id.container_master);
            _detailsContainer = rootView.FindViewById(Resource.Id.container_details);
            _filtersContainer = rootView.FindViewById(Resource.Id.container_filters);
            _drawerLayout = rootView.FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            // Closing the filters drawer resets the list and reloads it with whatever filters were
            // changed inside the drawer.
            _drawerLayout.DrawerClosed += DrawerLayout_DrawerClosed;       

            // The list is committed before the services are resolved. This works because the list
            // fragment reads CaseService only in its OnViewCreated, which runs after this method
            // has returned.
            ShowListFragment();

            _casesService = Injector.Resolve<CasesService>();
            _casesService.Initialize();

            _caseService = Injector.Resolve<CaseService>();



            return rootView;
        }

        /// <summary>
        /// Prošireni handleri za back event
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            // Back first pops a pushed child (details on phones, the editor, a contact or an
            // appointment), then closes an open filters drawer, and otherwise returns false so the
            // key is handled elsewhere. For example, on a phone with details open and the drawer
            // closed, the first Back pops the details and the second returns false.
            if (keyCode == Keycode.Back)
            {
                if (ChildFragmentManager.BackStackEntryCount > 0)
                {
                    ChildFragmentManager.PopBackStack();
                    return true;
                }
                if (DrawerLayoutUtils.IsOpen(_drawerLayout, GravityCompat.End))
                {
                    DrawerLayoutUtils.Close(_drawerLayout, GravityCompat.End);
                    return true;
                }
            }
            return false;
        }

        private async void DrawerLayout_DrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            // ResetCases clears the old results before ReloadCases(true) queries again. The cast
            // expects the list fragment to be present under ListKey.
            _casesService.ResetCases();
            await ((CasesListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).ReloadCases(true);
        }

        CasesService CasesListFragment.IParent.CaseService => _casesService;

        void CasesListFragment.IParent.OnCaseSelected(Folder @case)
        {
            ShowDetailsFragment(@case);
        }

        void CasesListFragment.IParent.OnNoCaseInList()
        {
            // Only the two-pane layout has a pane to clear; on phones an empty list changes
            // nothing here.
            if (_detailsContainer == null)
                return;

            ChildFragmentManager.BeginTransaction()
                .Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.cases_no_case_selected)))
                .Commit();
        }

        void CasesListFragment.IParent.OnDrawerButtonClicked()
        {
            Parent.OnDrawerButtonClicked();
        }

        void CasesListFragment.IParent.OnFiltersRequested()
        {
            DrawerLayoutUtils.Toggle(_drawerLayout, GravityCompat.End);
        }

        void CasesListFragment.IParent.OnTextSearchFirstItem(Folder @case)
        {
            // A search opens its first hit only when a details pane is visible; on phones the
            // result list stays in front.
            if (@case != null && _detailsContainer != null)
            {
                ShowDetailsFragment(@case);
            }
        }

        void CasesListFragment.IParent.FirstLoadFinished(Folder @case)
        {
            // A first load with no cases opens nothing.
            if (@case == null)
                return;

            // In two-pane layout the first case is opened automatically so the details pane is not
            // left empty.
            if (_detailsContainer != null)
            {
                ShowDetailsFragment(@case);
            }
        }

        void CaseDetailsFragment.IParent.OnEditCase(Folder @case)
        {
            ShowEditorFragment(@case);
        }

        void CaseDetailsFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        void CaseDetailsFragment.IParent.OnReferentClick(Contact contact)
        {
            // The contact opens over the details pane, or over the whole screen on phones, and
            // goes on the back stack so Back returns to the case. The last flag is true only for a
            // contact whose Id is positive.
            var contactDetailsFragment = ContactDetailsFragment.NewInstance(contact, true, false, contact.Id > 0);
            ChildFragmentManager.BeginTransaction()
                .AddDefaultAnimation()
                .Add(_detailsContainer == null ? _mainContainer.Id : _detailsContainer.Id, contactDetailsFragment, DetailsKey)
                .AddToBackStack(null)
                .Commit();
        }

        void CaseDetailsFragment.IParent.OnAppointmentClick(Appointment appointment)
        {
            var appointmentDetailsFragment = AppointmentDetailsFragment.NewInstance(appointment, true, false, false);
            ChildFragmentManager.BeginTransaction()
                .AddDefaultAnimation()
                .Add(_detailsContainer == null ? _mainContainer.Id : _detailsContainer.Id, appointmentDetailsFragment, DetailsKey)
                .AddToBackStack(null)
                .Commit();
        }

        void CaseEditorFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        async void CaseEditorFragment.IParent.OnCaseEdit(Folder @case)
        {
            // The editor is popped first, then the case is shown again with its saved data. In
            // two-pane layout a new details fragment replaces the pane; on phones the details
            // fragment already found under DetailsKey reloads the case in place.
            ChildFragmentManager.PopBackStack();

            var listFragment = (CasesListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            if (_detailsContainer != null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                var newFragment = CaseDetailsFragment.NewInstance(@case, _detailsContainer == null);
                transaction.Replace(_detailsContainer.Id, newFragment);
                transaction.Commit();
            }
            else
            {
                CaseDetailsFragment detailsFragment = (CaseDetailsFragment)ChildFragmentManager.FindFragmentByTag(DetailsKey);
                if (detailsFragment != null)
                    await detailsFragment.LoadCase(@case);
            }
        }

        void ContactDetailsFragment.IParent.OnLinkedContactClick(Contact contact)
        {
        }

        void ContactDetailsFragment.IParent.OnEditContact(Contact contact)
        {
        }

        void ContactDetailsFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }
        
        void AppointmentDetailsFragment.IParent.OnEditAppointment(Appointment appointment)
        {
        }

        void AppointmentDetailsFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        void AppointmentDetailsFragment.IParent.OnDeleteAppointment(Appointment appointment)
        {
        }

        void AppointmentDetailsFragment.IParent.OnShowDocuments(Appointment appointment)
        {
        }

        void AppointmentDetailsFragment.IParent.OnShowTimeSheets(Appointment appointment)
        {
        }

        CasesService CasesFiltersFragment.IParent.CaseService => _casesService;

        CaseService CaseEditorFragment.IParent.Service => _caseService;

        CaseService CaseDetailsFragment.IParent.CaseService => _caseService;

        void DocumentsContainerFragment.IParent.OnDrawerButtonClicked()
        {
            // Here the documents fragment's drawer button pops the back stack instead of opening
            // the app drawer.
            ChildFragmentManager.PopBackStack();
        }

        private void ShowListFragment()
        {
            var listTransaction = ChildFragmentManager.BeginTransaction();

            // The list and filters are always placed, and the "no case selected" placeholder only
            // when a details pane exists. Replace is used instead of Add, so a recreated view does
            // not stack duplicate fragments.
            listTransaction.Replace(_masterContainer.Id, CasesListFragment.NewInstance(), ListKey);
            listTransaction.Replace(_filtersContainer.Id, CasesFiltersFragment.NewInstance(), FiltersKey);

            if (_detailsContainer != null)
            {
                listTransaction.Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.cases_no_case_selected)), DetailsKey);
            }           
            
            listTransaction.Commit();
        }

        private void ShowEditorFragment(Folder @case)
        {
            var filtersFragment = ChildFragmentManager.FindFragmentByTag(FiltersKey);
            var editorFragment = CaseEditorFragment.NewInstance(@case);

            var editorTransaction = ChildFragmentManager.BeginTransaction();
            // The editor is always added over the main container, so it covers both panes; only
            // the animation depends on the layout. The back-stack entry below lets Back or the
            // arrow return to the details.
            if (_detailsContainer != null)
            {
                editorTransaction.AddDefaultAnimationTablet().Add(_mainContainer.Id, editorFragment);
            }
			else
			{
				editorTransaction.AddDefaultAnimation().Add(_mainContainer.Id, editorFragment);
			}
			editorTransaction.AddToBackStack(null)
                .Commit();
        }

        private void ShowDetailsFragment(Folder @case)
        {
            var transaction = ChildFragmentManager.BeginTransaction();

            // The flag is true on phones. With two panes the details replace the pane without a
            // back-stack entry, so Back does not step through earlier selections; on phones they
            // are added on top and pushed.
            var fragment = CaseDetailsFragment.NewInstance(@case, _detailsContainer == null);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, fragment, DetailsKey);
            }
            else
            {
                transaction.AddDefaultAnimation()
                .Add(_mainContainer.Id, fragment, DetailsKey)
                .AddToBackStack(null);
            }
            transaction.Commit();
        }
    }
}
