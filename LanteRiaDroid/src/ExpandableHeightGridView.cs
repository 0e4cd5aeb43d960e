/*
 * A GridView that, when Expanded, measures itself tall enough for all of its rows instead of only
 * the height its parent offers, then keeps that height in its layout parameters.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace LanteRia.Droid
{
    public class ExpandableHeightGridView : GridView
    {
        public bool Expanded { get; set; }

        #region Constructors

        public ExpandableHeightGridView( Context context )
            : base( context )
        {
        }

        public ExpandableHeightGridView( Context context , IAttributeSet attrs )
            : base( context , attrs )
        {
        }

        public ExpandableHeightGridView( Context context , IAttributeSet attrs , int defStyle )
            : base( context , attrs , defStyle )
        {
        }

        #endregion

        #region Overrides

        protected override void OnMeasure( int widthMeasureSpec , int heightMeasureSpec )
        {
            if ( Expanded ) {
                // MeasureSpec keeps its mode in the top two bits, so the size is shifted right to
                // fit the remaining bits while still being large enough to act as no real limit.
                int heightMeasureSpecNew = MeasureSpec.MakeMeasureSpec( int.MaxValue >> 7 , MeasureSpecMode.AtMost );
                base.OnMeasure( widthMeasureSpec , heightMeasureSpecNew );

                // Stores the full measured height so later layout passes give the grid room for
                // every row.
                LayoutParameters.Height = MeasuredHeight;
            } else {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }

        #endregion
    }
}
