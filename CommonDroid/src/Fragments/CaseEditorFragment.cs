/*
 * Edits the note of one case and saves it through the parent's CaseService. NewInstance hands in
 * the case, and OnViewCreated copies its note into the text field. The toolbar's save item runs
 * SaveHandler, which sends the edited text with UpdateCaseAsync and then calls the parent's
 * OnCaseEdit. The navigation arrow and the home menu item both pass control to the parent's
 * OnBackArrowPress.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Domain;
using System;

namespace CommonDroid.Fragments
{
    public sealed class CaseEditorFragment : BaseFragment<CaseEditorFragment.IParent>
	{
		public interface IParent
		{
			void OnBackArrowPress();
			void OnCaseEdit(Folder @case);

			Core.CaseService Service { get; }
		}

		private EditText _edtNotes;
	    private Folder _case;

		/// <summary>
		/// The case is stored only in a field, not in Arguments, so it exists only on the instance
		/// created here.
		/// </summary>
		public static CaseEditorFragment NewInstance(Folder @case)
		{
			return new CaseEditorFragment()
			{
				_case = @case,
			};
		}
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// AdjustResize shrinks the window when the soft keyboard opens, so the notes field is
			// not covered by it.
			Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);

		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
			var rootView = inflater.Inflate(Resource.Layout.fragment_case_editor, container, false);
			// null is passed for the failure view; save errors are shown as a toast instead.
			InitStates(rootView, Resource.Id.cases_container, null, Resource.Id.state_loading);

			var toolbar = rootView.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
			toolbar.Title = _case.ToString();
			toolbar.InflateMenu(Resource.Menu.case_edit_item);
			toolbar.MenuItemClick += Toolbar_MenuItemClick;
			toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow);
			toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnBackArrowPress));

			_edtNotes = rootView.FindViewById<EditText>(Resource.Id.edt_notes);

			return rootView;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			FillCaseUIFields();
		}

		private void Toolbar_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
		{
			// The keyboard is hidden before any action, so it does not stay open over the screen
			// shown next.
			ApplicationUtils.HideKeyboard(Activity);

			var itemId = e.Item.ItemId;
			switch (itemId)
			{
				case Android.Resource.Id.Home:
					Parent.OnBackArrowPress();
					break;
				case Resource.Id.menu_save:
					SaveHandler();
					break;
			}
		}

		private void FillCaseUIFields()
		{
			_edtNotes.Text = _case.Note;
		}

		/// <summary>
		/// OnCaseEdit runs only after a save that worked; when the update throws, a toast is shown
		/// and the editor stays open with the typed notes.
		/// </summary>
		private async void SaveHandler()
		{
			try
			{
				UiState = UiState.Loading;
				// The case and the raw typed text are passed separately; the same _case object is
				// then handed to OnCaseEdit.
				await Parent.Service.UpdateCaseAsync(_case, _edtNotes.Text);
			}
			catch
			{
				UiState = UiState.Success;
				Toast.MakeText(Activity, Resource.String.general_unexpected_error, ToastLength.Short).Show();
				return;
			}
			Parent.OnCaseEdit(_case);
		}
	}
}
