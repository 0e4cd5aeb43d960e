/*
 * Hosts the contacts screen as child fragments: a contacts list and, when the layout provides a
 * details pane, a details view beside it. Without that pane, details and the editor are stacked
 * over the list. The list, details and editor report actions through the IParent interfaces
 * implemented here. This class answers by adding, replacing or popping children, and by telling
 * the list, found by its tag, to apply changes and scroll.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using CommonDroid.Utils;
using Core;
using Domain;
using JetBrains.Annotations;

namespace CommonDroid.Fragments
{
    public sealed class ContactsContainerFragment : BaseFragment<ContactsContainerFragment.IParent>, ContactsListFragment.IParent, ContactDetailsFragment.IParent,
        ContactEditorFragment.IParent
    {
        #region Constants and Fields

        /// <summary>
        /// Tags for children in this fragment's own child fragment manager. They only need to be
        /// unique within it, so equal strings used by other container fragments do not collide.
        /// </summary>
        private const string ListKey = "appointments";
        private const string DetailsKey = "appointmentDetails";
        private const string EditorKey = "appointmentEditor";

        private ViewGroup _masterContainer;
        /// <summary>
        /// Null when the layout has no details pane, which selects the single-pane behaviour
        /// everywhere below.
        /// </summary>
        private ViewGroup _detailsContainer;

        #endregion

        #region Public Methods and Operators

        [NotNull]
        public static ContactsContainerFragment NewInstance()
        {
            return new ContactsContainerFragment();
        }

        /// <summary>
        /// Installs the list and, in two-pane layouts, a placeholder under DetailsKey, in one
        /// transaction.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.full_screen_contact_container, container, false);

            _masterContainer = view.FindViewById<ViewGroup>(Resource.Id.masterContainer);
            _detailsContainer = view.FindViewById<ViewGroup>(Resource.Id.detailsContainer);

            var transaction = ChildFragmentManager.BeginTransaction();
            transaction.Replace(_masterContainer.Id, ContactsListFragment.NewInstance(), ListKey);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.select_appointment)), DetailsKey);
            }
            transaction.Commit();

            return view;
        }

        /// <summary>
        /// Only the back key with something stacked is consumed, by popping one entry. This screen
        /// has no filters drawer to close, so otherwise false lets the caller handle it.
        /// </summary>
        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back && ChildFragmentManager.BackStackEntryCount > 0)
            {
                ChildFragmentManager.PopBackStack();
                return true;
            }
            return false;
        }
        #endregion

        #region ContactsListFragment.IParent Implementation 

        void ContactsListFragment.IParent.OnContactSelected(Contact contact, bool showEditButton)
        {
            ShowDetailsFragment(contact, showEditButton);   
        }

        void ContactsListFragment.IParent.OnAddNewContact()
        {
            ShowEditorFragment(null, true);
        }

        void ContactsListFragment.IParent.OnDrawerButtonClicked()
        {
            Parent.OnDrawerButtonClicked();
        }

        void ContactsListFragment.IParent.OnTextSearchFirstItem(Contact contact)
        {
            if (contact != null && _detailsContainer != null)
            {
                ShowDetailsFragment(contact, true);
            }
        }

        /// <summary>
        /// The first contact is selected after loading only in two-pane mode: the list scrolls to
        /// it and the pane shows it with the edit button.
        /// </summary>
        void ContactsListFragment.IParent.FirstLoadFinished(Contact contact)
        {
            if (contact != null && _detailsContainer != null)
            {
                // scroll to contact and show detail
                ((ContactsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).ScrollListToContact(contact);
                ShowDetailsFragment(contact, true);
            }
        }
        #endregion

        #region ContactDetailsFragment.IParent Implementation
        /// <summary>
        /// In two-pane mode the list scrolls to the linked contact and the pane is replaced. In
        /// single-pane mode another details view is added on the back stack, so back walks back
        /// through the chain of linked contacts.
        /// </summary>
        void ContactDetailsFragment.IParent.OnLinkedContactClick(Contact contact)
        {
            if (_detailsContainer != null)
            {
                // click on cross link
                ((ContactsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey)).ScrollListToContact(contact);
            }

            ShowDetailsFragment(contact, true);
        }

        void ContactDetailsFragment.IParent.OnEditContact(Contact contact)
        {
            ShowEditorFragment(contact, false);
        }

        void ContactDetailsFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }
        #endregion

        #region ContactEditorFragment.IParent Implementation
        /// <summary>
        /// Pops the editor, inserts the contact into the list and scrolls to it; the two-pane
        /// layout also shows its details.
        /// </summary>
        void ContactEditorFragment.IParent.OnContactCreated(Contact contact)
        {
            ChildFragmentManager.PopBackStack();
            var listFragment = (ContactsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            listFragment.OnCrudContactsEvent(contact, CrudEnum.Create);
            listFragment.ScrollListToContact(contact);
            if (_detailsContainer != null)
            {
                ShowDetailsFragment(contact, true);
            }
        }

        void ContactEditorFragment.IParent.OnBackArrowPress()
        {
            ChildFragmentManager.PopBackStack();
        }

        /// <summary>
        /// Pops the editor, then updates the list entry and scrolls to it. In two-pane mode a new
        /// details fragment replaces the pane. In single-pane mode the details fragment that was
        /// under the editor is found by DetailsKey and told to reload.
        /// </summary>
        void ContactEditorFragment.IParent.OnContactEdit(Contact contact)
        {
            ChildFragmentManager.PopBackStack();
            var listFragment = (ContactsListFragment)ChildFragmentManager.FindFragmentByTag(ListKey);
            listFragment.OnCrudContactsEvent(contact, CrudEnum.Update);
            listFragment.ScrollListToContact(contact);
            ContactDetailsFragment detailsFragment;
            if (_detailsContainer != null)
            {
                var transaction = ChildFragmentManager.BeginTransaction();
                detailsFragment = ContactDetailsFragment.NewInstance(contact, _detailsContainer == null, true, true);
                transaction.Replace(_detailsContainer.Id, detailsFragment);
                transaction.Commit();
            }
            else
            {
                detailsFragment = (ContactDetailsFragment)ChildFragmentManager.FindFragmentByTag(DetailsKey);
                if (detailsFragment != null)
                {
                    detailsFragment.ReloadContact();
                }
            }
        }
        #endregion

        /// <summary>
        /// In two-pane mode the editor goes into the layout's mainContainer, looked up by resource
        /// id because no field holds it. In single-pane mode it covers the list container. Either
        /// way it is on the back stack, so back or OnBackArrowPress removes it.
        /// </summary>
        private void ShowEditorFragment(Contact contact, bool createNew)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            var editorFragment = ContactEditorFragment.NewInstance(contact, createNew);
            if (_detailsContainer != null)
            {
                transaction.AddDefaultAnimationTablet()
                       .Add(Resource.Id.mainContainer, editorFragment, EditorKey);
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_masterContainer.Id, editorFragment, EditorKey);
            }
            transaction.AddToBackStack(null).Commit();
        }

        /// <summary>
        /// Two-pane replaces the pane without a back stack entry. Single-pane adds over the list
        /// with one, so back returns to the list. The tag lets OnContactEdit find the fragment.
        /// </summary>
        private void ShowDetailsFragment(Contact contact, bool showEditButton)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            var detailsFragment = ContactDetailsFragment.NewInstance(contact, _detailsContainer == null, showEditButton, true);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, detailsFragment, DetailsKey);
            }
            else
            {
                transaction.AddDefaultAnimation()
                           .Add(_masterContainer.Id, detailsFragment, DetailsKey)
                           .AddToBackStack(null);
            }
            transaction.Commit();
        }

        /// <summary>
        /// Implemented by the host, which receives the drawer button press forwarded from the
        /// contacts list.
        /// </summary>
        public interface IParent
        {
            void OnDrawerButtonClicked();
        }
    }
}
