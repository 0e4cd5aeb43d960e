// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Graphics.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { }
        public static implicit operator int(Color c) => 0;
        public static Color Black => default;
        public static Color White => default;
        public static Color Red => default;
        public static Color Green => default;
        public static Color LightGray => default;
        public static Color DarkGreen => default;
        public static Color DarkRed => default;
        public static Color DarkBlue => default;
    }

    public enum TypefaceStyle { Bold = 1 }

    public class Typeface : Java.Lang.Object { }

    [Flags]
    public enum PaintFlags { StrikeThruText = 16 }

    public sealed class Bitmap : Java.Lang.Object { }

    public class BitmapFactory : Java.Lang.Object
    {
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => null;
    }
}
