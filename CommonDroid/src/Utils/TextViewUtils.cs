/*
 * Marks a TextView as invalid with red, struck-through text, and restores its look afterwards.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;

namespace CommonDroid.Utils
{
	public static class TextViewUtils
	{
		private static readonly Color _normaleTextColor = Color.Black;
		private static readonly Color _wrongTextColor = Color.Red;

		public static void Invalidate(TextView tv)
		{
			tv.SetTextColor(_wrongTextColor);
			tv.PaintFlags = tv.PaintFlags | PaintFlags.StrikeThruText;
		}

		public static void Validate(TextView tv, ColorStateList color, PaintFlags? paintFlag = null)
		{
			if (color == null)
				tv.SetTextColor(_normaleTextColor);
			else
				tv.SetTextColor(color);

			// PaintFlags is replaced, not merged. With no paintFlag it becomes 0, which removes
			// the strike-through along with any other paint flags.
			tv.PaintFlags = paintFlag.GetValueOrDefault();
		}

	}
}
