using System;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;

namespace CommonDroid.Utils
{
    public static class FragmentUtils
    {
        /// <summary>
        /// Returns the nearest host that implements T: the parent fragment, its parent and so on,
        /// then the activity. Child fragments are hosted by container fragments, and a container
        /// nested in a fragment that does not implement its interface reaches the next one up.
        /// </summary>
        public static T EnsureImplements<T>(Fragment fragment) where T : class
        {
            for (var parent = fragment.ParentFragment; parent != null; parent = parent.ParentFragment)
            {
                if (parent is T host)
                    return host;
            }

            return fragment.Activity as T
                ?? throw new InvalidCastException($"{fragment.Activity} must implement {typeof(T).Name}");
        }

        /// <summary>
        /// The animations of the screens pushed over a list on phones, the same as MainActivity's
        /// section switch.
        /// </summary>
        public static FragmentTransaction AddDefaultAnimation(this FragmentTransaction transaction)
        {
            return transaction.SetCustomAnimations(
                Resource.Animation.accordion_up_enter,
                Resource.Animation.accordion_down_exit,
                Resource.Animation.accordion_up_enter,
                Resource.Animation.accordion_down_exit);
        }

        /// <summary>
        /// For the editor that covers both panes on tablets: it slides in over them and out on
        /// Back, leaving the panes where they are.
        /// </summary>
        public static FragmentTransaction AddDefaultAnimationTablet(this FragmentTransaction transaction)
        {
            return transaction.SetCustomAnimations(Resource.Animation.accordion_up_enter, 0, 0, Resource.Animation.accordion_down_exit);
        }
    }
}
