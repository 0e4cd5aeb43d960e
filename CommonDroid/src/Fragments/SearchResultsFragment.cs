using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using CommonDroid.Adapters;
using CommonDroid.Extensions;
using CommonDroid.Utils;
using static Android.Widget.AbsListView;
using Core.Exceptions;
using Core.Extensions;
using Core.Utils;
using Activity = Android.Support.V4.App.FragmentActivity;
using Java.Lang;
using Android.Content;
using Android.Support.Design.Widget;
using Android.App.Job;

namespace CommonDroid.Fragments
{
}
