/*
 * Shows a tappable update notice near the top of the screen, below the action bar. The constructor
 * builds the content and works out the vertical offset. Show places the notice and dismisses it
 * after five seconds, and a tap dismisses it early and runs the callback.
 */
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;
using Activity = Android.App.Activity;

namespace CommonDroid.Views
{
    public sealed class UpdateAvailablePopup: PopupWindow
    {
        private readonly View _parentView;
        private readonly Activity _context;
        private readonly int _marginTop;
        
        public UpdateAvailablePopup(Activity ctx, View parentView, System.Action OnClick)
        {
            _parentView = parentView;
            _context = ctx;
            
            var textView = new TextView(ctx)
            {
                Text = ctx.GetString(Resource.String.update_available)
            };
            var llPopupContent = new LinearLayout(ctx);
            
            ContentView = llPopupContent;
            Width = ViewGroup.LayoutParams.WrapContent;
            Height = ViewGroup.LayoutParams.WrapContent;

            llPopupContent.Click += (sender, e) =>
            {
                // Dismissed before the callback runs, so the popup is already closed when the
                // callback executes.
                Dismiss();
                OnClick.Invoke();
            };
            llPopupContent.AddView(textView);
            // The padding is in raw pixels, 25 on each side.
            textView.SetPadding(25, 25, 25, 25);
            
            var tv = new TypedValue();
            if (ctx.Theme.ResolveAttribute(Android.Resource.Attribute.ActionBarSize, tv, true))
            {
                // The offset is the theme's action bar height in pixels plus what
                // ApplicationUtils.ConvertDpToPixel returns for 20. If the attribute does not
                // resolve, the offset stays 0 and the popup sits at the top edge.
                _marginTop = TypedValue.ComplexToDimensionPixelSize(tv.Data, ctx.Resources.DisplayMetrics) + ApplicationUtils.ConvertDpToPixel(ctx,20);
            }
        }

        public async void Show()
        {
            ShowAtLocation(_parentView, GravityFlags.Top | GravityFlags.CenterHorizontal, 0, _marginTop);
            // Show is async void, so it returns at once, and Dismiss still runs after 5000 ms even
            // if a tap already dismissed the popup.
            await Task.Delay(5000);
            Dismiss();
        }
    }
}
