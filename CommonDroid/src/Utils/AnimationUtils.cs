/*
 * Starts view animations and returns them so callers can attach more handlers. Expand and Collapse
 * scale only the height, growing a view in from its top edge or shrinking it away, and Collapse
 * hides the view when it finishes. The rotation helpers load the rotate animation resource and
 * start, restart with a set duration, or stop it. The editor views use Expand and Collapse to show
 * new rows and remove deleted ones.
 */
using Android.Content;
using Android.Views;
using Android.Views.Animations;
using Animation = Android.Views.Animations.Animation;

namespace CommonDroid.Utils
{
    public static class AnimationUtils
    {
        public static ScaleAnimation Expand(this View v, int durationInMillis = 400)
        {
            // The view is made visible first so that the growth from zero height is actually
            // drawn.
            v.Visibility = ViewStates.Visible;
            ScaleAnimation expand = new ScaleAnimation(1.0f, 1.0f, 0.0f, 1.0f)
            {
                Duration = durationInMillis
            };
            v.StartAnimation(expand);
            return expand;
        }
        
        public static ScaleAnimation Collapse(View v, int durationInMillis = 400)
        {
            // Returns null when the view is already Gone, so callers must handle a null result.
            if (v.Visibility == ViewStates.Gone) return null;
            
            ScaleAnimation collapse = new ScaleAnimation(1.0f, 1.0f, 1.0f, 0.0f)
            {
                Duration = durationInMillis
            };
            
            // Gone is set only when the animation ends, so the shrink stays visible and the view
            // keeps its layout space until then.
            collapse.AnimationEnd += (s, e) =>
            {
                v.Visibility = ViewStates.Gone;
            };
            v.StartAnimation(collapse);
            return collapse;
        }

        public static Animation Rotate(Context ctx, View v, int durationInMillis = 400)
        {        
            Animation anim = Android.Views.Animations.AnimationUtils.LoadAnimation(ctx, Resource.Animation.rotate);
                        
            anim.Duration = durationInMillis;
            // Clearing first cancels any running animation, so repeated calls restart from the
            // beginning.
            v.ClearAnimation();
            v.StartAnimation(anim);
            return anim;
        }

        public static void StartRotation(Context ctx, View v)
        {
            Animation anim = Android.Views.Animations.AnimationUtils.LoadAnimation(ctx, Resource.Animation.rotate);
            v.StartAnimation(anim);            
        }
        
        public static void StopRotation(View v)
        {
            v.ClearAnimation();        
        }
    }
}
