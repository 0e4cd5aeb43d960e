using Android.Support.V4.App;

namespace CommonDroid.Extensions
{
    public static class DialogFragmentExtensions
    {
        /// <summary>
        /// Nepada kdyz dialog not currently added to a FragmentManager.
        /// </summary>
        public static void TryDismiss(this DialogFragment dialog)
        {
            // Every exception from Dismiss is swallowed, not only the not-added case.
            try
            {
                dialog.Dismiss();
            }
            catch
            {}
        }
    }
}
