// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Views.Animations.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;

namespace Android.Views.Animations
{
    /// <summary>An animation ends on the UI loop right after it starts: nothing is drawn.</summary>
    public abstract class Animation : Java.Lang.Object
    {
        public class AnimationEndEventArgs : EventArgs { }
        public event EventHandler<AnimationEndEventArgs> AnimationEnd;
        public virtual long Duration { get; set; }

        internal void Run(View view) => Android.Device.Phone.Current.Looper.Post(() => AnimationEnd?.Invoke(this, new AnimationEndEventArgs()));
    }

    public class ScaleAnimation : Animation
    {
        public ScaleAnimation(float fromX, float toX, float fromY, float toY) { }
    }

    public class AnimationUtils : Java.Lang.Object
    {
        public static Animation LoadAnimation(Android.Content.Context context, int id)
        {
            Android.Content.Res.Res.File("anim", Android.Content.Res.Res.Name("Animation", id));
            return new ScaleAnimation(1, 1, 1, 1);
        }
    }
}
