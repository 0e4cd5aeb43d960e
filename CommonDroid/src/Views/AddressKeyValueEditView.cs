/*
 * Edits one contact address in a key/value row, where the description is the key. For email,
 * phone, mobile, Skype, fax and website types, the value shown and edited is the address's
 * PhoneNumber field, and each type gets its own keyboard. Reading Address copies the edited
 * description, favourite flag and, for those types, the value back into the same Address object
 * passed in, so callers get their own instance back, modified.
 */
using Android.Content;
using Android.Text;
using Domain;

namespace CommonDroid.Views
{
    public sealed class AddressKeyValueEditView : KeyValueEditView

    {
        private Address _address;
        public Address Address
        {
            get
            {
                // Copied on every read, so the getter always reflects the current text and
                // favourite state.
                _address.Description = Description;
                _address.Preferential = IsFavourite;

                // Any type outside these six keeps its PhoneNumber unchanged.
                switch (_address.AddressType)
                {
                    case AddressType.Email:
                    case AddressType.Phone:
                    case AddressType.Mobile:
                    case AddressType.Skype:
                    case AddressType.Fax:
                    case AddressType.WebSite:
                        _address.PhoneNumber = Value;
                        break;
                }

                return _address;
            }
            private set { _address = value; }
        }

        public AddressKeyValueEditView(Context ctx, Address address)
            : base(ctx, address.Description, string.Empty, true)
        {
            Address = address;
            Init(address, address.AddressType);
        }

        private void Init(Address address, AddressType type)
        {
            // An unlisted type leaves Value empty and the input type at its default; only the
            // description input type is set for it.
            switch (type)
            {
                case AddressType.Mobile:
                    if (address != null)
                    {
                        Value = address.PhoneNumber;
                        ValueInputType = InputTypes.ClassPhone;
                    }
                    break;
                case AddressType.Phone:
                    if (address != null)
                    {
                        Value = address.PhoneNumber;
                        ValueInputType = InputTypes.ClassPhone;

                    }
                    break;
                case AddressType.Email:
                    if (address != null)
                    {
                        Value = address.PhoneNumber;
                        ValueInputType = InputTypes.TextVariationEmailAddress;

                    }
                    break;
                // Skype gets a text keyboard, since a Skype name holds letters.
                case AddressType.Skype:
                    if (address != null)
                    {
                        Value = address.PhoneNumber;
                        ValueInputType = InputTypes.ClassText;

                    }
                    break;
                case AddressType.Fax:
                    if (address != null)
                    {
                        Value = address.PhoneNumber;
                        ValueInputType = InputTypes.ClassPhone;

                    }
                    break;
                case AddressType.WebSite:
                    if (address != null)
                    {
                        Value = address.PhoneNumber;
                        ValueInputType = InputTypes.TextVariationUri;

                    }
                    break;
            }

            // Runs for every type, so the description always capitalises sentences.
            DescriptionInputType = InputTypes.TextFlagCapSentences;
        }
    }
}
