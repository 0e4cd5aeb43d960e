/*
 * Lists the case referents held by the parent's CaseService. A tapped referent that is not a
 * resource and has a linked contact is resolved to a Contact asynchronously and handed to the
 * parent. Both the first display and the refresh button go through ReloadReferences.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using Core.Utils;
using Domain;
using CaseService = Core.CaseService;

namespace CommonDroid.Fragments
{
	public sealed class CaseDetailsReferencesFragment : BaseFragment<CaseDetailsReferencesFragment.IParent>
	{
		private ListView _listView;
		public static CaseDetailsReferencesFragment NewInstance()
		{
			var args = new Bundle();
			return new CaseDetailsReferencesFragment { Arguments = args };
		}

		public override View OnCreateView(
			LayoutInflater inflater,
			ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.f_case_details_references, container, false);
			InitStates(view, Resource.Id.uc_loading, Resource.Id.uc_failure, Resource.Id.lvCaseReferents, Resource.Id.uc_empty);
			view.FindViewById(Resource.Id.btnRefresh).Click += async (sender, e) =>
			{
				await ReloadReferences();
			};
			_listView = view.FindViewById<ListView>(Resource.Id.lvCaseReferents);
			_listView.ItemClick += ListView_ItemClick;
			return view;
		}

		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			await ReloadReferences();
		}

		/// <summary>
		/// Builds a fresh adapter over the current CaseReferents each time, with nothing awaited.
		/// The list shows NoResults when IsNullOrEmpty reports it so, Success otherwise, and
		/// Failure if building the adapter throws.
		/// </summary>
		private async Task ReloadReferences()
        {
			UiState = UiState.Loading;
			try
			{
				var adapter = new CaseReferentItemAdapter(Activity, Parent.CaseService.CaseReferents);
				_listView.Adapter = adapter;
				UiState = Parent.CaseService.CaseReferents.IsNullOrEmpty() ? UiState.NoResults : UiState.Success;
			}
			catch
			{
				UiState = UiState.Failure;
			}
		}

		private async void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
			var referent = Parent.CaseService.CaseReferents[e.Position];
			// Resource referents, and referents with no linked contact, are ignored without any
			// message.
			if (referent.IsResource || !referent.HasLinkedContact) return;
			var contact = await Parent.CaseService.GetContactFromReferentAsync(referent);
			// A null contact means the lookup found no match; the user gets a toast and no
			// navigation happens.
			if (contact == null)
			{
				Toast.MakeText(Activity, Resource.String.selected_referent_contact_not_found_error, ToastLength.Short)
					.Show();
				return;
			}
			Parent.OnReferentClick(contact);
		}
		
		public interface IParent
		{
			CaseService CaseService { get; }
			void OnReferentClick(Contact contact);
		}
	}
}
