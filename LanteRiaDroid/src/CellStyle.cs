/*
 * Holds an optional background, typeface style and text colour for a calendar cell; Apply sets
 * only the non-null parts, so styles applied one after another layer over each other.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace LanteRia.Droid
{
    public class CellStyle
    {
        #region Fields

        /// <summary>
        /// Set only by the constructor; a null value means that attribute is left untouched.
        /// </summary>
        public readonly Drawable _background = null;
        public readonly TypefaceStyle? _typeface = null;
        public readonly Color? _textColor = null;

        #endregion

        public CellStyle(Drawable backgroundDrawable , TypefaceStyle? typefaceStyle , Color? textColor )
        {
            _background = backgroundDrawable;
            _typeface = typefaceStyle;
            _textColor = textColor;
        }

        #region Statics

        public static void Apply(CellStyle style, TextView target)
        {
            // A null style or a null target makes this a no-op.
            if ( style == null || target == null ) return;

            if ( style._background != null ) {
                target.SetBackgroundDrawable( style._background );
            }

            if ( style._typeface != null ) {
                // With a null typeface, Android uses its default typeface in the requested style.
                target.SetTypeface( null , style._typeface.Value );
            }

            if(style._textColor != null) {
                target.SetTextColor( style._textColor.Value );
            }
        }
        #endregion
    }
}
