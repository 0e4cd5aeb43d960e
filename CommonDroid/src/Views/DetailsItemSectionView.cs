/*
 * A read-only row that shows an upper-cased description, a value and an optional favourite marker,
 * plus an icon for an action. When the action is anything but Nothing, the row gets a bordered
 * background and a click handler that passes the action and the value to
 * ApplicationUtils.StartAction. Every constructor sets the fields before calling InflateView,
 * because InflateView reads them.
 */
using CommonDroid.Utils;
using Android.Content;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Views
{
    public sealed class DetailsItemSectionView : LinearLayout
    {
        private string _description;
        private string _value;
        private bool _showAsFavorite;

        /// <summary>
        /// Defaults give a plain row: no favourite marker, no action, no icon and no click handler.
        /// </summary>
        public DetailsItemSectionView(Context ctx, string description, string value, bool showAsFavorite = false, DallaTecIntentActions action = DallaTecIntentActions.Nothing) : base(ctx)
        {
            // Must be set before InflateView, which reads these fields.
            _showAsFavorite = showAsFavorite;
            _description = description;
            _value = value;
            InflateView(ctx, action);
        }

        public DetailsItemSectionView(Context ctx, IAttributeSet attributeSet, string description, string value, bool showAsFavorite, DallaTecIntentActions action)
            : base(ctx, attributeSet)
        {
            _showAsFavorite = showAsFavorite;
            _description = description;
            _value = value;
            InflateView(ctx, action);
        }

        public DetailsItemSectionView(Context ctx, IAttributeSet attributeSet, int defStyle, string description, string value, bool showAsFavorite, DallaTecIntentActions action)
            : base(ctx, attributeSet, defStyle)
        {
            _showAsFavorite = showAsFavorite;
            _description = description;
            _value = value;
            InflateView(ctx, action);
        }

        private void InflateView(Context ctx, DallaTecIntentActions action)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.DetailsItemSection, this);

            // Only actionable rows get the border, which marks them as tappable.
            if (action != DallaTecIntentActions.Nothing)
            {
                Background = ContextCompat.GetDrawable(ctx, Resource.Drawable.border_shape_no_corners_low);
            }

            // Null or empty shows empty text; anything else is upper-cased with the current
            // culture.
            FindViewById<TextView>(Resource.Id.lblDescription).Text = string.IsNullOrEmpty(_description) ? string.Empty : _description.ToUpper();
            FindViewById<TextView>(Resource.Id.lblInfo).Text = _value;

            // Gone removes the marker's space from the layout, not just its visibility.
            FindViewById(Resource.Id.llFavourite).Visibility = _showAsFavorite ? ViewStates.Visible : ViewStates.Gone;

            var icon = FindViewById<ImageView>(Resource.Id.ivAction);
            // Nothing hides the icon. An action with no case here keeps the layout's default image
            // but is still clickable.
            switch (action)
            {
                case DallaTecIntentActions.Email:
                    icon.SetImageResource(Resource.Drawable.ic_email_small);
                    break;
                case DallaTecIntentActions.Map:
                    icon.SetImageResource(Resource.Drawable.ic_map_pin_small);
                    break;
                case DallaTecIntentActions.Nothing: icon.Visibility = ViewStates.Gone;
                    break;
                case DallaTecIntentActions.WebSite:
                    icon.SetImageResource(Resource.Drawable.ic_www);
                    break;
                case DallaTecIntentActions.MobilePhone:
                    icon.SetImageResource(Resource.Drawable.ic_mobile_phone_small);
                    break;
                case DallaTecIntentActions.Contact:
                    icon.SetImageResource(Resource.Drawable.ic_contact);
                    break;
                case DallaTecIntentActions.Skype:
                    icon.SetImageResource(Resource.Drawable.ic_skype);
                    break;
                case DallaTecIntentActions.Phone:
                    icon.SetImageResource(Resource.Drawable.ic_phone);
                    break;
                case DallaTecIntentActions.Fax:
                    icon.SetImageResource(Resource.Drawable.ic_fax);
                    break;
                case DallaTecIntentActions.Foreward:
                    icon.SetImageResource(Resource.Drawable.ic_forwardarrow);
                    break;
            }

            if (action != DallaTecIntentActions.Nothing)
            {
                // The lambda reads _value at click time, so a click after Dispose passes null.
                Click += (sender, e) =>
                {
                    ApplicationUtils.StartAction(ctx, action, _value);
                };
            }
        }

        /// <summary>
        /// Clears the strings before disposing the base view.
        /// </summary>
        public void Dispose()
        {
            _description = null;
            _value = null;

            base.Dispose();
        }
    }
}
