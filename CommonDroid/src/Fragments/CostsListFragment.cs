/*
 * Shows the costs of one appointment and opens a CostEditorFragment dialog to add or edit them.
 * The "ldf" argument picks the source: either a TimesheetService from Injector, set up with the
 * appointment id and the parsed "tsd" date, or AppointmentCostRepo filtered by appointment id.
 * Both swipe layouts run the CostsWS sync through UIUtils and then reload without the loading
 * panel. The refresh button, the first load and the editor closing all reload with it. As the
 * editor's IParent, the fragment reloads when the dialog closes and forwards online-save notices
 * to its own parent.
 */
using System;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Extensions;
using CommonDroid.Utils;
using Core;
using Core.Repository;
using Domain;

namespace CommonDroid.Fragments
{
	public sealed class CostsListFragment : BaseFragment<CostsListFragment.IParent>, CostEditorFragment.IParent
	{
		private int _appointmentId;
		private bool _canEdit;
		private bool _showNavIcon;
		private bool _loadDataFromTimesheetService;
		private ListView _lvCosts;
		private CostItemAdapter _costsAdapter;
		private TimesheetService _service;

		/// <summary>
		/// When loadDataFromTimesheetService is true, a timesheetDate must be given, because
		/// OnViewCreated parses "tsd" unconditionally in that case. The date is stored as text in
		/// the current culture's format and read back with DateTime.Parse.
		/// </summary>
		public static CostsListFragment NewInstance(
			int appointmentId, 
			bool canEdit,
			bool showNavIcon, 
			bool loadDataFromTimesheetService, 
			DateTime? timesheetDate = null)
		{
			var args = new Bundle();
			args.PutInt("aid", appointmentId);
			args.PutBoolean("ced", canEdit);
			args.PutBoolean("sni", showNavIcon);
			args.PutBoolean("ldf", loadDataFromTimesheetService);
			if (timesheetDate.HasValue)
				args.PutString("tsd", timesheetDate.ToString());
			return new CostsListFragment { Arguments = args };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
		}

		public override View OnCreateView(
			LayoutInflater inflater,
			ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.f_costs_list, container, false);
			// The content state is the swCostsZone swipe layout, and the empty state is a separate
			// SwipeRefreshLayout. This is why both get the same refresh wiring below.
			InitStates(view, Resource.Id.uc_loading, Resource.Id.uc_failure, Resource.Id.swCostsZone, Resource.Id.uc_empty);
			_canEdit = Arguments.GetBoolean("ced");
			_showNavIcon = Arguments.GetBoolean("sni");

