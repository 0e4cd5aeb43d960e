/*
 * Edits a postal address with street, zip code, city and description fields. The Address setter
 * copies the object into the fields, and the getter writes the current field text back into that
 * same object on every read. Tapping the description opens a popup of suggested descriptions
 * loaded from the system table, plus an "Other" entry that unlocks free typing. The delete icon
 * only marks the view through ToDelete and collapses it, so whoever reads ToDelete decides whether
 * to drop the address.
 */
using Android.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CommonDroid.Utils;
using Core.Repository;
using Domain;
using Java.Lang;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace CommonDroid.Views
{
    public sealed class CompleteAddressEditView : LinearLayout, EditView
    {
        private EditText _streetEditText;
        private EditText _zipCodeEditText;
        private EditText _cityEditText;
        private EditText _descriptionEditText;

        private Address _address;
        private Context _context;
        /// <summary>
        /// Set only by the delete icon and never reset.
        /// </summary>
        private bool _toDelete;

        public bool ToDelete => _toDelete;


        /// <summary>
        /// Reads through the Address getter, so the current text is pulled in first. The
        /// description is not counted, so an address with only a description is empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(Address.City) && string.IsNullOrEmpty(Address.ZipCode) && string.IsNullOrEmpty(Address.Street); }
        }

        public Address Address
        {
            get
            {
                // The null checks let the getter run after Dispose has cleared the fields; it then
                // returns the object as last stored.
                if (_streetEditText != null)
                {
                    _address.Street = _streetEditText.Text;
                }

                if (_descriptionEditText != null)
                {
                    _address.Description = _descriptionEditText.Text;
                }

                if (_zipCodeEditText != null)
                {
                    _address.ZipCode = _zipCodeEditText.Text;
                }

                if (_cityEditText != null)
                {
                    _address.City = _cityEditText.Text;
                }

                return _address;
            }

            set
            {
                // A null value is dereferenced below unless the edit texts are already null, as
                // they are when Dispose calls this.
                _address = value;

                if (_streetEditText != null)
                {
                    _streetEditText.Text = _address.Street;
                }

                if (_descriptionEditText != null)
                {
                    _descriptionEditText.Text = _address.Description;
                }

                if (_zipCodeEditText != null)
                {
                    _zipCodeEditText.Text = _address.ZipCode;
                }

                if (_cityEditText != null)
                {
                    _cityEditText.Text = _address.City;
                }
            }
        }


        /// <summary>
        /// This leaves _address null, so Address must be assigned before Address or IsEmpty is
        /// read.
        /// </summary>
        public CompleteAddressEditView(Context ctx) : base(ctx)
        {
            _context = ctx;
            InflateView(ctx);
        }

        public CompleteAddressEditView(Context ctx, Address address) : base(ctx)
        {
            _context = ctx;
            InflateView(ctx);
            Address = address;
        }

        public CompleteAddressEditView(Context ctx, IAttributeSet attributeSet, Address address) : base(ctx, attributeSet)
        {
            _context = ctx;
            InflateView(ctx);
            Address = address;
        }

        public CompleteAddressEditView(Context ctx, IAttributeSet attributeSet, int defStyle, Address address) : base(ctx, attributeSet, defStyle)
        {
            _context = ctx;
            InflateView(ctx);
            Address = address;
        }

        private void InflateView(Context ctx)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.CompleteAddressEdit, this);
            _streetEditText = FindViewById<EditText>(Resource.Id.etStreet);
            _cityEditText = FindViewById<EditText>(Resource.Id.etCity);
            _zipCodeEditText = FindViewById<EditText>(Resource.Id.etZipCode);
            _descriptionEditText = FindViewById<EditText>(Resource.Id.etDescription);

            // Each tap queries the repository again and builds a new popup.
            _descriptionEditText.Click += (sender, e) => ShowAddressSuggestedDescriptionPopup(_descriptionEditText);

            FindViewById(Resource.Id.ivDelete).Click += (sender, e) =>
            {
                _toDelete = true;
                // The view is only collapsed here, not removed from its parent.
                AnimationUtils.Collapse(this, Resources.GetInteger(Resource.Integer.cardview_animation_duration));
            };
        }

        /// <summary>
        /// Gets a list of suggested descriptions from db and shows a propup menu to select one.
        /// </summary>
        private async void ShowAddressSuggestedDescriptionPopup(TextView editView)
        {
            var popUpMenu = new PopupMenu(_context, editView);
            // Suggestions appear in the order returned, and "Other" is always last.
            var list = await RepoManager.SystemTableRepo.GetAll(SystemTableEntityType.Address);
            var other = _context.GetString(Resource.String.CompleteAddressEditView_Other);
            list.ForEach(item => popUpMenu.Menu.Add(item.Description));
            popUpMenu.Menu.Add(other);

            popUpMenu.MenuItemClick += (sender, e) =>
            {
                var selectedItem = e.Item.TitleFormatted.ToString();
                // Items are compared by title, so a stored description whose text equals "Other"
                // behaves as the Other entry.
                if (selectedItem == other)
                {
                    editView.Text = string.Empty;
                    // Choosing Other clears the field, makes it typeable with sentence
                    // capitalisation, and shows the keyboard.
                    editView.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                    var imm = (InputMethodManager)_context.GetSystemService(Context.InputMethodService);
                    imm.ShowSoftInput(editView, ShowFlags.Implicit);
                }
                else
                {
                    editView.Text = selectedItem;
                    // A chosen suggestion makes the field non-typeable and hides the keyboard; the
                    // cast requires the context to be an Activity.
                    editView.InputType = InputTypes.Null;
                    ApplicationUtils.HideKeyboard((Android.App.Activity)_context);
                }
            };

            popUpMenu.Show();
        }

        public void Dispose()
        {
            if (_streetEditText != null)
            {
                _streetEditText.Dispose();
                _streetEditText = null;
            }
            if (_zipCodeEditText != null)
            {
                _zipCodeEditText.Dispose();
                _zipCodeEditText = null;
            }
            if (_cityEditText != null)
            {
                _cityEditText.Dispose();
                _cityEditText = null;
            }
            if (_descriptionEditText != null)
            {
                _descriptionEditText.Dispose();
                _descriptionEditText = null;
            }

            _address = null;
            // This runs after the edit texts are nulled, so every branch of the setter is skipped
            // and the null value is never dereferenced.
            Address = null;

            base.Dispose();
        }        
    }
}
