// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Views.Animations.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS0067, CS0649, CS0169, CS0414, CS1591
using System;
using System.Collections.Generic;

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object
    {
        public class AnimationEndEventArgs : EventArgs { }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public virtual long Duration { get; set; }
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY) { }
    }

    public class AnimationUtils : Java.Lang.Object
    {
        public static Animation LoadAnimation(Android.Content.Context context, int id) => null;
    }
}
