// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Graphics.Drawables.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object { }

    /// <summary>A drawable resource, known by its name.</summary>
    internal sealed class ResourceDrawable : Drawable
    {
        private readonly string _name;
        internal ResourceDrawable(string name) { _name = name; }
        public override string ToString() => _name;
    }

    internal sealed class ColorDrawable : Drawable
    {
        private readonly Color _color;
        internal ColorDrawable(Color color) { _color = color; }
        public override string ToString() => $"#{(int)_color:x8}";
    }
}
