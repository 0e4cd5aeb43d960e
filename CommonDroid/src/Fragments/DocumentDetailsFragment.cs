/*
 * Shows one document's details: the factory stores the document, and OnCreateView inflates the
 * layout, wires the toolbar and starts in the loading layout. OnViewCreated then awaits
 * FillDocumentDetails before switching to the success layout. FillDocumentDetails builds rows into
 * a dynamic container, awaiting repository lookups for category, status and linked contacts, and
 * checks Activity after those awaits so a detached fragment stops adding views. Toolbar actions go
 * to the parent for back, to a confirmed repository delete, or to a download check followed by an
 * activity download.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;
using Core.Repository;
using System.Threading.Tasks;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace CommonDroid.Fragments
{
    public sealed class DocumentDetailsFragment : BaseFragment<DocumentDetailsFragment.IParent>
    {
        /// <summary>
        /// Implemented by the host activity. OnDeleteDocument is called only after the repository
        /// delete reports success, and the two click callbacks receive the contact objects loaded
        /// in FillDocumentDetails.
        /// </summary>
        public interface IParent
        {
            void OnBackPress();

            void OnRegistryClicked(Domain.Contact registry);

            void OnPersonClicked(Domain.Contact person);

            void OnDeleteDocument(Domain.Document document);
        }

        #region Fields

        /// <summary>
        /// When true, OnCreateView adds a back navigation icon that calls Parent.OnBackPress.
        /// </summary>
        bool _setNavigationIcon;
        Domain.Document _document;
        TextView _lblDocumentName;
        ViewGroup _lyDynamicContent;

        #endregion

        #region Factory

        /// <summary>
        /// Keeps the document and the flag in fields rather than Arguments; both are read in
        /// OnCreateView and later.
        /// </summary>
        public static DocumentDetailsFragment NewInstance(Domain.Document document, bool setNavigationIcon)
        {
            return new DocumentDetailsFragment
            {
                _document = document,
                _setNavigationIcon = setNavigationIcon
            };
        }

        #endregion

        #region Base

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.lyDocumentDetails, container, false);

            // Only the loading and loaded layouts are supplied, so this fragment must never set
            // Failure or NoResults; either would throw in the BaseFragment setter.
            InitStates(view,
                Resource.Id.ly_loading,
                null,
                Resource.Id.ly_loaded,
                null);

            UiState = UiState.Loading;

            _lyDynamicContent = view.FindViewById<ViewGroup>(Resource.Id.llDoc_dynamicContent);
            _lblDocumentName = view.FindViewById<TextView>(Resource.Id.lblDoc_name);
            var toolbar = view.FindViewById<Toolbar>(Resource.Id.toolbar_actionbar);

            // The description becomes the toolbar title and is also repeated as a row below when
            // it is non-empty.
            toolbar.Title = _document.Description;

            toolbar.InflateMenu(Resource.Menu.menu_detail_doc);
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            if (_setNavigationIcon)
            {
                toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
                // Parent is already set here, because OnAttach runs before OnCreateView in the
                // fragment lifecycle.
                toolbar.SetNavigationOnClickListener(new Utils.NavigationOnClickListener(Parent.OnBackPress));
            }

            return view;
        }

        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            // The state is already Loading from OnCreateView, so this assignment is a no-op in the
            // setter. The final Success is likewise a no-op when FillDocumentDetails reached its
            // own Success assignment.
            UiState = UiState.Loading;

            await FillDocumentDetails();

            UiState = UiState.Success;
        }

        #endregion

        #region Event Handlers

        void Toolbar_MenuItemClick(object sender, Toolbar.MenuItemClickEventArgs e)
        {
            switch (e.Item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Parent.OnBackPress();
                    break;

                case Resource.Id.action_downloadDocument:
                    DownloadDocument(_document);
                    break;

                case Resource.Id.action_deleteDocument:
                    DeleteDocument(_document);
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends rows in a fixed order, each followed by a separator: header, creation date,
        /// owner, revision, subject, category, folder, description, status, type, registry, person,
        /// then a notes section. Empty strings and zero ids skip their row. Clearing the container
        /// first means a second call rebuilds the rows rather than duplicating them.
        /// </summary>
        async Task FillDocumentDetails()
        {
            // Necessary for the retained Fragment to keep working once its Activity is gone
            if (Activity == null)
                return;

            _lblDocumentName.Text = _document.Name;

            _lblDocumentName.Expand(Activity.Resources.GetInteger(Resource.Integer.animation_duration));

            _lyDynamicContent.RemoveAllViews();

            _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.documentHeader)));

            // Date and revision always get a row; the date uses the current culture's short
            // format.
            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.createdAt), _document.Date.ToShortDateString()));

            _lyDynamicContent.AddView(new SeparatorView(Activity));

            if (!string.IsNullOrEmpty(_document.Owner))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.owner), _document.Owner));

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.revision), _document.Revision.ToString()));

            _lyDynamicContent.AddView(new SeparatorView(Activity));

            if (!string.IsNullOrEmpty(_document.Subject))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.subject), _document.Subject));

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (!string.IsNullOrEmpty(_document.Category))
            {
                // Activity and the label are read before the await, so the row is still added once
                // the lookup returns. The check below then stops everything after it if the
                // fragment detached during the lookup.
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.category),
                                                                     await RepoManager.SystemTableRepo.AcronymToDescription(Domain.SystemTableEntityType.DocumentCategory, _document.Category)));

                if (Activity == null)
                    return;

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (!string.IsNullOrEmpty(_document.FolderDescription))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.folder), _document.FolderDescription));

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (!string.IsNullOrEmpty(_document.Description))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.description), _document.Description));

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (!string.IsNullOrEmpty(_document.Status))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.status),
                                                                     await RepoManager.SystemTableRepo.AcronymToDescription(Domain.SystemTableEntityType.DocumentStatus, _document.Status)));

                if (Activity == null)
                    return;

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            if (!string.IsNullOrEmpty(_document.Type))
            {
                _lyDynamicContent.AddView(new DetailsItemSectionView(Activity, GetString(Resource.String.type), _document.Type));

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            // Zero means there is no linked registry. The contact is looked up by ServerId; a
            // missing contact or a detached fragment skips the row, and the click handler captures
            // the found contact for Parent.OnRegistryClicked.
            if (_document.ContactId != 0)
            {
                var contact = await RepoManager.ContactRepo.FindAsync(c => c.ServerId == _document.ContactId, true);
                if (contact != null && Activity != null)
                {
                    var item = new DetailsItemSectionView(Activity, GetString(Resource.String.registry), contact.ToString(), false, DallaTecIntentActions.Foreward);
                    _lyDynamicContent.AddView(item);
                    item.Click += (a, c) => Parent.OnRegistryClicked(contact);

                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }
            }

            // Same lookup as the registry row, keyed by PersonId and reporting taps through
            // Parent.OnPersonClicked.
            if (_document.PersonId != 0)
            {
                var person = await RepoManager.ContactRepo.FindAsync(c => c.ServerId == _document.PersonId, true);
                if (person != null && Activity != null)
                {
                    var item = new DetailsItemSectionView(Activity, GetString(Resource.String.person), person.ToString(), false, DallaTecIntentActions.Foreward);
                    _lyDynamicContent.AddView(item);
                    item.Click += (a, c) => Parent.OnPersonClicked(person);

                    _lyDynamicContent.AddView(new SeparatorView(Activity));
                }
            }

            // Notes get their own header and a plain text view instead of a label/value row.
            if (!string.IsNullOrEmpty(_document.Note) && Activity != null)
            {
                _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.notes)));

                _lyDynamicContent.AddView(new DetailsItemTextView(Activity, _document.Note));

                _lyDynamicContent.AddView(new SeparatorView(Activity));
            }

            // Early returns skip this line, leaving the caller's assignment to switch to the
            // success layout.
            UiState = UiState.Success;
        }

        void DeleteDocument(Domain.Document document)
        {
            // The callback given to the dialog deletes through the repository. On success it hands
            // the document to the parent; on failure it shows a short toast, but only if the
            // fragment is still attached.
            DialogUtils.ShowDialog(Activity, Resource.String.deleteDocument, null, false, Resource.String.deleteDialogYes, Resource.String.deleteDialogNo, async () =>
            {
                var success = await RepoManager.DocumentRepo.DeleteAsync(document);
                if (success)
                    Parent.OnDeleteDocument(document);

                else if (Activity != null)
                    Android.Widget.Toast.MakeText(Activity, Resource.String.documentDeleteFailure, Android.Widget.ToastLength.Short).Show();
            });
        }

        async void DownloadDocument(Domain.Document document)
        {
            // The progress dialog covers only the validity check and is dismissed before the
            // Activity check, so it closes even when the fragment detached meanwhile.
            var progress = DialogUtils.ShowProgressDialog(Activity, GetString(Resource.String.documentDownloading), true);

            var canDownload = await RepoManager.DocumentRepo.CanDownloadDocumentAsync(document);

            progress.Dismiss();

            if (Activity == null)
                return;

            if (!canDownload)
            {
                Android.Widget.Toast.MakeText(Activity, Resource.String.documentIsNotValid, Android.Widget.ToastLength.Long).Show();

                return;
            }

            // Activity is read after the await; a fragment detached meanwhile returned above.
            Activity.DownloadDocument(document);
        }

        #endregion
    }
}
