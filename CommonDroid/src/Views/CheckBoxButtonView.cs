/*
 * A row with a label and a check box, where tapping anywhere on the row toggles the box. Checked
 * reads and writes the box directly. The attribute constructors inflate first and then read the
 * label text and clickability from the CheckBoxButtonView styleable, because InitializeAttrs
 * writes into the inflated label.
 */
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace CommonDroid.Views
{
    public sealed class CheckBoxButtonView : RelativeLayout, CustomView
    {
        private TextView _textView;
        private CheckBox _checkBox;

        public bool Checked
        {
            get => _checkBox.Checked;
            set => _checkBox.Checked = value;
        }

        public CheckBoxButtonView(Context context) : base(context)
        {
            Inflate(context);
        }

        public CheckBoxButtonView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Inflate(context);
            InitializeAttrs(attrs);
        }

        public CheckBoxButtonView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Inflate(context);
            InitializeAttrs(attrs);
        }

        public void Inflate(Context ctx)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.CheckBoxButton, this);
            _textView = FindViewById<TextView>(Resource.Id.lblDescription);
            _checkBox = FindViewById<CheckBox>(Resource.Id.cbValue);

            // Tapping the row toggles the box. If the cbIsClickable attribute is false, row taps
            // do not toggle it.
            Click += (sender, e) => _checkBox.Toggle();
        }

        public void InitializeAttrs(IAttributeSet attrs)
        {
            TypedArray typedArray = null;
            try
            {
                typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.CheckBoxButtonView);
                _textView.Text = typedArray.GetString(Resource.Styleable.CheckBoxButtonView_cbDescription);
                // Defaults to true when the attribute is absent.
                Clickable = typedArray.GetBoolean(Resource.Styleable.CheckBoxButtonView_cbIsClickable, true);
            }
            finally
            {
                // In finally, so the TypedArray is recycled even if reading it throws. The null
                // check covers ObtainStyledAttributes itself failing.
                typedArray?.Recycle();
            }
        }

        public void Dispose()
        {
            _textView?.Dispose();
            _textView = null;
            _checkBox?.Dispose();
            _checkBox = null;
            // Child wrappers are released and nulled before the base view is disposed.
            base.Dispose();
        }
    }
}
