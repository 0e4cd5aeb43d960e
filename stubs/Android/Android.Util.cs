// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Util.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Util
{
    public interface IAttributeSet : Android.Runtime.IJavaObject { }

    public enum ComplexUnitType { Dip = 1 }

    public class DisplayMetrics : Java.Lang.Object { }

    public class TypedValue : Java.Lang.Object
    {
        public TypedValue() { }
        public int Data { get; set; }
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => value;
        public static int ComplexToDimensionPixelSize(int data, DisplayMetrics metrics) => data;
    }
}
