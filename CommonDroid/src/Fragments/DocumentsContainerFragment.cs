/*
 * Hosts the documents screen: a documents list, a filters panel in an end-side drawer, and a
 * details area. The details area is either a separate pane or stacked over the list, depending on
 * whether the chosen layout has a details container. Its options arrive as Bundle arguments from
 * NewInstance and reach the list when the view is created. Child fragments report actions through
 * the IParent interfaces implemented here, and document details can push a contact details view on
 * the back stack. Closing the filters drawer resets the repository list and reloads the documents.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using CommonDroid.Utils;
using Core.Repository;
using Domain;

namespace CommonDroid.Fragments
{
    public sealed class DocumentsContainerFragment : BaseFragment<DocumentsContainerFragment.IParent>, DocumentsListFragment.IParent, DocumentDetailsFragment.IParent,
            DocumentsFiltersFragment.IParent, ContactDetailsFragment.IParent
    {
        #region Constants and Fields

        private const string ListKey = "documents";
        private const string DetailsKey = "documentDetails";
        private const string FiltersKey = "filters";

        private View _mainContainer;
        private View _masterContainer;
        private View _detailsContainer;
        private View _filtersContainer;

        private DrawerLayout _drawerLayout;
        #endregion

        #region Public Methods and Operators
        /// <summary>
        /// Options are stored in the arguments Bundle under short keys that OnCreateView reads
        /// back, so a key changed here must change there too. Because the layout id is also an
        /// argument, callers can pick another layout. That layout must still contain the master and
        /// filters containers and the drawer, which are used without null checks.
        /// </summary>
        public static DocumentsContainerFragment NewInstance(bool isFromAppointment, bool showBackArrow, bool showNavigationIcon = true, int layoutId = Resource.Layout.full_screen_document_container)
        {
            var args = new Bundle();
            args.PutBoolean("ims", showBackArrow);
            args.PutBoolean("sni", showNavigationIcon);
            args.PutInt("li", layoutId);
            args.PutBoolean("ifa", isFromAppointment);
            return new DocumentsContainerFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The soft input mode is set on the hosting activity's window, so it applies to
            // everything in that window, not only to this fragment.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Arguments.GetInt("li"), container, false);

            _mainContainer = view.FindViewById(Resource.Id.mainContainer);
            _masterContainer = view.FindViewById(Resource.Id.masterContainer);
            _detailsContainer = view.FindViewById(Resource.Id.detailsContainer);
            _filtersContainer = view.FindViewById(Resource.Id.filtersContainer);
            _drawerLayout = view.FindViewById<DrawerLayout>(Resource.Id.drawerLayout);
            _drawerLayout.DrawerClosed += DrawerLayout_DrawerClosed;
            var transaction = ChildFragmentManager.BeginTransaction();
            // The list receives the from-appointment, back-arrow and navigation-icon flags, in
            // that order.
            transaction.Replace(_masterContainer.Id, DocumentsListFragment.NewInstance(Arguments.GetBoolean("ifa"), Arguments.GetBoolean("ims"),
                                                                                       Arguments.GetBoolean("sni")), ListKey);
            transaction.Replace(_filtersContainer.Id, DocumentsFiltersFragment.NewInstance(), FiltersKey);
            if (_detailsContainer != null)
            {
                // A placeholder with no text fills the details pane until a document is chosen.
                transaction.Replace(_detailsContainer.Id, VoidFragment.NewInstance(null), DetailsKey);
            }
            transaction.Commit();

            return view;
        }

        /// <summary>
        /// Back pops any stacked child first, then closes an open filters drawer; false lets the
        /// caller handle the key.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                if (ChildFragmentManager.BackStackEntryCount > 0)
                {
                    ChildFragmentManager.PopBackStack();
                    return true;
                }

                if (_drawerLayout.IsOpen(GravityCompat.End))
                {
                    _drawerLayout.Close(GravityCompat.End);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resets the document repository's list, then reloads the list fragment found by ListKey.
        /// Closing the drawer with back also ends up here.
        /// </summary>
        private async void DrawerLayout_DrawerClosed(object sender, DrawerLayout.DrawerClosedEventArgs e)
        {
            RepoManager.DocumentRepo.ResetList();
            await ((DocumentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).LoadDocumentsAsync();
        }

        #region IParent implementation 
        /// <summary>
        /// The first document after loading is scrolled to and shown only in two-pane mode.
        /// </summary>
        void DocumentsListFragment.IParent.FirstLoadFinished(Document firstDocument)
        {
            if (firstDocument != null && _detailsContainer != null)
            {
                ((DocumentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).ScrollToDocument(firstDocument);
                ShowDocumentDetails(firstDocument);
            }
        }

        void DocumentsListFragment.IParent.OnShowFiltersRequested()
        {
            // This only opens the drawer; it is closed by the drawer itself or by back.
            _drawerLayout.Open(GravityCompat.End);
        }

        void DocumentsListFragment.IParent.OnDrawerButtonClicked()
        {
            Parent.OnDrawerButtonClicked();
        }

        void DocumentsListFragment.IParent.OnNoDocument()
        {
            if (_detailsContainer != null)
            {
                ChildFragmentManager.BeginTransaction()
                                    .Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.select_appointment)))
                                    .Commit();
            }
        }

        void DocumentsListFragment.IParent.OnDocumentClicked(Document document)
        {
            ShowDocumentDetails(document);
        }
        #endregion

        #region DocumentDetailsFragment.IParent
        void DocumentDetailsFragment.IParent.OnBackPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        void DocumentDetailsFragment.IParent.OnRegistryClicked(Contact registry)
        {
            ShowContactDetailsFragment(registry);
        }

        void DocumentDetailsFragment.IParent.OnPersonClicked(Contact person)
        {
            ShowContactDetailsFragment(person);
        }

        /// <summary>
        /// Popping first removes the deleted document's details in single-pane mode; then the list
        /// removes the document. In two-pane mode the pane then shows the list's new first item, if
        /// any. Inside that branch the second argument is always false.
        /// </summary>
        void DocumentDetailsFragment.IParent.OnDeleteDocument(Document document)
        {
            ChildFragmentManager.PopBackStack();
            var listFragment = (DocumentsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            listFragment.RemoveElement(document);

            if (_detailsContainer != null && listFragment.FirstItem != null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                var detailsFragment = DocumentDetailsFragment.NewInstance(listFragment.FirstItem, _detailsContainer == null);
                transaction.Replace(_detailsContainer.Id, detailsFragment, DetailsKey);
                transaction.Commit();
            }
        }
        #endregion

        #region ContactDetailsFragment.IParent
        /// <summary>
        /// Contact views opened from a document get no linked-contact navigation or editing here;
        /// only their back arrow acts.
        /// </summary>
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
        #endregion

        /// <summary>
        /// With a details pane, a null document puts the placeholder back in its own transaction
        /// instead of using the prepared details fragment; otherwise the pane content is replaced
        /// without a back stack entry. Without a pane, details are added over the main container on
        /// the back stack, so back returns to the list.
        /// </summary>
        private void ShowDocumentDetails(Document document)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            var detailsFragment = DocumentDetailsFragment.NewInstance(document, _detailsContainer == null);
            if (_detailsContainer != null)
            {
                if (document == null)
                {
                    ChildFragmentManager.BeginTransaction()
                                        .Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.select_appointment)))
                                        .Commit();
                }
                else
                {
                    transaction.Replace(_detailsContainer.Id, detailsFragment, DetailsKey);
                }
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_mainContainer.Id, detailsFragment, DetailsKey)
                           .AddToBackStack(null);
            }
            transaction.Commit();
        }

        /// <summary>
        /// The contact view is added on top in both layouts and put on the back stack, so back or
        /// its back arrow returns to the document details. It is created with the same arguments in
        /// both layouts, including false where the contacts screen passes its edit-button flag.
        /// </summary>
        private void ShowContactDetailsFragment(Contact contact)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            var fragment = ContactDetailsFragment.NewInstance(contact, true, false, true);
            if (_detailsContainer != null)
            {
                transaction.AddDefaultAnimation()
                           .Add(_detailsContainer.Id, fragment, DetailsKey)
                           .AddToBackStack(null);
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_mainContainer.Id, fragment, DetailsKey)
                           .AddToBackStack(null);
            }
            transaction.Commit();
        }
        #endregion

        /// <summary>
        /// Implemented by the host, which receives the drawer button press forwarded from the
        /// documents list.
        /// </summary>
        public interface IParent
        {
            void OnDrawerButtonClicked();
        }
    }
}
