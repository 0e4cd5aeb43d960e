/*
 * Edits a single appointment on Android and hands it back to the host through IParent. The
 * appointment is either a blank one for creation or an existing one passed to NewInstance.
 * OnCreateView inflates the layout, finds the widgets and attaches their handlers. OnViewCreated
 * then calls FillAppointmentUIFields, which copies the appointment into the widgets and into
 * private date fields, or builds defaults from the initial date and the current time. While the
 * user works, the date and time pickers update those fields and the inconsistency flags, and the
 * list choosers write folder, category, responsible and place straight onto the appointment.
 * Saving runs CheckInput, then SaveAppointment copies widgets and dates back into the appointment
 * and awaits its Save, and finally the host hears whether the appointment was created or edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;
using Core.Extensions;
using Core.Repository;
using Core.Utils;
using Domain;

namespace CommonDroid.Fragments {
    /// <summary>
    /// Hosted by a parent that implements IParent, which BaseFragment exposes as Parent and which
    /// receives back, created and edited notifications.
    /// </summary>
    public sealed class AppointmentEditorFragment : BaseFragment<AppointmentEditorFragment.IParent> {
        #region UI Fields

        private EditText _edtAddress;
        private EditText _edtPhoneNumber;
        private EditText _edtNotes;
        private EditText _edtDescription;

        private RadioButton _rbTypeAppointment;
        private RadioButton _rbTypeHearing;
        private RadioButton _rbTypeTodo;
        private RadioButton _rbAbsence;

        private CheckBoxButtonView _cbDoneFromApp;
        private CheckBoxButtonView _cbOutOfTown;
        private CheckBoxButtonView _cbReserved;
        private CheckBoxButtonView _cbEnablePostponedDate;
        private DateChooserButtonView _btnStartDate;
        private DateChooserButtonView _btnStartHour;
        private DateChooserButtonView _btnEndHour;
        private DateChooserButtonView _btnEndDate;
        private DateChooserButtonView _btnNotificationDate;
        private DateChooserButtonView _btnPostponedDateApp;

        private ListChooserButtonView _btnChooserFolder;
        private ListChooserButtonView _btnChooserCategory;
        private ListChooserButtonView _btnChooserResponsible;
        private ListChooserButtonView _btnChooserAvailableBy;
        private ListChooserButtonView _btnChooserContact;
        private ListChooserButtonView _btnChooserPerson;
        private ListChooserButtonView _btnChooserLocation;

        #endregion

        #region Properties

        /// <summary>
        /// Done as loaded, before any edit in this screen; it is passed to Appointment.Save so the
        /// save can compare the old state with the new one.
        /// </summary>
        private bool _wasDone;
        /// <summary>
        /// Set by the date and hour pickers when start comes after end. CheckInput refuses to save
        /// while either flag is true.
        /// </summary>
        private bool _inconsistentDates;
        private bool _inconsistentHours;
        /// <summary>
        /// True when NewInstance was asked for a new appointment; it chooses the title, the
        /// defaults in FillAppointmentUIFields, whether the folder may change and which IParent
        /// callback fires.
        /// </summary>
        private bool _createNewAppointment;

        /// <summary>
        /// Set only by the person and contact pickers. While null, SaveAppointment leaves the
        /// appointment's existing Person or Contact untouched.
        /// </summary>
        private Contact _person;
        private Contact _contact;
        private DateTime _startDate;
        /// <summary>
        /// Only the time of day of _startHour and _endHour is compared or shown. For new
        /// appointments their date part is 0001-01-01.
        /// </summary>
        private DateTime _startHour;
        private DateTime _endHour;
        private DateTime _endDate;
        private DateTime _notificationDate;
        /// <summary>
        /// Day used for both the start and end dates of a new appointment.
        /// </summary>
        private DateTime _initialDateValue;
        /// <summary>
        /// DateTime.MinValue here means the appointment has no postponed date.
        /// </summary>
        private DateTime _postponedDateApp;

        private Appointment _appointment;
        /// <summary>
        /// When the appointment already has a resource list, this is the same list instance, so
        /// changes made through the available-by dialog alter the appointment's list before saving.
        /// </summary>
        private List<Domain.Resource> _newResources;
        #endregion

        #region Constructors/Destructors

        /// <summary>
        /// For a new appointment the passed appointment is ignored and a fresh Appointment is used,
        /// so callers may pass null in that case.
        /// </summary>
        public static AppointmentEditorFragment NewInstance(Appointment appointment,
                                                            bool createNewAppointment,
                                                            DateTime initialDate) {
            return new AppointmentEditorFragment {
                _createNewAppointment = createNewAppointment,
                _appointment = createNewAppointment ? new Appointment() : appointment,
                _initialDateValue = initialDate
            };
        }
        #endregion

        #region Interface

        /// <summary>
        /// Callbacks the host implements. After a save, exactly one of OnAppointmentCreated or
        /// OnAppointmentEdit is called, depending on the creation flag.
        /// </summary>
        public interface IParent {
            void OnBackArrowPress();
            void OnAppointmentCreated(Appointment appointment);
            void OnAppointmentEdit(Appointment appointment);
        }
        #endregion

        #region Fragment

        public override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);
            //add this line, just in case if soft keyboard is not popped up
            Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }
        /// <summary>
        /// Only finds the widgets and wires the handlers; filling them with data is left to
        /// OnViewCreated, because TogglePostponedDateView and FillAppointmentUIFields reach into
        /// View, which is set only after this method returns.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
            var result = inflater.Inflate(Resource.Layout.AppointmentEditor, container, false);

            result.SetOnTouchListener(this);

            var toolbar = result.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_appointmenteditor);

            // A new appointment gets the localized "new appointment" title; an existing one is
            // titled by its own ToString.
            toolbar.Title = _createNewAppointment ? ApplicationUtils.Context.GetString(Resource.String.new_appointment) : _appointment.ToString();

            toolbar.InflateMenu(Resource.Menu.Save_menu);

            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            toolbar.SetNavigationIcon(Resource.Drawable.ic_action_back);
            // The toolbar back arrow and the Home menu case both lead to the same parent callback.
            toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnBackArrowPress));

            _cbDoneFromApp = result.FindViewById<CheckBoxButtonView>(Resource.Id.cbDoneFromApp);
            _edtDescription = result.FindViewById<EditText>(Resource.Id.edtDescription);

            _rbTypeAppointment = result.FindViewById<RadioButton>(Resource.Id.rbTypeAppointment);
            _rbTypeHearing = result.FindViewById<RadioButton>(Resource.Id.rbTypeHearing);
            _rbTypeTodo = result.FindViewById<RadioButton>(Resource.Id.rbTypeTodo);
            _rbAbsence = result.FindViewById<RadioButton>(Resource.Id.rbTypeAbsence);

            _btnStartDate = result.FindViewById<DateChooserButtonView>(Resource.Id.btnStartDate);
            _btnStartHour = result.FindViewById<DateChooserButtonView>(Resource.Id.btnStartHour);
            _btnEndHour = result.FindViewById<DateChooserButtonView>(Resource.Id.btnEndHour);
            _btnEndDate = result.FindViewById<DateChooserButtonView>(Resource.Id.btnEndDate);
            _btnNotificationDate = result.FindViewById<DateChooserButtonView>(Resource.Id.btnNotificationDate);
            _btnPostponedDateApp = result.FindViewById<DateChooserButtonView>(Resource.Id.btnPostponedDateApp);

            _cbOutOfTown = result.FindViewById<CheckBoxButtonView>(Resource.Id.cbOutOfTown);
            _cbReserved = result.FindViewById<CheckBoxButtonView>(Resource.Id.cbReserved);
            _cbEnablePostponedDate = result.FindViewById<CheckBoxButtonView>(Resource.Id.cbEnablePostponedDate);

            _btnChooserFolder = result.FindViewById<ListChooserButtonView>(Resource.Id.btnFolder);
            _btnChooserCategory = result.FindViewById<ListChooserButtonView>(Resource.Id.btnCategory);
            _btnChooserResponsible = result.FindViewById<ListChooserButtonView>(Resource.Id.btnResponsible);
            _btnChooserAvailableBy = result.FindViewById<ListChooserButtonView>(Resource.Id.btnAvaliableby);
            _btnChooserContact = result.FindViewById<ListChooserButtonView>(Resource.Id.btnContact);
            _btnChooserPerson = result.FindViewById<ListChooserButtonView>(Resource.Id.btnPerson);
            _btnChooserLocation = result.FindViewById<ListChooserButtonView>(Resource.Id.btnLocal);

            _edtNotes = result.FindViewById<EditText>(Resource.Id.edtNotes);
            _edtAddress = result.FindViewById<EditText>(Resource.Id.edtAddress);
            _edtPhoneNumber = result.FindViewById<EditText>(Resource.Id.edtPhoneNumber);

            // In the Lawyer application type the hearing option is not shown at all.
            if (CoreContext.Current.ApplicationType == ApplicationType.Lawyer) {
                _rbTypeHearing.Visibility = ViewStates.Gone;
            }

            // The signed-in user is the responsible of an entry that has none. When an existing
            // entry is edited, FillAppointmentUIFields puts its stored responsible on the button.
            string loggedUserSignature = CoreContext.Current.CurrentUser.Signature;
            if (string.IsNullOrEmpty(_appointment.Responsible))
                _appointment.Responsible = loggedUserSignature;
            _btnChooserResponsible.Text = loggedUserSignature;

            var radioGrpType = result.FindViewById<RadioGroup>(Resource.Id.rgTypeApp);
            radioGrpType.CheckedChange += HandleCheckedChange;

            _btnStartDate.Click += OnStartDateButtonClick;
            _btnStartHour.Click += OnStartHourButtonClick;
            _btnEndHour.Click += OnEndHourButtonClick;
            _btnEndDate.Click += OnEndDateButtonClick;
            _btnNotificationDate.Click += OnNotificationDateButtonClick;
            _btnPostponedDateApp.Click += OnPostponedDateAppButtonClick;

            _btnChooserFolder.Click += OnChangeFolderButtonClick;
            _btnChooserCategory.Click += OnChangeCategoryButtonClick;
            _btnChooserResponsible.Click += OnChangeResponsibleButtonClick;
            _btnChooserAvailableBy.Click += OnChangeAvailableByButtonClick;
            _btnChooserContact.Click += OnChangeContactButtonClick;
            _btnChooserPerson.Click += OnChangePersonButtonClick;
            _btnChooserLocation.Click += OnChangeLocationButtonClick;
            _cbEnablePostponedDate.Click += CbEnablePostponedDate_Click;

            // Hearing can never be chosen by the user here; it only appears checked when an
            // existing hearing is loaded.
            _rbTypeHearing.Enabled = false;

            // A hearing stays a hearing: the other type buttons are disabled, so SaveAppointment
            // keeps the Hearing type.
            if (_appointment.Type == AppointmentType.Hearing) {
                _rbTypeAppointment.Enabled = false;
                _rbTypeTodo.Enabled = false;
                _rbAbsence.Enabled = false;
            }

            // Only existing appointments consult IsDoneAppEditable; on a new appointment the done
            // checkbox stays clickable.
            if (_createNewAppointment == false) {
                _cbDoneFromApp.Clickable = _appointment.IsDoneAppEditable();
            }

            return result;
        }
        /// <summary>
        /// Runs after OnCreateView, so every widget field is already assigned when the UI is
        /// filled.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            FillAppointmentUIFields();
            // Guarantees a non-null list for the available-by dialog, which clears and refills it
            // in place.
            _newResources = _appointment.Resources;
            _newResources = _newResources ?? new List<Domain.Resource>();
        }
        #endregion

        #region Toolbar

        private void Toolbar_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e) {
            ApplicationUtils.HideKeyboard(Activity);

            int menuItemId = e.Item.ItemId;

            // Hiding the keyboard first means a save does not leave the soft keyboard over the
            // dialogs that follow.
            switch(menuItemId) {
                case Android.Resource.Id.Home:
                    Parent.OnBackArrowPress();
                    break;
                case Resource.Id.menu_item_save_appointment:
                    SaveHandler();
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region Métodos Utilitários

        private void HandleCheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e) {
            _btnNotificationDate.Visibility = (e.CheckedId == Resource.Id.rbTypeTodo) ? ViewStates.Visible : ViewStates.Gone;
        }

        /// <summary>
        /// Copies the appointment into both the widgets and the private date fields, which are the
        /// values SaveAppointment writes back, so the two must stay in step.
        /// </summary>
        private void FillAppointmentUIFields() {
            _wasDone = _appointment.Done;

            // Postponed dates apply only to hearings: for any other type, both the enable checkbox
            // and the picker row are hidden.
            if (_appointment.Type != AppointmentType.Hearing) {
                _cbEnablePostponedDate.Visibility = ViewStates.Gone;
                TogglePostponedDateView(false);
            }

            if (_createNewAppointment == false) {
                _startDate = _appointment.StartDate;
                _startHour = _appointment.StartHour;
                // The end hour is not stored; it is rebuilt from the start hour plus the stored
                // length. For example, a start of 09:30 with a length of 01:45 gives an end of
                // 11:15.
                _endHour = _appointment.StartHour.AddHours(_appointment.Length.Hour).AddMinutes(_appointment.Length.Minute);
                _endDate = _appointment.EndDate;
                _notificationDate = _appointment.NotificationDate;
                _postponedDateApp = _appointment.PostponedDateApp;

                _btnStartDate.ValueText = _startDate.DateToString() ;
                _btnStartHour.ValueText = _startHour.TimeToString();
                _btnEndHour.ValueText = _endHour.TimeToString();
                _btnEndDate.ValueText = _endDate.DateToString();
                _btnNotificationDate.ValueText = _notificationDate.DateToString();

                // DateTime.MinValue means no postponed date. The checkbox and, for hearings, the
                // picker row follow that value.
                if (_postponedDateApp == DateTime.MinValue) {
                    _cbEnablePostponedDate.Checked = false;
                    TogglePostponedDateView(false);
                } else {
                    _cbEnablePostponedDate.Checked = true;
                    TogglePostponedDateView(_appointment.Type == AppointmentType.Hearing);
                    _btnPostponedDateApp.ValueText = _postponedDateApp.DateToString();
                }

                _cbDoneFromApp.Checked = _appointment.DoneApp;
                _edtDescription.Text = _appointment.Description;
                _edtNotes.Text = _appointment.Note;

                switch(_appointment.Type) {
                    case AppointmentType.Appointment:
                        _rbTypeAppointment.Checked = true;
                        break;
                    case AppointmentType.Hearing:
                        _rbTypeHearing.Checked = true;
                        break;
                    case AppointmentType.Todo:
                        _btnNotificationDate.Visibility = ViewStates.Visible;
                        View.FindViewById(Resource.Id.ll_enable_notification_date).Visibility = ViewStates.Visible;
                        _rbTypeTodo.Checked = true;
                        break;
                    case AppointmentType.Absence:
                        _rbAbsence.Checked = true;
                        break;
                    default:
                        break;
                }

                if (_appointment.Resources != null) {
                    // The available-by text is filled only when at least one linked resource is
                    // someone other than the signed-in user; an appointment with only the current
                    // user keeps the button's default text.
                    bool linkedResources = _appointment.Resources.Where(item => item.Signature != CoreContext.Current.CurrentUser.Signature).ToList().Any();

                    if (linkedResources) {
                        _newResources = _appointment.Resources;
                        _btnChooserAvailableBy.Text = CoreUtils.CreateResourceAppointmentString(_appointment.Resources);
                    }
                }

                if (string.IsNullOrEmpty(_appointment.Place) == false) {
                    _btnChooserLocation.Text = _appointment.Place;
                }

                _cbOutOfTown.Checked = _appointment.OutOfTown;
                _cbReserved.Checked = _appointment.Reserved;

                // The stored responsible replaces the signed-in user's signature that OnCreateView
                // placed on the button.
                if (string.IsNullOrEmpty(_appointment.Responsible) == false) {
                    _btnChooserResponsible.Text = _appointment.Responsible;
                }

                if (_appointment.Contact != null) {
                    _btnChooserContact.Text = _appointment.Contact.ToString();
                }

                _edtAddress.Text = _appointment.Address;

                if (_appointment.Person != null) {
                    _btnChooserPerson.Text = _appointment.Person.ToString();
                }

                _edtPhoneNumber.Text = _appointment.Phonenumber;

                // Linked appointments keep their dates and hours: all four date and time buttons
                // are disabled.
                if (_appointment.LinkedAppointments) {
                    _btnStartDate.Enabled = false;
                    _btnStartHour.Enabled = false;
                    _btnEndDate.Enabled = false;
                    _btnEndHour.Enabled = false;
                }
            } else {

                var currentDate = DateTime.Now;
                _startDate = _initialDateValue;
                // Only the time matters, so the date part is fixed to year 1. With a clock of
                // 14:20, the start is 14:20 and the end 15:20.
                _startHour = new DateTime(1, 1, 1, currentDate.Hour, currentDate.Minute, 0);
                _endDate = _initialDateValue;
                _endHour = new DateTime(1, 1, 1, currentDate.Hour, currentDate.Minute, 0).AddHours(1);
                // A new appointment's notification date starts equal to its start date.
                _notificationDate = _startDate;

                _btnStartDate.ValueText = _startDate.DateToString();
                _btnStartHour.ValueText = _startHour.TimeToString();
                _btnEndHour.ValueText = _endHour.TimeToString();
                _btnEndDate.ValueText = _endDate.DateToString();
                _btnNotificationDate.ValueText = _notificationDate.DateToString();

                _cbEnablePostponedDate.Checked = false;
                TogglePostponedDateView(false);
            }

            if (_appointment.Folder != null) {
                _btnChooserFolder.Text = _appointment.Folder.ToString();
            }

            if (string.IsNullOrEmpty(_appointment.Category) == false) {
                _btnChooserCategory.Text = _appointment.Category;
            }
        }

        /// <summary>
        /// Collects one message per failed rule on its own line, then shows them all together in a
        /// single warning dialog. For example, an empty description with inconsistent dates gives
        /// two lines. Returns true only when no rule failed.
        /// </summary>
        private bool CheckInput() {
            var errorMessage = new StringBuilder();

            if (string.IsNullOrEmpty(_edtDescription.Text)) {
                errorMessage.Append(GetString(Resource.String.msgFldDescription) + "\n");
            }

            // The responsible button still showing the generic "choose" text means no responsible
            // has been picked.
            if (_btnChooserResponsible.Text == GetString(Resource.String.txt_choose)) {
                errorMessage.Append(GetString(Resource.String.msgChooserResponsible) + "\n");
            }

            if (_inconsistentHours) {
                errorMessage.Append(GetString(Resource.String.msg_hours_inconsistent) + "\n");
            }

            if (_inconsistentDates) {
                errorMessage.Append(GetString(Resource.String.msg_dates_inconsistent) + "\n");
            }

            var errorText = errorMessage.ToString();

            if (errorText.EndsWith("\n", StringComparison.Ordinal)) { // Erase the last \n
                errorText = errorText.Substring(0, errorText.Length - 1);
            }

            bool result = string.IsNullOrEmpty(errorText);

            if (result == false) {
                DialogUtils.ShowDialog(Activity, errorText, GetString(Resource.String.txt_warning), false, GetString(Resource.String.txt_ok));
            }

            return result;
        }

        /// <summary>
        /// Writes the widgets and private fields back into the appointment and then saves it,
        /// passing the done state loaded at the start and the chosen folder, contact, person and
        /// resources.
        /// </summary>
        private async Task SaveAppointment() {
            _appointment.DoneApp = _cbDoneFromApp.Checked;
            _appointment.Description = _edtDescription.Text;
            _appointment.Note = _edtNotes.Text;

            // If no type button is checked, the appointment keeps the type it already had.
            if (_rbTypeAppointment.Checked)
                _appointment.Type = AppointmentType.Appointment;

            if (_rbTypeHearing.Checked)
                _appointment.Type = AppointmentType.Hearing;

            if (_rbTypeTodo.Checked)
                _appointment.Type = AppointmentType.Todo;

            if (_rbAbsence.Checked) {
                _appointment.Type = AppointmentType.Absence;
            }

            _appointment.StartDate = _startDate;
            // AppointmentDate is always kept equal to the start date.
            _appointment.AppointmentDate = _startDate;
            _appointment.StartHour = _startHour;
            _appointment.EndDate = _endDate;
            _appointment.NotificationDate = _notificationDate;
            _appointment.PostponedDateApp = _postponedDateApp;
            // The length is stored as a DateTime holding the duration as ticks. For example, 09:00
            // to 10:30 gives 0001-01-01 01:30, which FillAppointmentUIFields reads back through
            // its Hour and Minute.
            _appointment.Length = new DateTime((_endHour - _startHour).Ticks);

            // The contact IDs come from ServerId, which is why the pickers only list contacts with
            // a positive ServerId.
            if (_contact != null) {
                _appointment.Contact = _contact;
                _appointment.ContactId = _contact.ServerId;
            }

            _appointment.Address = _edtAddress.Text;

            if (_person != null) {
                _appointment.Person = _person;
                _appointment.PersonId = _person.ServerId;
            }

            _appointment.Phonenumber = _edtPhoneNumber.Text;

            _appointment.Resources = _newResources;
            _appointment.OutOfTown = _cbOutOfTown.Checked;
            _appointment.Reserved = _cbReserved.Checked;

            await _appointment.Save(_wasDone, _appointment.Folder, _appointment.Contact, _appointment.Person, _newResources);
        }
        /// <summary>
        /// Input is validated before the progress dialog opens, so a failed check shows only the
        /// warning. An InstantSyncException is reported with a toast but still dismisses the dialog
        /// and notifies the parent, so the screen closes in that case too.
        /// </summary>
        private async void SaveHandler() {
            if (CheckInput() == false) {
                return;
            }

            var pd = DialogUtils.ShowProgressDialog(Activity, GetString(Resource.String.dialog_saving));
            try {
                await SaveAppointment();
            } catch(Core.Exceptions.InstantSyncException) {
                Toast.MakeText(Activity, Resource.String.instant_sync_error_appointment, ToastLength.Long).Show();
            }
            pd.Dismiss();

            if (_createNewAppointment)
                Parent.OnAppointmentCreated(_appointment);
            else
                Parent.OnAppointmentEdit(_appointment);
        }

        /// <summary>
        /// Shows or hides both the postponed date button and its surrounding row together. It
        /// relies on View, so it must not run before OnCreateView has returned.
        /// </summary>
        private void TogglePostponedDateView(bool visible) {
            if (visible) {
                _btnPostponedDateApp.Visibility = ViewStates.Visible;
                View.FindViewById(Resource.Id.ll_postponed_date_read).Visibility = ViewStates.Visible;
                return;
            }
            _btnPostponedDateApp.Visibility = ViewStates.Gone;
            View.FindViewById(Resource.Id.ll_postponed_date_read).Visibility = ViewStates.Gone;
        }

        #endregion

        #region Evento dos Botões

        /// <summary>
        /// Changing the start date also resets the notification date to the same day, so a
        /// notification date set earlier is replaced.
        /// </summary>
        private void OnStartDateButtonClick(object sender, System.EventArgs evnt) {
            // DatePickerDialog takes a zero-based month while DateTime.Month is one-based.
            var currentDate = (_startDate == DateTime.MinValue) ? DateTime.Now : _startDate;
            var dlgDatePick = new DatePickerDialog(Activity, (s, e) => {
                _startDate = e.Date;
                _btnStartDate.ValueText = _startDate.DateToString();

                _notificationDate = _startDate;
                _btnNotificationDate.ValueText = _btnStartDate.ValueText;

                // Only the start button is marked when the start day is after the end day; a
                // consistent pick clears the marks on both buttons and the shared flag.
                if (_startDate.Date.CompareTo(_endDate.Date) > 0) {
                    _btnStartDate.Invalidate = true;
                    _inconsistentDates = true;
                } else {
                    _btnStartDate.Invalidate = false;
                    _btnEndDate.Invalidate = false;
                    _inconsistentDates = false;
                }

            }, currentDate.Year, currentDate.Month - 1, currentDate.Day);

            dlgDatePick.Show();
        }
        private void OnStartHourButtonClick(object sender, System.EventArgs evnt) {
            var dlgTimepick = new TimePickerDialog(Activity, (s, e) => {
                // Keeps the date part of _startHour and replaces only its time with the picked
                // hour and minute.
                _startHour = _startHour.Date + new TimeSpan(e.HourOfDay, e.Minute, 0);

                // When the new start time is later than the end time, the end is moved up to
                // match, so after the start hour is picked the hours are consistent. The
                // _inconsistentHours flag is set only from the end-hour picker and cleared here.
                if (_startHour.TimeOfDay.CompareTo(_endHour.TimeOfDay) > 0) {
                    _endHour = _startHour;
                    _btnEndHour.ValueText = _startHour.TimeToString();
                }
                _btnEndHour.Invalidate = false;
                _inconsistentHours = false;

                _btnStartHour.ValueText = _startHour.TimeToString();
            }, _startHour.Hour, _startHour.Minute, true);

            dlgTimepick.Show();
        }
        /// <summary>
        /// Unlike the start-hour picker, this one does not move the other value: an end time
        /// earlier than the start marks the end button and sets _inconsistentHours, which blocks
        /// saving. For example, start 10:00 with end 09:00 is flagged.
        /// </summary>
        private void OnEndHourButtonClick(object sender, System.EventArgs evnt) {
            var dlgTimepick = new TimePickerDialog(Activity, (s, e) => {
                _endHour = _endHour.Date + new TimeSpan(e.HourOfDay, e.Minute, 0);
                _btnEndHour.ValueText = _endHour.TimeToString();

                if (_startHour.TimeOfDay.CompareTo(_endHour.TimeOfDay) > 0) {
                    _btnEndHour.Invalidate = true;
                    _inconsistentHours = true;
                } else {
                    _btnEndHour.Invalidate = false;
                    _btnStartHour.Invalidate = false;
                    _inconsistentHours = false;
                }
            }, _endHour.Hour, _endHour.Minute, true);

            dlgTimepick.Show();
        }
        private void OnEndDateButtonClick(object sender, System.EventArgs evnt) {
            var currentDate = (_endDate == DateTime.MinValue) ? DateTime.Now : _endDate;

            // Mirrors the start-date check from the end side: for example, a start on the 10th
            // with an end picked on the 8th marks the end button and sets _inconsistentDates.
            var dlgDatePick = new DatePickerDialog(Activity, (s, e) => {
                _endDate = e.Date;
                _btnEndDate.ValueText = _endDate.DateToString();

                if (_startDate.Date.CompareTo(_endDate.Date) > 0) {
                    _btnEndDate.Invalidate = true;
                    _inconsistentDates = true;
                } else {
                    _btnStartDate.Invalidate = false;
                    _btnEndDate.Invalidate = false;
                    _inconsistentDates = false;
                }
            }, currentDate.Year, currentDate.Month - 1, currentDate.Day);

            dlgDatePick.Show();
        }
        private void OnNotificationDateButtonClick(object sender, System.EventArgs evnt) {
            // With no notification date yet, the picker opens on the start date.
            var currentDate = (_notificationDate == DateTime.MinValue) ? _startDate : _notificationDate;

            var dlgDatePick = new DatePickerDialog(Activity, (s, e) => {
                _notificationDate = e.Date;
                _btnNotificationDate.ValueText = _notificationDate.DateToString(); ;
            }, currentDate.Year, currentDate.Month - 1, currentDate.Day) {
                // The picker's latest selectable day is the start date, so a notification can't be
                // set after the appointment begins.
                DatePicker = { MaxDate = _startDate.GetMillisecondsSince1970() }
            };
            dlgDatePick.Show();
        }
        private void OnPostponedDateAppButtonClick(object sender, System.EventArgs evnt) {
            // With no postponed date yet, the picker opens on the start date.
            var currentDate = (_postponedDateApp == DateTime.MinValue) ? _startDate : _postponedDateApp;

            var dlgDatePick = new DatePickerDialog(Activity, (s, e) => {
                _postponedDateApp = e.Date;
                _btnPostponedDateApp.ValueText = _postponedDateApp.DateToString();
            }, currentDate.Year, currentDate.Month - 1, currentDate.Day);

            dlgDatePick.Show();
        }

        /// <summary>
        /// Checking the box sets the postponed date to today and shows the picker row. Unchecking
        /// it stores DateTime.MinValue, which FillAppointmentUIFields reads as "no postponed date".
        /// </summary>
        private void CbEnablePostponedDate_Click(object sender, EventArgs e) {
            bool enabled = _cbEnablePostponedDate.Checked;
            TogglePostponedDateView(enabled);

            if (enabled) {
                _postponedDateApp = DateTime.Today;
                _btnPostponedDateApp.ValueText = _postponedDateApp.DateToString();
            } else {
                _postponedDateApp = DateTime.MinValue;
            }
        }
        /// <summary>
        /// The folder can only be chosen while creating; for an existing appointment a toast is
        /// shown and no dialog opens.
        /// </summary>
        private async void OnChangeFolderButtonClick(object sender, System.EventArgs e) {
            if (_createNewAppointment == false) {
                Toast.MakeText(Activity, GetString(Resource.String.updating_the_folder), ToastLength.Short).Show();
                return;
            }

            var folders = await RepoManager.FolderRepo.GetAllAsync(true);
            var listToShow = new List<Folder>();

            foreach(Domain.Folder item in folders) {
                listToShow.Add(item);
            }

            string title = ApplicationUtils.Context.GetString(Resource.String.txt_select_folder);

            DialogUtils.ShowFragmentDialog(
                new DialogUtils.ListViewDialogFragment<Folder>(Activity, listToShow, false, false, title, true, (Folder result, int position) => {
                    _btnChooserFolder.Text = result.Name;
                    _appointment.Folder = result;
                    _appointment.FolderId = result.ServerId;
                }), Activity, "5");
        }
        private async void OnChangeCategoryButtonClick(object sender, System.EventArgs e) {
            var categoryItems = await RepoManager.SystemTableRepo.GetAll(SystemTableEntityType.Category);
            string title = ApplicationUtils.Context.GetString(Resource.String.Category);

            // The button shows the entry's display text, while the appointment stores only its
            // Acronym.
            DialogUtils.ShowFragmentDialog(new DialogUtils.ListViewDialogFragment<Domain.SystemTableEntity>(Activity, categoryItems, false, false, title, true, (SystemTableEntity result, int position) => {
                _btnChooserCategory.Text = result.ToString();
                _appointment.Category = result.Acronym;
            }), Activity, "4");
        }
        private async void OnChangeResponsibleButtonClick(object sender, System.EventArgs e) {
            string title = ApplicationUtils.Context.GetString(Resource.String.txt_choose);

            var resources = await RepoManager.ResourceRepo.FilterByPermission(true);
            // The chosen resource's signature becomes the responsible, replacing the signed-in
            // user's default.
            DialogUtils.ShowFragmentDialog(new DialogUtils.ListViewDialogFragment<Domain.Resource>(Activity, resources, false, false, title, true, (Domain.Resource result, int position) => {
                _appointment.Responsible = result.Signature;
                _btnChooserResponsible.Text = result.Signature;
            }), Activity, "1");

        }
        /// <summary>
        /// Shows every resource from FilterByPermission with a checkbox. A box starts checked when
        /// a resource with the same Id is already in _newResources.
        /// </summary>
        private async void OnChangeAvailableByButtonClick(object sender, System.EventArgs e) {
            string title = ApplicationUtils.Context.GetString(Resource.String.available_by);
            var listToShow = new List<KeyValuePair<Domain.Resource, bool>>();

            var usedItems = _newResources;
            var resources = await RepoManager.ResourceRepo.FilterByPermission(true);

            resources.ForEach(i => {
                bool selected = usedItems != null && usedItems.Contains(i, (o1, o2) => o1.Id == o2.Id);
                listToShow.Add(new KeyValuePair<Domain.Resource, bool>(i, selected));
            });

            DialogUtils.ShowFragmentDialog(new DialogUtils.CheckBoxListViewDialogFragment<Domain.Resource>(Activity, listToShow, false, false, true, title, (item) => item.ToString(), result => {
                var filteredItems = result.Where(r => r.Value).ToList();

                // The shared list is cleared and refilled in place, so it holds only the checked
                // resources; if none is checked, the button shows the "not selected" text.
                _newResources.Clear();
                filteredItems.ForEach(element => _newResources.Add(element.Key));

                _btnChooserAvailableBy.Text = filteredItems.Any() ? CoreUtils.CreateResourceAppointmentString(_newResources) : GetString(Resource.String.dialog_not_selected);
            }), Activity, "1");
        }
        private async void OnChangeContactButtonClick(object sender, System.EventArgs e) {
            string title = ApplicationUtils.Context.GetString(Resource.String.txt_choose);

            // Only contacts with a positive ServerId are offered, since that ID is what
            // SaveAppointment stores as ContactId.
            var contacts = (await RepoManager.ContactRepo.GetAllAsync(true)).Where(c => c.ServerId > 0).ToList();
            DialogUtils.ShowFragmentDialog(new DialogUtils.ListViewDialogFragment<Contact>(Activity, contacts, false, false, title, true, async (Contact result, int position) => {
                _contact = result;
                _btnChooserContact.Text = result.ToString();
                await AssignContact(_contact);
            }), Activity, "1");
        }
        private async void OnChangePersonButtonClick(object sender, System.EventArgs e) {
            string title = ApplicationUtils.Context.GetString(Resource.String.txt_choose);

            var contacts = (await RepoManager.ContactRepo.GetAllAsync(true)).Where(c => c.ServerId > 0).ToList();
            DialogUtils.ShowFragmentDialog(new DialogUtils.ListViewDialogFragment<Contact>(Activity, contacts, false, false, title, true, async (Contact result, int position) => {
                _person = result;
                _btnChooserPerson.Text = result.ToString();
                // Picking a person fills the phone and address fields the same way picking a
                // contact does.
                await AssignContact(_person);
            }), Activity, "1");
        }
        private async void OnChangeLocationButtonClick(object sender, System.EventArgs e) {
            var locationItems = await RepoManager.SystemTableRepo.GetAll(SystemTableEntityType.Place);
            string title = ApplicationUtils.Context.GetString(Resource.String.select_location);

            // As with category, the button shows the entry's text while the appointment's Place
            // gets its Acronym.
            DialogUtils.ShowFragmentDialog(new DialogUtils.ListViewDialogFragment<SystemTableEntity>(Activity, locationItems, false, false, title, true, (SystemTableEntity result, int position) => {
                _btnChooserLocation.Text = result.ToString();
                _appointment.Place = result.Acronym;
            }), Activity, "4");
        }
        /// <summary>
        /// Reloads the contact's details through FillContactInfos, then fills only the phone and
        /// address fields that are still blank, so text the user typed is never overwritten.
        /// </summary>
        private async Task AssignContact(Domain.Contact contact) {
            contact = await RepoManager.ContactRepo.FillContactInfos(contact, true, true);

            if (string.IsNullOrWhiteSpace(_edtPhoneNumber.Text)) {
                // Only a phone entry marked preferential is used; contacts without one leave the
                // field empty.
                var phoneAddress = contact.Addresses.SingleOrDefault(a => a.AddressType == AddressType.Phone && a.Preferential);

                if (phoneAddress != null) {
                    _edtPhoneNumber.Text = phoneAddress.PhoneNumber;
                }
            }

            if (string.IsNullOrWhiteSpace(_edtAddress.Text)) {
                // Takes the first entry of address type and uses its ToString as the address text.
                var address = contact.Addresses.FirstOrDefault(a => a.AddressType == AddressType.Address);
                if (address != null) {
                    _edtAddress.Text = address.ToString();
                }
            }
        }

        #endregion
    }
}
