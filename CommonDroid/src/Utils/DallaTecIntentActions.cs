using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Text;
using Android.Text.Method;
using Java.Lang;
using static Android.Widget.AbsListView;
using Android.Graphics;
using Android.Content.PM;
using Android.Support.V4.Content;
using Android.Provider;
using Activity = Android.Support.V4.App.FragmentActivity;
using Android.Support.V4.App;
using CommonDroid.Extensions;
using Core.Extensions;
using Android.Support.V7.Widget;
using CommonDroid.Adapters;
using Android.Util;
using Core.Exceptions;
using CommonDroid.Views;
using Android.Support.V7.App;
using Core.Utils;
using Android.Support.Design.Widget;
using static Java.Lang.Character;
#if MEETINGSTUDIO
using Core.ViewModels.TreeItems;
#endif
using static Java.Lang.Character.UnicodeBlock;
using Domain;

namespace CommonDroid.Utils
{
    public enum DallaTecIntentActions
    {
        MobilePhone,
        Email,
        Map,
        Nothing,
        WebSite,
        Contact,
        Skype,
        Fax,
        Phone,
        Foreward
    }
}
