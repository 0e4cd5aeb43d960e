/*
 * Edits an existing contact or builds a new one. NewInstance swaps in a fresh Contact when
 * creating. OnCreateView sets up the toolbar and finds the input fields, then OnViewCreated calls
 * FillContactUIFields. That method creates one EditorBoxView per address type plus a
 * linked-contacts box, and prefills them for an existing contact. Saving goes from the menu to
 * SaveHandler, then CheckInput, then SaveContact, which reads every field and box back into the
 * Contact and calls Save. The parent is then told whether the contact was created or edited. The
 * box fields are set only in FillContactUIFields, so saving depends on the view having been
 * created.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;
using Core.Extensions;
using Core.Repository;
using Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CommonDroid.Fragments
{
    /// <summary>
    /// The owner implements IParent and receives the saved contact, or the back-arrow press.
    /// </summary>
    public sealed class ContactEditorFragment : BaseFragment<ContactEditorFragment.IParent>
    {

        EditText _edtName;
        EditText _edtLastname;
        EditText _edtNotes;

        RadioButton _rbMale;
        RadioButton _rbFemale;
        RadioButton _rbCompany;

        LinearLayout _lyDynamicContent;

        EditorBoxView _addressesBox;

        EditorBoxView _phonesBox;
        EditorBoxView _mobilesBox;
        EditorBoxView _emailBox;
        EditorBoxView _faxesBox;
        EditorBoxView _skypesBox;
        EditorBoxView _webSitesBox;
        EditorBoxView _linkedContactsBox;

        /// <summary>
        /// True when a fresh Contact is being created. It also enables the type radio buttons,
        /// which stay disabled when editing.
        /// </summary>
        bool _createNewContact;
        Contact _contact;

        public interface IParent
        {
            void OnContactCreated(Contact contact);
            void OnBackArrowPress();
            void OnContactEdit(Contact contact);
        }

        /// <summary>
        /// When createNewContact is true the contact argument is ignored and an empty Contact is
        /// used.
        /// </summary>
        public static ContactEditorFragment NewInstance(Contact contact, bool createNewContact)
        {
            return new ContactEditorFragment
            {
                _createNewContact = createNewContact,
				_contact = createNewContact ? new Contact() : contact

            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The window resizes when the soft keyboard appears, unlike the details screen, which
            // keeps its size.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustResize);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_contact_editor, container, false);
			view.SetOnTouchListener(this);

            var toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.icToolbar);

		    toolbar.Title =  _createNewContact ? GetString(Resource.String.new_contact) : _contact.ToString();
		    toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);
		    toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnBackArrowPress));

            toolbar.InflateMenu(Resource.Menu.menu_contacteditor);
            toolbar.MenuItemClick += Toolbar_MenuItemClick;

            _lyDynamicContent = view.FindViewById<LinearLayout>(Resource.Id.lyDynamicContent);
            _edtName = view.FindViewById<EditText>(Resource.Id.edtContactName);
            _edtLastname = view.FindViewById<EditText>(Resource.Id.edtContactLastname);

            _rbMale = view.FindViewById<RadioButton>(Resource.Id.rbMale);
            _rbFemale = view.FindViewById<RadioButton>(Resource.Id.rbFemale);
            _rbCompany = view.FindViewById<RadioButton>(Resource.Id.rbCompany);
            _edtNotes = view.FindViewById<EditText>(Resource.Id.edtNotes);

            // The contact type can be picked only while creating; for an existing contact the
            // buttons just show its current type.
            _rbMale.Enabled = _createNewContact;
            _rbFemale.Enabled = _createNewContact;
            _rbCompany.Enabled = _createNewContact;

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            FillContactUIFields();
        }

        void Toolbar_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            // The keyboard is hidden before any menu item is handled.
            ApplicationUtils.HideKeyboard(Activity);

            if (e.Item.ItemId == Resource.Id.menu_save)
				SaveHandler();			
        }

        /// <summary>
        /// Stops at once if validation fails. Only InstantSyncException is caught, and after it a
        /// long toast is shown; the parent is still notified and the progress dialog dismissed.
        /// </summary>
        async void SaveHandler()
        {
			if(!CheckInput())
				return;

            var pd = DialogUtils.ShowProgressDialog(Activity, GetString(Resource.String.saving),true);

            try
            {
                await SaveContact();
            }
            catch(Core.Exceptions.InstantSyncException)
            {
                Toast.MakeText(Activity, Resource.String.instantsync_error_message, ToastLength.Long).Show();
            }

            // The callback depends on the mode chosen in NewInstance, not on whether the save
            // succeeded.
            if (_createNewContact)
                Parent.OnContactCreated(_contact);
            else
                Parent.OnContactEdit(_contact);

            pd.Dismiss();
        }

        void FillContactUIFields()
        {
            CreateAddressesBoxes();

            // The boxes are always created, but only an existing contact prefills the text fields
            // and the type.
            if (!_createNewContact)
            {
                _edtName.Text = _contact.Name;
                _edtLastname.Text = _contact.LastName;

                // Stored carriage returns become newlines for editing; SaveContact turns them
                // back.
                if (_contact.Note != null)
                    _edtNotes.Text = _contact.Note.Replace("\r", "\n");
                

                // For any other type no radio button is checked, and SaveContact then keeps the
                // existing Type.
                switch (_contact.Type)
                {
                    case ContactType.Company:
                        _rbCompany.Checked = true;
                        break;
                    case ContactType.Female:
                        _rbFemale.Checked = true;
                        break;
                    case ContactType.Male:
                        _rbMale.Checked = true;
                        break;
                }
            }

            if (!_createNewContact && _contact.Addresses != null)
            {
                _contact.Addresses.ForEach(address =>
                {
                    // A blank description is replaced by the enum member name; for example, a
                    // Phone address with an empty description becomes "Phone".
                    if (string.IsNullOrWhiteSpace(address.Description))
                        address.Description = Enum.GetName(typeof(AddressType), address.AddressType);

                    // Each address goes to the box of its type. Addresses of unlisted types get no
                    // view, so they are missing from the list SaveContact builds.
                    switch (address.AddressType)
                    {
                        case AddressType.Address:
                            _addressesBox.AddItem(new CompleteAddressEditView(Activity, address));
                            return;
                        case AddressType.Phone:
                            _phonesBox.AddItem(new AddressKeyValueEditView(Activity, address) { IsFavourite = address.Preferential });
                            return;
                        case AddressType.Mobile:
                            _mobilesBox.AddItem(new AddressKeyValueEditView(Activity, address) { IsFavourite = address.Preferential });
                            return;
                        case AddressType.Email:
                            _emailBox.AddItem(new AddressKeyValueEditView(Activity, address) { IsFavourite = address.Preferential });
                            return;
                        case AddressType.Fax:
                            _faxesBox.AddItem(new AddressKeyValueEditView(Activity, address) { IsFavourite = address.Preferential });
                            return;
                        case AddressType.Skype:
                            _skypesBox.AddItem(new AddressKeyValueEditView(Activity, address) { IsFavourite = address.Preferential });
                            return;
                        case AddressType.WebSite:
                            _webSitesBox.AddItem(new AddressKeyValueEditView(Activity, address) { IsFavourite = address.Preferential });
                            return;
                        default:
                            return;
                    }
                });
            }

            // The linked-contacts section is added after the address boxes, so it appears below
            // them.
            _lyDynamicContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.linked_contacts)));
            _linkedContactsBox = CreateLinkedContactsBoxView(Resource.String.details_contact);

            var linkedContacts = _contact.LinkedContacts;

            if (linkedContacts != null)
                linkedContacts.ForEach(lc =>
                {
                    var linkedContact = new LinkedContactKeyValueEditView(Activity, lc.Value, lc.Key);

                    // Only the linked contact whose Id equals PreferentialContactId starts as
                    // favourite.
                    if (_contact.PreferentialContactId == lc.Key.Id)
                        linkedContact.IsFavourite = true;

                    _linkedContactsBox.AddItem(linkedContact);
                });
        }

        void CreateAddressesBoxes()
        {
            _lyDynamicContent.AddView(new SectionHeaderView(Activity, Activity.GetString(Resource.String.addresses)));

            _addressesBox = CreateEditorBoxView(Resource.String.addresses, AddressType.Address);
            _phonesBox = CreateEditorBoxView(Resource.String.details_telephone, AddressType.Phone);
            _mobilesBox = CreateEditorBoxView(Resource.String.mobilephone, AddressType.Mobile);
            _emailBox = CreateEditorBoxView(Resource.String.details_email, AddressType.Email);
            _faxesBox = CreateEditorBoxView(Resource.String.fax, AddressType.Fax);
            _skypesBox = CreateEditorBoxView(Resource.String.skype, AddressType.Skype);
            _webSitesBox = CreateEditorBoxView(Resource.String.website, AddressType.WebSite);
        }

        /// <summary>
        /// Adds a titled box and a separator to the dynamic layout, in call order. The box's add
        /// button appends an empty editor for the given type, and the new address carries Id 0 and
        /// the current contact's Id.
        /// </summary>
        EditorBoxView CreateEditorBoxView(int title, AddressType type)
        {
            var box = new EditorBoxView(Activity, GetString(title));
            box.OnAddButtonClicked += () =>
            {
                View view;
                if (type == AddressType.Address)
                {
                    // The full-address editor is added to _addressesBox, the same box this handler
                    // belongs to when type is Address.
                    view = new CompleteAddressEditView(Activity, new Address() { Id = 0, ContactId = _contact.Id });
                    view.RequestFocus();
                    _addressesBox.AddItem(view);
                    return;
                }

                // Every other type gets a key-value editor whose address already has its
                // AddressType set.
                view = new AddressKeyValueEditView(Activity, new Address() { Id = 0, ContactId = _contact.Id, AddressType = type });
                view.RequestFocus();
                box.AddItem(view);
            };

            _lyDynamicContent.AddView(box);
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            return box;
        }

        EditorBoxView CreateLinkedContactsBoxView(int title)
        {
            var box = new EditorBoxView(Activity, GetString(title));
            box.OnAddButtonClicked += ShowContactsListSelector;
            _lyDynamicContent.AddView(box);
            _lyDynamicContent.AddView(new SeparatorView(Activity));

            return box;
        }

        /// <summary>
        /// Offers all other contacts with a ServerId above zero, checking those already in the box.
        /// Checked contacts that are not yet in the box are added after the dialog. Unchecking
        /// never removes a row: if the box holds A and the user checks A and B, only B is added,
        /// and unchecking A leaves A in place.
        /// </summary>
        async void ShowContactsListSelector()
        {
			List<Contact> contacts = (await RepoManager.ContactRepo.GetAllAsync(true)).Where(contact => contact.Id != _contact.Id && contact.ServerId > 0).ToList();

            // This list is taken before the dialog opens, and the result callback compares against
            // it.
            List<View> linkedContacts = _linkedContactsBox.GetItems();
            List<KeyValuePair<Contact, bool>> values = new List<KeyValuePair<Contact, bool>>();


            contacts.ForEach(c =>
            {
                bool check = false;

                linkedContacts.ForEach(item =>
                {
                    // The cast assumes the box holds only LinkedContactKeyValueEditView items, as
                    // added in this file.
                    if ((item as LinkedContactKeyValueEditView).Contact.Id == c.Id)
                        check = true;
                });

                values.Add(new KeyValuePair<Contact, bool>(c, check));
            });

            DialogUtils.ShowFragmentDialog(new DialogUtils.CheckBoxListViewDialogFragment<Contact>(Activity, values, false, true, true, GetString(Resource.String.select_contact), d => d.ToString(), result =>
			{
				result = result.Where(e => e.Value).ToList();

				foreach (var res in result)
				{
					bool contain = false;

                    linkedContacts.ForEach(lce => {
                        if (res.Key.Id == (lce as LinkedContactKeyValueEditView).Contact.Id)
                            contain = true;
                    });

                    if (!contain)
                        _linkedContactsBox.AddItem(new LinkedContactKeyValueEditView(Activity, string.Empty, res.Key));
				}
			}), Activity, "3");
        }

        /// <summary>
        /// Copies the inputs into _contact, then gathers addresses from the boxes in a fixed order,
        /// from postal to web site. It also gathers related contacts and the preferred contact Id,
        /// and passes all three to Contact.Save.
        /// </summary>
        async Task SaveContact()
        {
            _contact.Name = _edtName.Text;
            _contact.LastName = _edtLastname.Text;

            // If no button is checked, Type keeps its previous value; if several were, the last
            // check below wins.
            if (_rbMale.Checked)
                _contact.Type = ContactType.Male;
            if (_rbFemale.Checked)
                _contact.Type = ContactType.Female;
            if (_rbCompany.Checked)
                _contact.Type = ContactType.Company;

			// Newlines are stored as carriage returns, the reverse of the replacement made when
			// the fields are filled.
			_contact.Note = _edtNotes.Text.Replace("\n", "\r");

			var addressesInForms = new List<Address>();

			_addressesBox.GetItems().ForEach(item =>
			{
				// Each box holds only the view type that was added to it, so these casts match
				// what CreateEditorBoxView and FillContactUIFields put in.
				addressesInForms.Add((item as CompleteAddressEditView).Address);
			});

			_phonesBox.GetItems().ForEach(item =>
			{
				addressesInForms.Add((item as AddressKeyValueEditView).Address);
			});

			_mobilesBox.GetItems().ForEach(item =>
			{
				addressesInForms.Add((item as AddressKeyValueEditView).Address);
			});

			_emailBox.GetItems().ForEach(item =>
			{
				addressesInForms.Add((item as AddressKeyValueEditView).Address);
			});

			_faxesBox.GetItems().ForEach(item =>
			{
				addressesInForms.Add((item as AddressKeyValueEditView).Address);
			});

			_skypesBox.GetItems().ForEach(item =>
			{
				addressesInForms.Add((item as AddressKeyValueEditView).Address);
			});

			_webSitesBox.GetItems().ForEach(item =>
			{
				addressesInForms.Add((item as AddressKeyValueEditView).Address);
			});

			var relatedContactsInForms = new List<RelatedContact>();

            _linkedContactsBox.GetItems().ForEach(item =>
			{
                var relatedContact = (item as LinkedContactKeyValueEditView).AsRelatedContact();
                // Every related contact is tied to this contact's Id before saving.
                relatedContact.ParentId = _contact.Id;
                relatedContactsInForms.Add(relatedContact);
			});

            // The first row marked favourite becomes the preferred contact, and its Id is 0 when
            // none is marked.
            var preferential = _linkedContactsBox.GetItems().FirstOrDefault(item => (item as LinkedContactKeyValueEditView).IsFavourite);
            var printLabelContactId = preferential != null ?  (preferential as LinkedContactKeyValueEditView).Contact.Id : 0;

            await _contact.Save(relatedContactsInForms, addressesInForms, printLabelContactId);
        }

        /// <summary>
        /// Input is valid when the name or the last name has non-whitespace text. For example, an
        /// empty name with a filled last name passes. If both are blank, an error dialog is shown
        /// and false is returned.
        /// </summary>
        bool CheckInput()
        {			
			string name = _edtName.Text;

			if (string.IsNullOrWhiteSpace(_edtLastname.Text) && string.IsNullOrWhiteSpace(name))
			{
                DialogUtils.ShowDialog(Activity, Resource.String.contact_name_empty, Resource.String.dlgSedeInfo_title_error, true, Resource.String.dialogOk);
				return false;
			}
            else
				return true;
        }
    }
}
