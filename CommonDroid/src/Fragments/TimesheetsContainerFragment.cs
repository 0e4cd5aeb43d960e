/*
 * Hosts the timesheet list and an appointment's cost list as child fragments, in one of two
 * layouts. When the inflated layout has a details container, the list sits in the master pane and
 * the selected appointment's costs replace the details pane. Without one, the costs are added over
 * the main container and pushed on the child back stack, which Back and the cost list's drawer
 * button pop. The child fragments' callbacks arrive through explicitly implemented parent
 * interfaces.
 */
using System;
using Android.Views;
using CommonDroid.Utils;
using Domain;
using Core.Repository;

namespace CommonDroid.Fragments
{
    public sealed class TimesheetsContainerFragment : BaseFragment<TimesheetsContainerFragment.IParent>,
        TimesheetsListFragment.IParent, CostsListFragment.IParent
    {
        public interface IParent
        {
            void OnDrawerButtonClicked();
        }

        private const string ListKey = "ts";
        private const string DetailsKey = "tsDetails";

        private View _mainContainer;
        private View _masterContainer;
        private View _detailsContainer;

        public static TimesheetsContainerFragment NewInstance()
        {
            return new TimesheetsContainerFragment();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fmTimesheetsContainer, container, false);
            _mainContainer = view.FindViewById(Resource.Id.layMain);
            _masterContainer = view.FindViewById(Resource.Id.layMaster);
            _detailsContainer = view.FindViewById(Resource.Id.layDetails);
            ShowListFragment();
            return view;
        }

        public override bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            // Back is consumed only when a child transaction is on the back stack, which happens
            // only in the layout without a details container.
            if (keyCode == Keycode.Back && ChildFragmentManager.BackStackEntryCount > 0)
            {
                ChildFragmentManager.PopBackStack();
                return true;
            }
            return false;
        }

        void TimesheetsListFragment.IParent.OnAppointmentSelected(Domain.Appointment appointment, DateTime date)
        {
            ShowDetailsFragment(appointment, date);
        }

        void TimesheetsListFragment.IParent.OnNoAppointmentsInList()
        {
            if (_detailsContainer == null) return; // v telefonu neni detailni kontejner
            // Replaces the details pane with an empty-state fragment, so an earlier appointment's
            // costs don't stay shown.
            ChildFragmentManager.BeginTransaction().Replace(_detailsContainer.Id,
                VoidFragment.NewInstance(GetString(Resource.String.timesheets_void_text))).Commit();
        }

        void TimesheetsListFragment.IParent.OnDrawerButtonClicked()
        {
            Parent.OnDrawerButtonClicked();
        }

        void TimesheetsListFragment.IParent.FirstLoadFinished(Domain.Appointment appointment, DateTime date)
        {
            // In the two-pane layout the first appointment's costs are shown at once; otherwise
            // the list stays until the user picks an appointment.
            if (appointment == null) return;
            if (_detailsContainer != null) // v telefonu neni detailni kontejner
            {
                ShowDetailsFragment(appointment, date);
            }
        }

        void CostsListFragment.IParent.OnDrawerButtonClicked()
        {
            // Pops the cost list off the child back stack; when the stack is empty, as in the
            // two-pane layout, the pop does nothing.
            ChildFragmentManager.PopBackStack();
        }

        void CostsListFragment.IParent.CostEditAlsoOnlineSuccessfully(int appointmentId)
        {
            // nedelame nic, listu se to netyka
        }

        private void ShowListFragment()
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            // Runs on every OnCreateView, so a recreated view gets a fresh list and, where there
            // is a details pane, the empty-state fragment again.
            transaction.Replace(_masterContainer.Id, TimesheetsListFragment.NewInstance(), ListKey);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, VoidFragment.NewInstance(GetString(Resource.String.timesheets_void_text)), DetailsKey);
            }
            transaction.Commit();
        }

        private void ShowDetailsFragment(Domain.Appointment appointment, DateTime date)
        {
            var transaction = ChildFragmentManager.BeginTransaction();
            // The third argument is true only in the layout without a details container.
            var fragment = CostsListFragment.NewInstance(appointment.Id, false, _detailsContainer == null, true, date);
            if (_detailsContainer != null)
            {
                transaction.Replace(_detailsContainer.Id, fragment, DetailsKey);
            }
            else
            {
                transaction.AddDefaultAnimation().Add(_mainContainer.Id, fragment, DetailsKey).AddToBackStack(null);
            }
            transaction.Commit();
        }
    }
}
