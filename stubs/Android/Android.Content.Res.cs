// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Content.Res.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public virtual Android.Graphics.Drawables.Drawable GetDrawable(int id) => null;
        public virtual int GetInteger(int id) => 0;
        public virtual Android.Util.DisplayMetrics DisplayMetrics => null;

        public sealed class Theme : Java.Lang.Object
        {
            public bool ResolveAttribute(int resid, Android.Util.TypedValue outValue, bool resolveRefs) => false;
        }
    }

    public class ColorStateList : Java.Lang.Object { }

    public sealed class TypedArray : Java.Lang.Object
    {
        public string GetString(int index) => null;
        public bool GetBoolean(int index, bool defValue) => defValue;
        public bool HasValue(int index) => false;
        public Android.Graphics.Drawables.Drawable GetDrawable(int index) => null;
        public int GetResourceId(int index, int defValue) => defValue;
        public void Recycle() { }
    }
}
