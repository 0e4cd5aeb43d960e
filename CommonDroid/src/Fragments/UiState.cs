/*
 * Names four states a screen can be in: succeeded, failed, still loading, or finished with nothing
 * to show.
 */
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Extensions;
using CommonDroid.Utils;
using Core.Extensions;
using Java.Lang;
using static Android.Widget.AbsListView;
using Android.Content;
using CommonDroid.Activities;
using Core.Utils;
using Android.Support.V4.Content;

namespace CommonDroid.Fragments
{
    public enum UiState
    {
        Success,
        Failure,
        Loading,
        NoResults
    }
}
