/*
 * Two small interfaces: CustomView for views that inflate from a Context and read XML attributes,
 * and EditView for views that report deletion and emptiness.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using CommonDroid.Activities;
using CommonDroid.Utils;
using Core.Extensions;
using Core.Utils;
using Domain;
using static Java.Lang.Character;

namespace CommonDroid.Views
{
    public interface CustomView
    {
        void Inflate(Context ctx);

        void InitializeAttrs(IAttributeSet attrs);
    }

    public interface EditView
    {
        bool ToDelete { get; }

        bool IsEmpty { get; }
    }
}
