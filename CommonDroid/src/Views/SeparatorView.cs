/*
 * Draws a separator from an inflated layout and can fill it with a background colour given in
 * code.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Views
{
    public sealed class SeparatorView: RelativeLayout
    {
        private Color? _color = null;

        public SeparatorView(Context ctx, Color? color = null) : base(ctx)
        {
            // Assigned before inflateView, which reads it. The attribute-set constructors never
            // set it, so those separators keep the layout's own look.
            _color = color;
            inflateView(ctx);
        }

        public SeparatorView(Context ctx, IAttributeSet attributeSet) : base(ctx, attributeSet)
        {
            inflateView(ctx);
        }

        public SeparatorView(Context ctx, IAttributeSet attributeSet, int defStyle) : base(ctx, attributeSet, defStyle)
        {
            inflateView(ctx);
        }

        private void inflateView(Context ctx)
        {
            var inflater = (LayoutInflater) ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.separator_view, this);

            if (_color != null)
            {
                // The colour fills the background of this view, not of a child from the inflated
                // layout.
                SetBackgroundColor((Color)_color);
            }
        }

        public new void Dispose()
        {
            _color = null;
            base.Dispose();
        }
    }
}
