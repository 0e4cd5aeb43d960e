/*
 * Shows a fixed empty-list layout with a message: the factory stores the optional message in
 * Arguments, and OnCreateView puts it in the text view.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Fragments
{
    public sealed class VoidFragment : BaseFragment
    {
        public static VoidFragment NewInstance(string message = null)
        {
            var fragment = new VoidFragment();

            Bundle args = new Bundle();
            args.PutString("message", message);

            fragment.Arguments = args;

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.lyEmptyListView, container, false);

            TextView textViewMessage = rootView.FindViewById<TextView>(Resource.Id.tvMessage);

            // Reading from Arguments keeps the message when the system recreates the fragment.
            textViewMessage.Text = Arguments.GetString("message");

            return rootView;
        }
    }
}
