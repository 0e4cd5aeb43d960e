// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Graphics.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb) { _argb = argb; }
        public static implicit operator int(Color c) => c._argb;
        public static Color Black => new Color(unchecked((int)0xff000000));
        public static Color White => new Color(unchecked((int)0xffffffff));
        public static Color Red => new Color(unchecked((int)0xffff0000));
        public static Color Green => new Color(unchecked((int)0xff008000));
        public static Color LightGray => new Color(unchecked((int)0xffd3d3d3));
        public static Color DarkGreen => new Color(unchecked((int)0xff006400));
        public static Color DarkRed => new Color(unchecked((int)0xff8b0000));
        public static Color DarkBlue => new Color(unchecked((int)0xff00008b));
    }

    public enum TypefaceStyle { Bold = 1 }

    public class Typeface : Java.Lang.Object { }

    [Flags]
    public enum PaintFlags { StrikeThruText = 16 }

    public sealed class Bitmap : Java.Lang.Object
    {
        private readonly string _name;
        internal Bitmap(string name) { _name = name; }
        public override string ToString() => _name;
    }

    public class BitmapFactory : Java.Lang.Object
    {
        /// <summary>
        /// Gives a Bitmap that holds only the resource's name and no pixels, unlike Android, which
        /// decodes the image data.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(Android.Content.Res.Res.Name("Drawable", id));
    }
}
