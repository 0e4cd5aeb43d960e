/*
 * Wraps a single inflated label so detail screens can add a line of text from code; the Text
 * property reads and writes that label directly, and Dispose releases it.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Views
{
    /// <summary>
    /// Single text line used in detail screens.
    /// </summary>
    public sealed class DetailsItemTextView : RelativeLayout
    {
        private TextView _textView;

        public string Text
        {
            // After Dispose nulls _textView, both the getter and the setter throw a
            // NullReferenceException.
            get { return _textView.Text; }
            set { _textView.Text = value; }
        }

        /// <summary>
        /// The view is inflated before Text is set, because the Text setter writes to the inflated
        /// label.
        /// </summary>
        public DetailsItemTextView(Context ctx, string text) : base(ctx)
        {
            inflateView(ctx);
            Text = text;
        }

        public DetailsItemTextView(Context ctx, IAttributeSet attributeSet, string text) : base(ctx, attributeSet)
        {
            inflateView(ctx);
            Text = text;
        }

        public DetailsItemTextView(Context ctx, IAttributeSet attributeSet, int defStyle, string text) : base(ctx, attributeSet, defStyle)
        {
            inflateView(ctx);
            Text = text;
        }

        private void inflateView(Context ctx)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.DetailsItemText, this);
            // The label is looked up by id inside the inflated layout; every other member goes
            // through this one reference.
            _textView = FindViewById<TextView>(Resource.Id.lblText);
        }

        public void Dispose()
        {
            // The null check lets a repeated Dispose skip the label and go straight to the base
            // call.
            if (_textView != null)
            {
                _textView.Dispose();
                _textView = null;
            }

            base.Dispose();
        }
    }
}
