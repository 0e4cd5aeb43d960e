/*
 * Shows a section title in an inflated layout, taken either from code or from the SectionHeader
 * text attribute. The Text setter keeps a cached copy and writes it to the title view when that
 * view exists. Constructors that get an attribute set call Init after any explicit text, so the
 * attribute, or the default_text string when the attribute is absent, replaces the text argument.
 */
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Views
{
    public sealed class SectionHeaderView: LinearLayout
    {
        private Context _context;
        private TextView _titleTextView;

        private string _text;
        public string Text
        {
            get => _text;
            set
            {
                if (_titleTextView != null)
                {
                    _titleTextView.Text = value;
                }

                _text = value;
            }
        }

        public SectionHeaderView(Context ctx, string text) : base(ctx)
        {
            InflateView(ctx);
            // This is the only constructor that skips Init, so the text passed in here is the one
            // shown.
            Text = text;
        }
        public SectionHeaderView(Context ctx, IAttributeSet attributeSet) : base(ctx, attributeSet)
        {
            InflateView(ctx);
            Init(attributeSet);
        }

        public SectionHeaderView(Context ctx, IAttributeSet attributeSet, string text) : base(ctx, attributeSet)
        {
            InflateView(ctx);
            Text = text;
            Init(attributeSet);
        }

        public SectionHeaderView(Context ctx, IAttributeSet attributeSet, int defStyle, string text) : base(ctx, attributeSet, defStyle)
        {
            InflateView(ctx);
            Text = text;
            Init(attributeSet);
        }
        
        private void InflateView(Context ctx)
        {
            // Stored here because Init resolves the string resource through it, so InflateView
            // must run before Init.
            _context = ctx;
            var inflater = (LayoutInflater) ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.section_header_view, this);

            _titleTextView = FindViewById<TextView>(Resource.Id.title);
        }

        private void Init(IAttributeSet attrs)
        {
            TypedArray typedArray = null;
            try
            {
                typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.SectionHeader);
                // The attribute is read as a resource id and turned into a string. When it is not
                // set, the default_text resource is used.
                Text = _context.GetString(typedArray.GetResourceId(Resource.Styleable.SectionHeader_text,
                    Resource.String.default_text));
            }
            finally
            {
                typedArray?.Recycle();
            }
        }

        /// <summary>
        /// Hides the base Dispose, so it runs only when called through a SectionHeaderView
        /// reference.
        /// </summary>
        public new void Dispose()
        {
            _context = null;
            
            if (_titleTextView != null)
            {
                _titleTextView.Dispose();
                _titleTextView = null;
            }

            _text = null;
            base.Dispose();
        }
    }
}