			var toolBar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbarCost);
			toolBar.SetTitle(Resource.String.headers_costs);
			if (_showNavIcon)
			{
				toolBar.SetNavigationIcon(Resource.Drawable.ic_menu_24dp);
				toolBar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnDrawerButtonClicked));
			}
			var swRefreshCostZone = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swCostsZone);
			swRefreshCostZone.SetColorSchemeColors(
				Android.Graphics.Color.DarkGreen,
				Android.Graphics.Color.DarkRed,
				Android.Graphics.Color.DarkBlue);


			// The swipe layout shows its own spinner, so the success callback reloads with
			// showLoadingPanel false. The failure callback switches the screen to Failure.
			swRefreshCostZone.Refresh += (sender, e) =>
				UIUtils.Swipe_RefreshListener(sender, SyncModuleEnum.CostsWS, async () =>
					await ReloadCosts(false), () =>
						UiState = UiState.Failure);


			var swRefreshEmpty = view.FindViewById<SwipeRefreshLayout>(Resource.Id.uc_empty);
			swRefreshEmpty.SetColorSchemeColors(Android.Graphics.Color.DarkGreen,
				Android.Graphics.Color.DarkRed, Android.Graphics.Color.DarkBlue);
			swRefreshEmpty.Refresh += (sender, e) => UIUtils.Swipe_RefreshListener(sender, SyncModuleEnum.CostsWS, async () =>
			{
				await ReloadCosts(false);
			}, () =>
			{
				UiState = UiState.Failure;
			});


			view.FindViewById(Resource.Id.btnRefresh).Click += async (sender, e) =>
            {
                await ReloadCosts(true);
            };
			var btAddCosts = view.FindViewById(Resource.Id.fabAddCost);
			// Without edit rights the add button is hidden. ShowEditor repeats the _canEdit check
			// for item taps.
			if (_canEdit)
				btAddCosts.Click += BtnAddCost_Click;
			else
				btAddCosts.Visibility = ViewStates.Gone;
			//Mostro lista spese
			_lvCosts = view.FindViewById<ListView>(Resource.Id.listViewCosts);
			_lvCosts.HideKeyboardOnScroll(Activity);
			_lvCosts.ItemClick += OnCostItemClick;
			return view;
		}

		/// <summary>
		/// _service and _costsAdapter are assigned here, before the first ReloadCosts. A swipe
		/// refresh that ran before this point would find them unset.
		/// </summary>
		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			_loadDataFromTimesheetService = Arguments.GetBoolean("ldf");
			_appointmentId = Arguments.GetInt("aid");
			_costsAdapter = new CostItemAdapter(Activity);
			_lvCosts.Adapter = _costsAdapter;
			
			//Inizializzo il service
			if (_loadDataFromTimesheetService)
			{
				var date = DateTime.Parse(Arguments.GetString("tsd"));
				_service = Injector.Resolve<TimesheetService>();
				// Initialize comes before SetupAppointmentIdAndDate, and both must run before
				// LoadAppointmentCostsAsync in ReloadCosts.
				_service.Initialize();
				_service.SetupAppointmentIdAndDate(_appointmentId, date);
			}

			await ReloadCosts(true);
		}

		/// <summary>
		/// Pass false when another progress indicator, such as the swipe spinner, is already
		/// visible. Any exception, from either source, shows the network-required dialog and sets
		/// Failure.
		/// </summary>
		public async System.Threading.Tasks.Task ReloadCosts(bool showLoadingPanel)
		{
			if (showLoadingPanel)
				UiState = UiState.Loading;
			try
			{
				System.Collections.Generic.List<AppointmentCost> costs;
				if (_loadDataFromTimesheetService)
				{
					await _service.LoadAppointmentCostsAsync();
					costs = _service.AppointmentCosts;
				}
				else
				{
					costs = await RepoManager.AppointmentCostRepo.WhereAsync(c => c.AppointmentId == _appointmentId, true);
				}
				_costsAdapter.SetItemsAndRefresh(costs);
				UiState = costs.Count > 0 ? UiState.Success : UiState.NoResults;
			}
			catch
			{
				UIUtils.NetworkRequiredDialog(Activity);
				UiState = UiState.Failure;
			}

		}


		private void OnCostItemClick(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Costs loaded from the timesheet service are read-only here: taps are ignored and the
			// editor never opens.
			if (_loadDataFromTimesheetService) return;
			ShowEditor(_costsAdapter[e.Position]);
		}

		private void BtnAddCost_Click(object sender, EventArgs e)
		{
			ShowEditor(null);
		}


		/// <summary>
		/// A null cost opens the editor for a new entry. An existing cost whose Editable flag is
		/// false is refused with a toast, as is any edit without _canEdit.
		/// </summary>
		private void ShowEditor(AppointmentCost appointmentCost)
		{
			if (!_canEdit)
			{
				Toast.MakeText(Activity, Resource.String.costs_can_not_add_edit_error, ToastLength.Long).Show();
				return;
			}
			if (appointmentCost != null && !appointmentCost.Editable)
			{
				Toast.MakeText(Activity, Resource.String.costs_edit_not_allowed_because_are_synced_error, ToastLength.Long).Show();
				return;
			}
			CostEditorFragment
				.NewInstance(_appointmentId, appointmentCost)
				.Show(ChildFragmentManager, null);
		}

		/// <summary>
		/// Reloads with the loading panel every time the editor dialog closes, whether or not
		/// anything was saved.
		/// </summary>
		async void CostEditorFragment.IParent.OnDialogClosed()
        {
			await ReloadCosts(true);
        }

		/// <summary>
		/// Relays the editor's online-save notice, with its appointment id, straight up to this
		/// fragment's host.
		/// </summary>
		void CostEditorFragment.IParent.CostEditAlsoOnlineSuccessfully(int appointmentId)
		{
			Parent.CostEditAlsoOnlineSuccessfully(appointmentId);
		}

		public interface IParent
		{
			void OnDrawerButtonClicked();
			void CostEditAlsoOnlineSuccessfully(int appointmentId);
		}
	}
}
