/*
 * Turns a key-value row into a link to another contact. The value shows the contact's text, and
 * the description is chosen from a menu of stored suggestions or typed freely after choosing the
 * others entry. AsRelatedContact pairs the current description with the contact's Id.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using CommonDroid.Utils;
using Core.Repository;
using Domain;
using Activity = Android.App.Activity;

namespace CommonDroid.Views
{
    public class LinkedContactKeyValueEditView : KeyValueEditView
    {
        /// <summary>
        /// Set only by the constructor that takes a description and a contact. After the
        /// single-argument constructor it stays null, and AsRelatedContact then throws.
        /// </summary>
        public Contact Contact { get; private set; }
        
        public LinkedContactKeyValueEditView(Context ctx) : base(ctx, true)
        {
        }

        public LinkedContactKeyValueEditView(Context ctx, string description, Contact contact) : base(ctx, description, string.Empty, true)
        {
            Contact = contact;
            ValueInputType = InputTypes.Null;
            DescriptionInputType = InputTypes.TextFlagCapSentences;

            // Replaces the empty value that was passed to the base constructor with the contact's
            // ToString text.
            Value = contact.ToString();
            _edtDescription.Click += (sender, e) =>
            {
                ShowLinkedContactSuggestedDescriptionPopup(_edtDescription);
            };
        }

        public RelatedContact AsRelatedContact()
        {
            return new RelatedContact() { Description = Description, RelatedContactId = Contact.Id };
        }
        
        /// <summary>
        /// Declared async void, so each description click builds a new menu, reloads the
        /// suggestions, and gives the caller nothing to await.
        /// </summary>
        private async void ShowLinkedContactSuggestedDescriptionPopup(TextView editView)
        {
            var popUpMenu = new PopupMenu(_context, editView);
            var suggestedLinkedContactDescriptions = await RepoManager.SystemTableRepo.GetAll(SystemTableEntityType.LinkedContact);
            var other = _context.GetString(Resource.String.others);
            
            suggestedLinkedContactDescriptions.ForEach(item =>
            {
                popUpMenu.Menu.Add(item.Description);
            });
            
            popUpMenu.Menu.Add(other);
            
            popUpMenu.MenuItemClick += (sender, e) =>
            {
                var text = e.Item.TitleFormatted.ToString();
                
                // The choice is matched by its title text, so a stored suggestion equal to the
                // others string also takes this branch. This branch empties the field, makes it
                // typable with sentence capitals and shows the soft keyboard.
                if (text == other)
                {
                    editView.Text = string.Empty;
                    editView.InputType = InputTypes.ClassText | InputTypes.TextFlagCapSentences;
                    
                    var inputMethodManager = (InputMethodManager)_context.GetSystemService(Context.InputMethodService);                    
                    inputMethodManager.ShowSoftInput(editView, ShowFlags.Implicit);
                    
                    return;
                }
                
                editView.Text = text;
                editView.InputType = InputTypes.Null;
                // A chosen suggestion locks the field again and hides the keyboard. _context must
                // be an Activity, or this cast throws.
                ApplicationUtils.HideKeyboard((Activity)_context);
            };
            
            popUpMenu.Show();
        }
    }
}
