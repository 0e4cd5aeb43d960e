using Android.Widget;

namespace CommonDroid.Utils
{
    /// <summary>
    /// Short toasts on the application context, for screens that have no context at hand.
    /// </summary>
    public static class ToastUtils
    {
        public static void ShowShort(int resId)
        {
            Toast.MakeText(ApplicationUtils.Context, resId, ToastLength.Short).Show();
        }

        public static void ShowShort(string text)
        {
            Toast.MakeText(ApplicationUtils.Context, text, ToastLength.Short).Show();
        }
    }
}
