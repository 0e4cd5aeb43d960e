/*
 * Builds a button-like row with a text label and an icon from an inflated layout. Constructors
 * that get an attribute set inflate first and then read the text and an optional icon from the
 * ListChooserButton styleable, so those values replace the layout's defaults. Text reads and
 * writes the inner label directly, so it needs inflation to have run.
 */
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Views
{
    public sealed class ListChooserButtonView: RelativeLayout, CustomView
    {
        private TextView _textView;
        private ImageView _image;

        public string Text
        {
            get => _textView.Text;
            set => _textView.Text = value;
        }

        public ListChooserButtonView(Context context) : base(context)
        {
            Inflate(context);
        }

        public ListChooserButtonView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Inflate(context);
            InitializeAttrs(attrs);
        }

        public ListChooserButtonView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Inflate(context);
            InitializeAttrs(attrs);
        }
        
        /// <summary>
        /// Attaches the layout to this view and keeps the two children that Text and
        /// InitializeAttrs use.
        /// </summary>
        public void Inflate(Context ctx)
        {
            var inflater = (LayoutInflater) ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.list_chooser_button_view, this);

            _textView = FindViewById<TextView>(Resource.Id.text);
            _image = FindViewById<ImageView>(Resource.Id.icon);
        }

        public void InitializeAttrs(IAttributeSet attrs)
        {
            TypedArray typedArray = null;
            try
            {
                typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.ListChooserButton);
                // If the text attribute is missing, this yields null and the label is cleared.
                _textView.Text = typedArray.GetString(Resource.Styleable.ListChooserButton_text);
                
                // The icon is replaced only when the attribute is set, otherwise the layout's own
                // image stays.
                if (typedArray.HasValue(Resource.Styleable.ListChooserButton_icon))
                {
                    _image.SetImageDrawable(typedArray.GetDrawable(Resource.Styleable.ListChooserButton_icon));
                }
            }
            finally
            {
                // Recycled in finally, so the TypedArray is returned even if reading throws.
                typedArray?.Recycle();
            }
        }
        
        public new void Dispose()
        {
            if (_textView != null)
            {
                _textView.Dispose();
                _textView = null;
            }

            if (_image != null)
            {
                _image.Dispose();
                _image = null;   
            }
            
            base.Dispose();
        }
    }
}
