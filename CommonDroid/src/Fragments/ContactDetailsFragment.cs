/*
 * Shows one contact read-only. NewInstance stores the contact and display flags in fields.
 * OnCreateView inflates the layout, sets up the toolbar and the long-press copy menu, and keeps
 * references to the labels and the content container. OnViewCreated then calls ReloadContact,
 * which clears old rows and awaits FillContactFields. FillContactFields can load more data through
 * the repository, fills the header, and, if reading is allowed, appends sections for addresses,
 * the note and linked contacts. Navigation, edit requests and linked-contact taps are passed to
 * the owning IParent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Domain;
using Core.Repository;
using CommonDroid.Utils;
using CommonDroid.Views;
using Core;

namespace CommonDroid.Fragments
{
    /// <summary>
    /// The owner must implement IParent; it is reached through Parent for back navigation, edit
    /// requests and taps on linked contacts.
    /// </summary>
    public sealed class ContactDetailsFragment : BaseFragment<ContactDetailsFragment.IParent>
	{
        Contact _contact;
		/// <summary>
		/// When true the toolbar gets a back-arrow icon; the back click listener is attached either
		/// way.
		/// </summary>
		bool _setNavigationicon;
        /// <summary>
        /// Controls both the edit menu in OnCreateView and the header expansion in
        /// FillContactFields.
        /// </summary>
        bool _showActionBarButtons;
        /// <summary>
        /// When false the repository is not asked to fill in more info, so the contact is shown
        /// exactly as passed in.
        /// </summary>
        bool _fillContactInfo;
		View _header;
		TextView _lblContactName;
		TextView _lblContactType;
		LinearLayout _lyDetailsContent;
		Android.Support.V7.Widget.Toolbar _toolbar;

        public interface IParent
        {
            void OnLinkedContactClick(Contact contact);
            void OnEditContact(Contact contact);
            void OnBackArrowPress();
        }

        /// <summary>
        /// The values go straight into private fields through an object initializer; nothing is
        /// written to the fragment's arguments. fillContactInfo defaults to true.
        /// </summary>
        public static ContactDetailsFragment NewInstance(Contact contact, bool setNavigationicon, bool showActionBarButtons, bool fillContactInfo = true)
        {
            return new ContactDetailsFragment
			{
                _contact = contact,
				_setNavigationicon = setNavigationicon,
                _showActionBarButtons = showActionBarButtons,
                _fillContactInfo = fillContactInfo
            };

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The window is not resized when the soft keyboard appears.
            Activity.Window.SetSoftInputMode(SoftInput.AdjustNothing);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_contact_details,container, false);
            
            InitStates(view, Resource.Id.loadingView, null, Resource.Id.errorView, null);

            UiState = UiState.Loading;

			_toolbar = view.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.icToolbar);

			if(_setNavigationicon)
			{
				_toolbar.SetNavigationIcon(Resource.Drawable.ic_arrow_back_white_24dp);
			}

			// This listener is attached even without the back icon, and clicks go to the parent.
			_toolbar.SetNavigationOnClickListener(new NavigationOnClickListener(Parent.OnBackArrowPress));

            // The menu and its handler are added only when action-bar buttons are requested, so
            // Toolbar_MenuItemClick never runs otherwise.
            if (_showActionBarButtons)
            {
                _toolbar.InflateMenu(Resource.Menu.menu_details);
                _toolbar.MenuItemClick += Toolbar_MenuItemClick;
            }
			
            _header = view.FindViewById(Resource.Id.lyDetailsHeader);

            _lyDetailsContent = view.FindViewById<LinearLayout>(Resource.Id.lyDetailsContent);
			_lblContactName = view.FindViewById<TextView>(Resource.Id.lblDetailsContactName);
            _lblContactType = view.FindViewById<TextView>(Resource.Id.lblDetailsContactType);

			// A long press anywhere on the content area opens a one-item menu. Index 0 copies the
			// contact's display string; any other index does nothing.
			_lyDetailsContent.LongClick += (sender, e) => {
				var menuDialogBox = new DialogUtils.ContextualMenu(Activity, _contact.ToString(), new List<string>(){ GetString(Resource.String.menu_copy_to_clipboard) }, false, (int itemClicked) => {
					switch (itemClicked)
					{
					case 0:
						ApplicationUtils.CopyStringToClipBoard(_contact.ToString());
						break;
					default:
						break;
					}
				});
				menuDialogBox.Show();
			};
				
            return view;
        }

        /// <summary>
        /// Loading starts only once the views exist, because ReloadContact writes to the toolbar
        /// and content layout found in OnCreateView.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            ReloadContact();
        }

        void Toolbar_MenuItemClick(object sender, Android.Support.V7.Widget.Toolbar.MenuItemClickEventArgs e)
        {
            // The edit request goes to the parent only if the contact allows updates; otherwise a
            // short toast is shown.
            if(e.Item.ItemId == Resource.Id.menu_details_edit)
            {
                if(_contact.CanUpdate())
                    Parent.OnEditContact(_contact);
                else
                    Toast.MakeText(Activity, Resource.String.menu_no_censorship, ToastLength.Short).Show();
            }
        }

        /// <summary>
        /// Clears earlier rows first, so a repeated call rebuilds the sections instead of appending
        /// duplicates. The state is Loading while FillContactFields runs and Success afterward,
        /// including when that method returns early.
        /// </summary>
        public async void ReloadContact()
        {
			_lyDetailsContent?.RemoveAllViews();
			_toolbar.Title = _contact.ToString();

            UiState = UiState.Loading;
            await FillContactFields();
            UiState = UiState.Success;
        }
                
		async Task FillContactFields()
		{
            // Returns without touching any view if the fragment is not attached to an activity.
            if (Activity == null)
                return;

            if (_fillContactInfo)
                await RepoManager.ContactRepo.FillContactInfos(_contact, true, true);
            // Checked again, as the fragment may have detached while the contact was loaded.
            if (Activity == null)
                return;

            // Contact types other than these three leave the type label's text unchanged.
            switch (_contact.Type)
            {
                case ContactType.Company:
                _lblContactType.Text = GetString(Resource.String.contact_type_company);
                break;
                case ContactType.Female:
                _lblContactType.Text = GetString(Resource.String.contact_type_female);
                break;
                case ContactType.Male:
                _lblContactType.Text = GetString(Resource.String.contact_type_male);
                break;
            }

            _lblContactName.Text = _contact.ToString();


            // Without read permission only the name and type are shown, and the method stops
            // before any section is added.
            if(!_contact.CanReadContactDetails())
            {
                Toast.MakeText(Activity, Resource.String.details_no_censorship, ToastLength.Short).Show();
                UiState = UiState.Success;
                return;
            }

            if (_showActionBarButtons)
            {
                // The header expands with the system's short animation time, and only when
                // action-bar buttons are shown.
                _header.Expand(Activity.Resources.GetInteger(Android.Resource.Integer.ConfigShortAnimTime));
            }

		    // The addresses section and its header appear only for a non-empty address list.
		    if(_contact.Addresses != null && _contact.Addresses.Count>0 && Activity!=null)
            {
                _lyDetailsContent.AddView(new SectionHeaderView(Activity,GetString(Resource.String.addresses)));
                FillAddresses(_contact);
            }

            if(!string.IsNullOrEmpty(_contact.Note) && Activity !=null)
            {
                _lyDetailsContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.notes)));

                // Carriage returns are turned into newlines for display. The editor turns them
                // back before saving.
                _lyDetailsContent.AddView(new DetailsItemTextView(Activity,_contact.Note.Replace("\r", "\n")));
            }

            // Each entry pairs a linked Contact (the key) with a text (the value). The value is
            // passed to the row in the same position as an address description.
            var relatedContacts = _contact.LinkedContacts;

            if (relatedContacts != null && relatedContacts.Count > 0 && _lyDetailsContent != null && Activity!=null)
            {
			    _lyDetailsContent.AddView(new SectionHeaderView(Activity, GetString(Resource.String.linked_contacts)));

				relatedContacts.ForEach(rc =>
				{
					string name = rc.Key.ToString();

                    // The row is marked preferred when this linked contact's Id equals the
                    // contact's PreferentialContactId.
                    var item = new DetailsItemSectionView(Activity, rc.Value, name, _contact.PreferentialContactId == rc.Key.Id, Utils.DallaTecIntentActions.Contact);

					// A tap opens the linked contact through the parent, and a long press offers
					// to copy its name.
					item.Click += delegate { Parent.OnLinkedContactClick(rc.Key); };

					item.LongClick += (sender, e) => {
						var menuDialogBox = new DialogUtils.ContextualMenu(Activity, name, new List<string>(){ GetString(Resource.String.menu_copy_to_clipboard) }, false, (int itemClicked) => {
							switch (itemClicked)
							{
							case 0:
								ApplicationUtils.CopyStringToClipBoard(name);
								break;
							default:
								break;
							}
						});
						menuDialogBox.Show();
					};

				    _lyDetailsContent.AddView(item);
                    _lyDetailsContent.AddView(new SeparatorView(Activity));
			    });
		    }
		}

        /// <summary>
        /// Changes the contact itself: Addresses is replaced by a copy sorted by AddressType, and
        /// blank descriptions get localized labels. The first pass sets the labels; the second
        /// builds one row plus a separator per displayable address.
        /// </summary>
        void FillAddresses(Contact contact)
        {
            // OrderBy is a stable sort, so addresses of the same type keep their relative order.
            contact.Addresses = contact.Addresses.OrderBy(a => a.AddressType).ToList();

            contact.Addresses.ForEach(address =>
            {
                // Only blank descriptions are replaced. Types not listed in the switch keep their
                // blank description.
                if (string.IsNullOrWhiteSpace(address.Description) && Activity != null)
                {
                    switch (address.AddressType)
                    {
                        case AddressType.Address:
                            address.Description = GetString(Resource.String.address);
                            break;
                        case AddressType.Phone:
                            address.Description = GetString(Resource.String.details_telephone);
                            break;
                        case AddressType.Mobile:
                            address.Description = GetString(Resource.String.mobilephone);
                            break;
                        case AddressType.Email:
                            address.Description = GetString(Resource.String.details_email);
                            break;
                        case AddressType.Fax:
                            address.Description = GetString(Resource.String.fax);
                            break;
                        case AddressType.Skype:
                            address.Description = GetString(Resource.String.skype);
                            break;
                        case AddressType.WebSite:
                            address.Description = GetString(Resource.String.website);
                            break;
                    }
                }
            });



            contact.Addresses.ForEach(address =>
            {
                // Defaults that stay in place for any type not handled below. Such an address
                // keeps empty text and is skipped by the check that follows.
                string addressDescription = string.Empty;
                DallaTecIntentActions action = DallaTecIntentActions.Nothing;

                switch (address.AddressType)
                {
                    case AddressType.Address:
                        // Postal addresses show the Address's own string form and get the map
                        // action. Every other listed type shows the PhoneNumber property.
                        addressDescription = address.ToString();
                        action = DallaTecIntentActions.Map;
                        break;
                    case AddressType.Phone:
                        addressDescription = address.PhoneNumber;
                        action = DallaTecIntentActions.Phone;
                        break;
                    case AddressType.Mobile:
                        addressDescription = address.PhoneNumber;
                        action = DallaTecIntentActions.MobilePhone;
                        break;
                    case AddressType.Email:
                        addressDescription = address.PhoneNumber;
                        action = DallaTecIntentActions.Email;
                        break;
                    case AddressType.Fax:
                        addressDescription = address.PhoneNumber;
                        action = DallaTecIntentActions.Fax;
                        break;
                    case AddressType.Skype:
                        addressDescription = address.PhoneNumber;
                        action = DallaTecIntentActions.Skype;
                        break;
                    case AddressType.WebSite:
                        addressDescription = address.PhoneNumber;
                        action = DallaTecIntentActions.WebSite;
                        break;
                }

                // Rows whose text is empty or whitespace are not added. For example, a Mobile
                // entry with a blank PhoneNumber produces no row and no separator.
                if (string.IsNullOrEmpty(addressDescription) || string.IsNullOrWhiteSpace(addressDescription))
                    return;

                // The row gets the description as its label, the text as its value, the
                // preferential flag, and the action that matches the type.
                var item = new DetailsItemSectionView(Activity, address.Description, addressDescription, address.Preferential, action);

				// A long press copies the row's displayed text, not its description.
				item.LongClick += (sender, e) => {
					var menuDialogBox = new DialogUtils.ContextualMenu(Activity, addressDescription, new List<string>(){ GetString(Resource.String.menu_copy_to_clipboard) }, false, (int itemClicked) => {
						switch (itemClicked)
						{
						case 0:
							ApplicationUtils.CopyStringToClipBoard(addressDescription);
							break;
						default:
							break;
						}
					});
					menuDialogBox.Show();
				};

				_lyDetailsContent.AddView(item);

				_lyDetailsContent.AddView(new SeparatorView(Activity));
            });
        }
	}
}
