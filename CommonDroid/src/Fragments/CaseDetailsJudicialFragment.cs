/*
 * Lists a case's judicial details as label/value rows added to a container at runtime. The values
 * come from the JudicialData and the Case already held by the parent's CaseService, so nothing is
 * fetched here. OnViewCreated and the refresh button both call LoadJudicialData. It sets the
 * loading state, then calls FillUiFields, which appends a section row and a separator for each
 * non-empty field. Finally it switches to success, or to failure if anything throws.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Utils;
using CommonDroid.Views;
using Domain;

namespace CommonDroid.Fragments
{
	public sealed class CaseDetailsJudicialFragment : BaseFragment<CaseDetailsJudicialFragment.IParent>
	{
		private ViewGroup _lyDynamicContent;
		public static CaseDetailsJudicialFragment NewInstance()
		{
			var args = new Bundle();
			return new CaseDetailsJudicialFragment {Arguments = args};
		}

		public override View OnCreateView(
			LayoutInflater inflater,
			ViewGroup container,
			Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.f_case_details_judicial, container, false);
			InitStates(view, Resource.Id.uc_loading, Resource.Id.uc_failure, Resource.Id.lyCaseDetailsJudicial);
			view.FindViewById(Resource.Id.btnRefresh).Click += async (sender, e) =>
			{
				await LoadJudicialData();
			};
			_lyDynamicContent = view.FindViewById<ViewGroup>(Resource.Id.lyCaseDetailsJudicial);
			return view;
		}

		/// <summary>
		/// Runs after OnCreateView, so _lyDynamicContent is already assigned when FillUiFields uses
		/// it.
		/// </summary>
		public override async void OnViewCreated(View view, Bundle savedInstanceState)
		{
			await LoadJudicialData();
		}

		/// <summary>
		/// Nothing is awaited, so this completes synchronously. A null JudicialData or Case throws
		/// on dereference inside FillUiFields and ends in the catch as Failure.
		/// </summary>
		private async Task LoadJudicialData()
        {
			UiState = UiState.Loading;
			try
			{
				var jd = Parent.CaseService.JudicialData;
				var @case = Parent.CaseService.Case;

				FillUiFields(jd, @case);


				UiState = UiState.Success;
			}
			catch
			{
				UiState = UiState.Failure;
			}
		}

		/// <summary>
		/// Fields appear in a fixed order, and null or empty strings are skipped. Each shown field
		/// is followed by its own separator, so the last row is also followed by one. Example: if
		/// only AuthorityCity and JudgeName are set, four views are added: the court row, a
		/// separator, the judge row and a separator.
		/// </summary>
		private void FillUiFields(JudicialData jd, Folder @case)
        {
			//Ambito
			if (!string.IsNullOrEmpty(@case.TypeDescription))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_info),
						@case.TypeDescription));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			//Tribunale
			if (!string.IsNullOrEmpty(jd.AuthorityCity))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.Court),
						jd.AuthorityCity));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			//Procedura
			if (!string.IsNullOrEmpty(jd.Process))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_procedure),
						jd.Process));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			//Sezione
			if (!string.IsNullOrEmpty(jd.SectionNumber))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_section_number),
						jd.SectionNumber));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			if (!string.IsNullOrEmpty(jd.RoleNumberString))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_role_number),
						jd.RoleNumberString));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			if (!string.IsNullOrEmpty(jd.Authority))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_organization),
						jd.Authority));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			//Sottoprocedura
			if (!string.IsNullOrEmpty(jd.SubProcedure))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_sub_procedure),
						jd.SubProcedure));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}

			if (!string.IsNullOrEmpty(jd.JudgeName))
			{
				_lyDynamicContent.AddView(
					new DetailsItemSectionView(Activity, GetString(Resource.String.lbl_judicial_judge),
						jd.JudgeName));
				_lyDynamicContent.AddView(new SeparatorView(Activity));
			}
		}

		/// <summary>
		/// Only the shared CaseService is needed, since this fragment offers no navigation back to
		/// its host.
		/// </summary>
		public interface IParent
		{
			Core.CaseService CaseService { get; }
		}
	}
}
