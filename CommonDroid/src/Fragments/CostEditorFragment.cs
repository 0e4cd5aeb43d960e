/*
 * Edits one appointment cost in a dialog: its date, hours and description, with save, delete and
 * cancel. The appointment and cost ids travel in the arguments bundle. OnViewCreated rebuilds the
 * cost from them, either as a new cost dated today or as one loaded from the repository, and hands
 * it to AppointmentCostService, which Save and Delete then act on. Each action closes the dialog
 * and calls the parent's OnDialogClosed. The parent's success callback follows only an operation
 * that didn't throw.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.App;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Core;
using Core.Repository;
using Core.Utils;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core.Exceptions;
using Domain;
using Exception = System.Exception;

namespace CommonDroid.Fragments
{
    public class CostEditorFragment : BaseDialogFragment<CostEditorFragment.IParent>
    {
        public interface IParent
        {
            void OnDialogClosed();
            void CostEditAlsoOnlineSuccessfully(int appointmentId);
        }

        private AppointmentCost _cost;
        private int _appointmentId;
        private bool _creatingNewCost;
        private AppointmentCostService _service;

        private DateChooserButtonView _btnDateChooser;
        private EditText _edtDescription;
        private EditText _edtHours;

        public static CostEditorFragment NewInstance(int appointmentId, AppointmentCost cost)
        {
            var args = new Bundle();
            // A null cost is stored as id 0, which OnViewCreated reads as creating a new cost, so
            // an existing cost whose Id is 0 is also treated as new.
            args.PutInt("cid", cost == null ? 0 : cost.Id);
            args.PutInt("aid", appointmentId);
            return new CostEditorFragment { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fmAppointmentCost, container, false);
            // The layout background serves as the loading view and the message bar as the success
            // view; no failure or no-results view is given.
            InitStates(view, Resource.Id.LayoutBackground, null, Resource.Id.MessageBar, null);

            _btnDateChooser = view.FindViewById<DateChooserButtonView>(Resource.Id.btnDateChooser);
            _btnDateChooser.Click += BtnDateChooser_Click;

            _edtDescription = view.FindViewById<EditText>(Resource.Id.edtDescription);
            _edtHours = view.FindViewById<EditText>(Resource.Id.edtHours);
            view.FindViewById(Resource.Id.btnSave).Click += async (sender, e) => await Save();
            view.FindViewById(Resource.Id.btnCancel).Click += (sender, e) => CloseDialog();
            view.FindViewById(Resource.Id.btnDelete).Click += async (sender, e) => await Delete();
            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            _service = Injector.Resolve<AppointmentCostService>();
            _appointmentId = Arguments.GetInt("aid");
            var costId = Arguments.GetInt("cid", 0);
            if (costId == 0)
            {
                _creatingNewCost = true;
                _cost = new AppointmentCost
                {
                    Date = System.DateTime.Today
                };
            }
            else
            {
                _creatingNewCost = false;
                // FillUiFields runs only after this lookup completes, because OnViewCreated
                // continues past the await.
                _cost = await RepoManager.AppointmentCostRepo.FindAsync(c => c.Id == costId, true);
            }
            // Save and Delete depend on this, since neither passes the service an appointment id
            // or a cost object.
            _service.Initialize(_appointmentId, _cost);

            FillUiFields();
        }

        private void FillUiFields()
        {
            _btnDateChooser.ValueText = DateTimeUtils.DateToString(_cost.Date);
            _edtHours.Text = _cost.Qty.ToString();
            _edtDescription.Text = _cost.Description;
        }

        private async Task Save()
        {
            UiState = UiState.Loading;
            try
            {
                // Hours are parsed with MathUtils.ParseDecimal, and the date comes from _cost,
                // which the date picker updates in place.
                await _service.SaveAppointmentCostAsync(_edtDescription.Text, MathUtils.ParseDecimal(_edtHours.Text), _cost.Date);
                Toast.MakeText(Activity, Resource.String.cost_save_localy_successful, ToastLength.Long).Show();
                Parent.CostEditAlsoOnlineSuccessfully(_appointmentId);
            }
            catch (InstantSyncException ex)
            {
                // A failed instant sync gets its own shorter message, while any other exception
                // falls to the generic retry message below.
                Toast.MakeText(Activity, Resource.String.error_off_online_synchronization, ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                Toast.MakeText(Activity, Resource.String.error_try_again, ToastLength.Long).Show();
            }
            // Reached after success and after every caught failure, so the dialog closes in all
            // these cases.
            CloseDialog();
        }

        private async Task Delete()
        {
            UiState = UiState.Loading;
            try
            {
                await _service.DeleteAppointmentCostAsync();
                // Delete shows no success toast and only notifies the parent.
                Parent.CostEditAlsoOnlineSuccessfully(_appointmentId);
            }
            catch (InstantSyncException ex)
            {
                Toast.MakeText(Activity, Resource.String.error_off_online_synchronization, ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                Toast.MakeText(Activity, Resource.String.error_try_again, ToastLength.Long).Show();
            }
            CloseDialog();
        }

        private void BtnDateChooser_Click(object sender, EventArgs e)
        {
            // The picker takes a zero-based month.
            var date = _cost.Date;
            new DatePickerDialog(Activity, (s, evt) =>
            {
                // Updates the cost in memory only; nothing is stored until Save runs.
                _cost.Date = evt.Date;
                _btnDateChooser.ValueText = DateTimeUtils.DateToString(_cost.Date);
            }, date.Year, date.Month - 1, date.Day).Show();
        }

        private void CloseDialog()
        {
            Dismiss();
            Parent.OnDialogClosed();
        }

    }
}
