/*
 * Adds a ListView extension that hides the soft keyboard of the given activity whenever the user
 * starts a touch-driven scroll of the list.
 */
using Android.Widget;
using CommonDroid.Utils;

namespace CommonDroid.Extensions
{
    public static class ListViewExtensions
    {
        public static void HideKeyboardOnScroll(this ListView listView, Android.App.Activity activity)
        {
            listView.ScrollStateChanged += (sender, e) =>
            {
                if (e.ScrollState == ScrollState.TouchScroll)
                {
                    ApplicationUtils.HideKeyboard(activity);
                }
            };
    }
    }
}
