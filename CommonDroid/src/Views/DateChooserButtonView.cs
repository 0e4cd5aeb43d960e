/*
 * A tappable row with a description label and a value label, used for dates. Invalidate restyles
 * the value label through TextViewUtils. Clearing it restores the color list and paint flags
 * captured from the freshly inflated label, before any restyling. Text comes from the
 * dccDescription and dccValue attributes or is set later through the properties.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Utils;

namespace CommonDroid.Views
{
    public sealed class DateChooserButtonView : RelativeLayout, CustomView
    {      
        private TextView _lblDescription;
        private TextView _lblValue;

        /// <summary>
        /// Captured once at inflate and used only to undo Invalidate.
        /// </summary>
        private ColorStateList _datesLabelsColor;
        private PaintFlags _datesLabelsPaintFlags;

        public string DescriptionText
        {
            get { return _lblDescription.Text; }
            set { _lblDescription.Text = value; }
        }

        public string ValueText
        {
            get { return _lblValue.Text; }
            set { _lblValue.Text = value; }
        }

        /// <summary>
        /// Sets [invalidate = true] to show label with a diferent color.
        /// </summary>
        public bool Invalidate
        {
            // Write-only: the view does not record whether it is currently flagged.
            set
            {
                // True applies TextViewUtils.Invalidate. False restores the captured color and
                // paint flags, and is harmless when the label was never flagged.
                if (value)
                    TextViewUtils.Invalidate(_lblValue);
                else
                    TextViewUtils.Validate(_lblValue, _datesLabelsColor, _datesLabelsPaintFlags);
            }
        }

        public DateChooserButtonView(Context context) : base(context)
        {
            Inflate(context);
        }

        public DateChooserButtonView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Inflate(context);
            InitializeAttrs(attrs);
        }

        public DateChooserButtonView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Inflate(context);
            InitializeAttrs(attrs);
        }

        public void Inflate(Context ctx)
        {
            var inflater = (LayoutInflater)ctx.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Layout.DateChooserButton, this);
            _lblDescription = FindViewById<TextView>(Resource.Id.lblDescription);
            _lblValue = FindViewById<TextView>(Resource.Id.lblValue);

            // Captured here, before InitializeAttrs or any Invalidate call, so the saved style is
            // the layout's original.
            _datesLabelsColor = _lblValue.TextColors;
            _datesLabelsPaintFlags = _lblValue.PaintFlags;
        }

        public void InitializeAttrs(IAttributeSet attrs)
        {
            TypedArray typedArray = null;
            try
            {
                typedArray = Context.ObtainStyledAttributes(attrs, Resource.Styleable.DateChooserButton);
                _lblDescription.Text = typedArray.GetString(Resource.Styleable.DateChooserButton_dccDescription);
                // An attribute left unset yields null text.
                _lblValue.Text = typedArray.GetString(Resource.Styleable.DateChooserButton_dccValue);
            }
            finally
            {
                typedArray?.Recycle();
            }
        }

        /// <summary>
        /// Releases the label wrappers; the saved color list is not disposed.
        /// </summary>
        public void Dispose()
        {
            if (_lblDescription != null)
            {
                _lblDescription.Dispose();
                _lblDescription = null;
            }

            if (_lblValue != null)
            {
                _lblValue.Dispose();
                _lblValue = null;
            }

            base.Dispose();
        }
    }
}
