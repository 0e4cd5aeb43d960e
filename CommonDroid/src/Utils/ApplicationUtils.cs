using Android.App;
using Android.Content;
using Android.Util;
using Android.Views.InputMethods;
using Android.Widget;
using Uri = Android.Net.Uri;

namespace CommonDroid.Utils
{
    /// <summary>
    /// Process-wide helpers: the application context, the crash reporting id, screen size, the
    /// keyboard, the clipboard and the intents behind the detail rows.
    /// </summary>
    public static class ApplicationUtils
    {
        /// <summary>
        /// The application, set first in CommonApp.OnCreate so settings and strings can be read
        /// before any activity exists.
        /// </summary>
        public static Context Context { get; set; }

        public static string ReportingSystemAppId { get; set; }

        /// <summary>
        /// True on screens at least 600dp wide in their shorter side, where the two-pane layouts
        /// apply.
        /// </summary>
        public static bool DeviceIsTablet()
        {
            return Context.Resources.Configuration.SmallestScreenWidthDp >= 600;
        }

        public static void HideKeyboard(this Activity activity)
        {
            var focus = activity?.CurrentFocus;
            if (focus == null) return;

            var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
        }

        public static int ConvertDpToPixel(Context ctx, int dp)
        {
            return (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, ctx.Resources.DisplayMetrics);
        }

        public static void CopyStringToClipBoard(string text)
        {
            var clipboard = (ClipboardManager)Context.GetSystemService(Context.ClipboardService);
            clipboard.PrimaryClip = ClipData.NewPlainText(text, text);
            Toast.MakeText(Context, text, ToastLength.Short).Show();
        }

        /// <summary>
        /// Hands the value to the app that handles it: dialler, mail, map, browser or Skype.
        /// Contact and Foreward rows are handled by the screens that show them.
        /// </summary>
        public static void StartAction(Context ctx, DallaTecIntentActions action, string value)
        {
            Intent intent;
            switch (action)
            {
                case DallaTecIntentActions.Phone:
                case DallaTecIntentActions.MobilePhone:
                case DallaTecIntentActions.Fax:
                    intent = new Intent(Intent.ActionDial, Uri.Parse("tel:" + value));
                    break;
                case DallaTecIntentActions.Email:
                    intent = new Intent(Intent.ActionSendto, Uri.Parse("mailto:" + value));
                    break;
                case DallaTecIntentActions.Map:
                    intent = new Intent(Intent.ActionView, Uri.Parse("geo:0,0?q=" + System.Uri.EscapeDataString(value)));
                    break;
                case DallaTecIntentActions.WebSite:
                    intent = new Intent(Intent.ActionView, Uri.Parse(value.Contains("://") ? value : "http://" + value));
                    break;
                case DallaTecIntentActions.Skype:
                    intent = new Intent(Intent.ActionView, Uri.Parse("skype:" + value + "?call"));
                    break;
                default:
                    return;
            }

            if (!(ctx is Activity))
                intent.AddFlags(ActivityFlags.NewTask);

            ctx.StartActivity(intent);
        }
    }
}
