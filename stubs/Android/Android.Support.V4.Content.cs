// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V4.Content.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int GetColor(Android.Content.Context context, int id) => Android.Content.Res.Res.Color(id);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id) => context.Resources.GetDrawable(id);
        public static Android.Content.PM.Permission CheckSelfPermission(Android.Content.Context context, string permission) => Android.Content.PM.Permission.Granted;
    }
}
