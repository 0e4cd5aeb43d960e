/*
 * Sets a TextView's text, using the alternative or an empty string when the text is null or empty.
 */
using Android.Widget;
using System;

namespace CommonDroid.Extensions
{
    public static class TextViewExtensions
    {
        
        public static void SetTextIfExists(this TextView textView, string text, string alternative = null)
        {
            textView.Text = String.IsNullOrEmpty(text) ? (alternative ?? string.Empty) : text;
        }
    }
}
