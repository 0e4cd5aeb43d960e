/*
 * Shows the details of one appointment in a fragment: a toolbar with actions and a container that
 * is filled with header, value and separator rows. NewInstance stores the appointment and the
 * flags that OnCreateView and OnViewCreated read later. Loading runs from OnViewCreated through
 * UpdateAppointment. That path does an optional repository fill, initializes the appointment
 * service, and then calls FillAppointmentFields, which appends the rows in a fixed section order.
 * Toolbar actions and taps on rows are passed to the hosting component through IParent, which the
 * base class exposes as Parent.
 */
namespace CommonDroid.Fragments
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using CommonDroid.Source.Activities;
    using CommonDroid.Utils;
    using CommonDroid.Views;
    using Core;
    using Core.Exceptions;
    using Core.Extensions;
    using Core.Repository;
    using Core.Utils;
    using Domain;
    using Toolbar = Android.Support.V7.Widget.Toolbar;
    using Resource = CommonDroid.Resource;

    /// <summary>
    /// Fragment whose host must implement IParent, so toolbar actions, back navigation and delete
    /// results can be reported to it.
    /// </summary>
    public sealed class AppointmentDetailsFragment : BaseFragment<AppointmentDetailsFragment.IParent>
    {
        #region attributes
        /// <summary>
        /// Flags set only by NewInstance. They decide whether the details are hidden, whether the
        /// back icon is drawn, whether the toolbar keeps its menu, and whether the repository fill
        /// runs before rendering.
        /// </summary>
        bool _hideInformations,
             _setNavigationicon,
             _showToolbarActions,
             _fillAppointmentInfo;

        /// <summary>
        /// The appointment being shown. It is filled in place by the repository and handed
        /// unchanged to every IParent callback.
        /// </summary>
        Appointment _appointment;

        /// <summary>
        /// Container that FillAppointmentFields appends rows to and that UpdateAppointment clears
        /// before each rebuild.
        /// </summary>
        LinearLayout _lyDynamicContent;
        /// <summary>
        /// Fixed checkboxes from the layout. Only FillAppointmentFields sets their Checked and
        /// visibility state.
        /// </summary>
        CheckBoxButtonView _cbReserved, _cbOutOfTown, _cbDone, _cbDoneFromApp;
        Toolbar _toolbar;

        #endregion

        #region factory method

        /// <summary>
        /// Builds the fragment with its state already set, so nothing has to be read from arguments
        /// later. Details are hidden when the appointment is reserved and its responsible differs
        /// from the current user's signature. For example, Reserved true with Responsible "AB"
        /// while the user is "CD" gives a hidden fragment. Reserved true with Responsible "CD" does
        /// not.
        /// </summary>
        public static AppointmentDetailsFragment NewInstance(Appointment appointment, bool showBackIcon, bool fillAppointmentInfo = true, bool showToolbarActions = true)
        {
            return new AppointmentDetailsFragment
            {
                _appointment = appointment,
                _hideInformations = appointment.Reserved && appointment.Responsible != CoreContext.Current.CurrentUser.Signature,
                _setNavigationicon = showBackIcon,
                _showToolbarActions = showToolbarActions,
                _fillAppointmentInfo = fillAppointmentInfo
            };
        }

        #endregion

        #region life cycle methods

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Stops the window from resizing or panning when the soft keyboard opens. This setting
            // applies to the whole activity window, not only to this fragment.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_appointment_details, container, false);

            // Registers the state container and its failure and loading layouts, which the UiState
            // assignments in this class switch between.
            InitStates(view, Resource.Id.msv_appointment_details_state, Resource.Id.rl_appointment_state_failure, Resource.Id.rl_appointment_state_loading);

            _toolbar = view.FindViewById<Toolbar>(Resource.Id.tb_appointments_view);

            if (_setNavigationicon)
            {
                _toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_mtrl_am_alpha);
            }

            // The click listener is attached even when no back icon was set. Without an icon there
            // is nothing visible to tap.
            _toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnBackArrowPress));

            // Hidden appointments never get the menu or its click handler, so none of the edit,
            // delete, documents or time sheet actions can be reached for them.
            if (!_hideInformations)
            {
                _toolbar.InflateMenu(Resource.Menu.menu_appointments_view);
                _toolbar.MenuItemClick += Toolbar_MenuItemClick;
            }

            // Clearing runs after the inflation above, so the items are removed while the handler
            // stays attached. For a hidden appointment the menu is already empty.
            if (!_showToolbarActions)
            {
                _toolbar.Menu.Clear();
            }

            _lyDynamicContent = view.FindViewById<LinearLayout>(Resource.Id. ly_appointment_detail_dynamicContent);
            _cbReserved = view.FindViewById<CheckBoxButtonView>(Resource.Id.cb_appointment_view_reserved);
            _cbOutOfTown = view.FindViewById<CheckBoxButtonView>(Resource.Id.cb_appointment_view_outOfTown);
            _cbDone = view.FindViewById<CheckBoxButtonView>(Resource.Id.cb_appointment_view_done);
            _cbDoneFromApp = view.FindViewById<CheckBoxButtonView>(Resource.Id.cb_appointment_view_doneFromApp);

            return view;
        }

        /// <summary>
        /// Hidden appointments go straight to the failure state and skip every repository call.
        /// Otherwise the view is filled asynchronously after it exists, so the FindViewById fields
        /// are already assigned.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            if (_hideInformations)
            {
                UiState = UiState.Failure;
                return;
            }

            await UpdateAppointment();
        }

        #endregion

        #region events

        /// <summary>
        /// Routes each toolbar item to a local action or an IParent callback. Ids not listed here
        /// are ignored.
        /// </summary>
        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Resource.Id.action_view_appointment_documents:
                    ShowDocuments();
                    break;
                case Resource.Id.action_view_appointment_reschedule:
                    // Editing is delegated to the host only when the permission check passes.
                    // Otherwise a long toast reports the denial and nothing else happens.
                    if (PermissionsHelper.CanUpdate(_appointment))
                    {
                        Parent.OnEditAppointment(_appointment);
                    }
                    else
                    {
                        Toast.MakeText(Activity, GetString(Resource.String.PermissionDeniedError), ToastLength.Long).Show();
                    }

                    break;
                case Resource.Id.action_view_appointment_delete:
                    DeleteAppointment();
                    break;
                case Resource.Id.action_viewAppointment_timeSheet:
                    Parent.OnShowTimeSheets(_appointment);
                    break;
                // The home item takes the same path as the toolbar navigation listener.
                case Android.Resource.Id.Home:
                    Parent.OnBackArrowPress();
                    break;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Can run again on an already shown fragment. Removing all views first keeps a refresh
        /// from appending a second copy of every row. The state goes to loading for the whole
        /// rebuild and to success at the end.
        /// </summary>
        public async Task UpdateAppointment()
        {
            _lyDynamicContent?.RemoveAllViews();
            _toolbar.Title = _appointment.ToString();

            UiState = UiState.Loading;

            if (_fillAppointmentInfo)
            {
                // Only when requested does the appointment get filled from the repository before
                // rendering. Otherwise its current fields are used as they are.
                await RepoManager.AppointmentRepo.FillAppointmentInfo(_appointment);
            }

            // The service is initialized only after the fill above, so it works from the loaded
            // data rather than from the bare appointment.
            Injector.Resolve<AppointmentService>().InitializeFromAppointment(_appointment); //Do fill after getting the resources

            await FillAppointmentFields();

            // Success is set even when FillAppointmentFields returned early because the activity
            // was gone.
            UiState = UiState.Success;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Checks run in order: permission first, then whether the appointment is still erasable,
        /// and only then the confirmation dialog. Each failure shows its own long toast and stops.
        /// </summary>
        void DeleteAppointment()
        {
            if (!PermissionsHelper.CanDelete(_appointment))
            {
                Toast.MakeText(Activity, GetString(Resource.String.PermissionDeniedError), ToastLength.Long).Show();
                return;
            }

            if (!_appointment.IsEresable())
            {
                Toast.MakeText(Activity, GetString(Resource.String.OldAppointmentDeleteError), ToastLength.Long).Show();
                return;
            }

            // The delete runs only from the dialog's positive action.
            DialogUtils.ShowDialog(Activity, Resource.String.Delete, Resource.String.WantDelete, false, Resource.String.Yes, Resource.String.No, async () =>
                {
                    // An InstantSyncException only adds a toast. The host is still told about the
                    // deletion afterwards. Other exceptions are not caught in this lambda.
                    try {
                        await _appointment.Delete();
                    }
                    catch (InstantSyncException)
                    {
                        Toast.MakeText(Activity, GetString(Resource.String.ErrorInstantSyncDelete), ToastLength.Long).Show();
                    }

                    Parent.OnDeleteAppointment(_appointment);
                });
        }

        void ShowDocuments()
        {
            Parent.OnShowDocuments(_appointment);
        }

        /// <summary>
        /// Appends every section in display order. It returns without touching anything when the
        /// fragment has no activity or the view was never created.
        /// </summary>
        async Task FillAppointmentFields()
        {
            if (Activity == null || _lyDynamicContent == null)
            {
                return;
            }

            // Both done states come straight from the appointment each time the fields are filled.
            _cbDone.Checked = _appointment.Done;
            _cbDoneFromApp.Checked = _appointment.DoneApp;

            // The app-done box is shown only while the appointment allows editing it, so a refresh
            // after it became editable shows it again.
            _cbDoneFromApp.Visibility = _appointment.IsDoneAppEditable() ? ViewStates.Visible : ViewStates.Gone;

            // Each row is followed by its own separator. This one opens the list above the type
            // row.
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            // Types not named in the switch keep the empty string, so the type row is still added
            // but with no value.
            var appointmentTypeString = string.Empty;
            switch(_appointment.Type)
            {
                case AppointmentType.Email:
                    appointmentTypeString = GetString(Resource.String.Email);
                    break;
                case AppointmentType.Misc:
                    appointmentTypeString = GetString(Resource.String.Miscellaneous);
                    break;
                case AppointmentType.Postponed:
                    appointmentTypeString = GetString(Resource.String.Postponed);
                    break;
                case AppointmentType.Hearing:
                    appointmentTypeString = GetString(Resource.String.Hearing);
                    break;
                case AppointmentType.Intern:
                    appointmentTypeString = GetString(Resource.String.Intern);
                    break;
            }

            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.Type), appointmentTypeString));
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            #region description
            _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.Description)));
            _lyDynamicContent.AddView(new DetailsItemTextView(Activity, _appointment.Description));
            _lyDynamicContent.AddView(new SeparatorView(Activity));
            #endregion

            #region note
            // Header, text and separator for the note are added only when a note exists. The
            // description section above is always shown, even when empty.
            if (!string.IsNullOrEmpty(_appointment.Note))
            {
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, Activity.GetString(Resource.String.Note)));
                _lyDynamicContent.AddView(new DetailsItemTextView(Activity, _appointment.Note));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            #endregion

            #region planner
            _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.Planner)));
            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.Responsible), _appointment.Responsible));
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            // The current user is left out of the resource list. For example, resources "AB" and
            // "CD" with current user "CD" show only "AB". If the user is the only resource, the
            // whole row is skipped.
            if (_appointment.Resources != null)
            {
                List<Domain.Resource> resources = _appointment.Resources.Where(item => item.Signature != CoreContext.Current.CurrentUser.Signature).ToList();

                if (resources.Any())
                {
                    _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.AffAppoint), CoreUtils.CreateResourceAppointmentString(resources)));
                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }
            }
            #endregion

            #region dates
            _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.DatesTime)));
            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.StartDate), DateTimeUtils.DateToString(_appointment.StartDate)));
            _lyDynamicContent.AddView(new SeparatorView(Activity));
            // Read once because it is used both for the end hour and for the length row further
            // down.
            var length = _appointment.Length;

            // The end hour is derived by adding the length's ticks to the start hour. A start of
            // 9:00 with a length of 1 h 30 min shows an end of 10:30.
            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.StartEndHour), DateTimeUtils.TimeToString(_appointment.StartHour) + " - " + DateTimeUtils.TimeToString(_appointment.StartHour.AddTicks(length.Ticks))));
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            // For hearings the end date appears only when it is set. For miscellaneous
            // appointments it appears always, even at DateTime.MinValue.
            if ((_appointment.EndDate != DateTime.MinValue && _appointment.Type == AppointmentType.Hearing) ||
                _appointment.Type == AppointmentType.Misc)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.EndDateAudience), DateTimeUtils.DateToString(_appointment.EndDate)));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            // Both postponed dates are limited to postponed appointments, and each one is shown
            // only when it differs from DateTime.MinValue.
            if (_appointment.Type == AppointmentType.Postponed &&
                _appointment.PostponedDate != DateTime.MinValue)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.PostponedDate), DateTimeUtils.DateToString(_appointment.PostponedDate)));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (_appointment.Type == AppointmentType.Postponed &&
                _appointment.PreviousHearingDate != DateTime.MinValue)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.PreviousHearingDate), DateTimeUtils.DateToString(_appointment.PreviousHearingDate)));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            // Same rule as the end date: a set notification date for hearings, always for
            // miscellaneous appointments.
            if ((_appointment.NotificationDate != DateTime.MinValue && _appointment.Type == AppointmentType.Hearing) ||
                _appointment.Type == AppointmentType.Misc)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.NotificationDate), DateTimeUtils.DateToString(_appointment.NotificationDate)));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            // The app postponed date needs both a set value and the appointment allowing it to be
            // edited.
            if (_appointment.PostponedDateApp != DateTime.MinValue && _appointment.IsPostponedDateAppEditable())
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.PostponedDateApp), DateTimeUtils.DateToString(_appointment.PostponedDateApp)));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.Length), DateTimeUtils.TimeToString(length)));
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            // Total hours appear only for hearings.
            if (_appointment.Type == AppointmentType.Hearing)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.TotalHours), _appointment.TotalHoursString));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            #endregion

            #region case
            // The folder name and number rows both open the case screen for the folder id. The
            // lambdas read _appointment.Folder when the row is tapped, not when it is built.
            if(_appointment.Folder != null)
            {
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.Case)));
                var appFolderNameView = new DetailsItemSectionView(Activity, GetString(Resource.String.Folder), _appointment.Folder.Name);

                appFolderNameView.Click += (sender, e) => {
                    CaseContainerActivity.NewInstance(Activity, _appointment.Folder.Id);
                };

                _lyDynamicContent.AddView(appFolderNameView);
                _lyDynamicContent.AddView(new SeparatorView(Activity));

                var appFolderNumberView = new DetailsItemSectionView(Activity, GetString(Resource.String.Number), _appointment.Folder.Number);

                appFolderNumberView.Click += (sender, e) => {
                    CaseContainerActivity.NewInstance(Activity, _appointment.Folder.Id);
                };

                _lyDynamicContent.AddView(appFolderNumberView);
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            // Judicial rows are added one by one and only for non-empty values. The header can
            // therefore appear with no rows under it.
            if (_appointment.Folder != null && _appointment.Folder.JudicialData != null)
            {
                var judicialData = _appointment.Folder.JudicialData;
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.JudicialData)));

                if(!string.IsNullOrEmpty(judicialData.AuthorityCity))
                {
                    _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.Court), judicialData.AuthorityCity));
                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }

                if(!string.IsNullOrEmpty(judicialData.RoleNumberString))
                {
                    _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.RoleNumber), judicialData.RoleNumberString));
                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }

                if(!string.IsNullOrEmpty(judicialData.AuthoritySignature))
                {
                    _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.AuthSignature), judicialData.AuthoritySignature));
                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }

                if(!string.IsNullOrEmpty(judicialData.SectionNumber))
                {
                    _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.SectionNumber), judicialData.SectionNumber));
                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }

                if(!string.IsNullOrEmpty(judicialData.JudgeName))
                {
                    _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.Judge), judicialData.JudgeName));
                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }
            }
            #endregion

            #region location and category
            // One shared header is added when either the place or the category is present.
            if(!string.IsNullOrEmpty(_appointment.Place) || !string.IsNullOrEmpty(_appointment.Category))
            {
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, Activity.GetString(Resource.String.LocationAndCategory)));
            }

            if(!string.IsNullOrEmpty(_appointment.Place))
            {
                // The acronym is resolved to a description from the system table. The row shows
                // both, e.g. place "X1" with description "Main hall" becomes "(X1) Main hall".
                var description = await RepoManager.SystemTableRepo.AcronymToDescription(SystemTableEntityType.Place, _appointment.Place);
                // The user may have left the screen during the lookup.
                if (Activity == null)
                {
                    return;
                }
                var placeStr = $"({_appointment.Place}) {description}";
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, Activity.GetString(Resource.String.Placeviews), placeStr));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if(!string.IsNullOrEmpty(_appointment.Category))
            {
                var description = await RepoManager.SystemTableRepo.AcronymToDescription(SystemTableEntityType.Category, _appointment.Category);
                // Returning after either lookup leaves the later sections and the reserved and
                // out-of-town checkboxes at their previous state.
                if (Activity == null)
                {
                    return;
                }
                var categoryStr = $"({_appointment.Category}) {description}";
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.Category), categoryStr));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            #endregion

            #region contact and person
            // The header depends on the contact and person objects, while the rows below depend on
            // ContactName and PersonName being non-null.
            if (_appointment.Contact != null ||
                _appointment.Person != null ||
                !string.IsNullOrEmpty(_appointment.Address) ||
                !string.IsNullOrEmpty(_appointment.Phonenumber))
            {
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, Activity.GetString(Resource.String.ContactAndPerson)));
            }

            var contactName = _appointment.ContactName;
            if(contactName != null)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, Activity.GetString(Resource.String.Contact), contactName));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if(!string.IsNullOrEmpty(_appointment.Address))
            {
                // The address row is given the map intent action and the phone row further down
                // the phone action, so tapping either hands the value to the matching action.
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, Activity.GetString(Resource.String.Address), _appointment.Address, false, DallaTecIntentActions.Map));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            var personName = _appointment.PersonName;
            if(personName != null)
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, Activity.GetString(Resource.String.Person), personName));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if(!string.IsNullOrEmpty(_appointment.Phonenumber))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, Activity.GetString(Resource.String.Phonenumber), _appointment.Phonenumber, false, DallaTecIntentActions.Phone));
                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }
            #endregion

            // These two boxes are set last, so any early return above skips them.
            _cbReserved.Checked = _appointment.Reserved;
            _cbOutOfTown.Checked = _appointment.OutOfTown;
        }

        #endregion

        #region helper interfaces

        /// <summary>
        /// Callbacks the host implements. Each one receives the same appointment instance this
        /// fragment shows, except the back press, which takes no argument.
        /// </summary>
        public interface IParent
        {
            void OnEditAppointment(Appointment appointment);
            void OnBackArrowPress();
            void OnDeleteAppointment(Appointment appointment);
            void OnShowDocuments(Appointment appointment);
            void OnShowTimeSheets(Appointment appointment);
        }

        #endregion
    }
}
