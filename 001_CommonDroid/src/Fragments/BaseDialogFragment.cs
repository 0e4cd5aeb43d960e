using System;
using Android.Annotation;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using CommonDroid.Utils;

namespace CommonDroid.Fragments
{
    /// <summary>
    /// Resolves the host as TParent when attached, so Parent is set before OnCreate and
    /// OnCreateView run.
    /// </summary>
    public abstract class BaseDialogFragment<TParent> : BaseDialogFragment where TParent : class
    {
        protected TParent Parent { get; set; }

        [Obsolete("deprecation"), TargetApi(Value = (int)(BuildVersionCodes.JellyBeanMr1))]
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            Parent = FragmentUtils.EnsureImplements<TParent>(this);
        }

    }
}
