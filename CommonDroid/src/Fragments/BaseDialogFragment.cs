/*
 * Gives support dialog fragments the loading, failure, success and no-results state switching of
 * BaseFragment. It does this by holding a private BaseFragment subclass and forwarding InitStates
 * and UiState to it. The generic variant also resolves a typed Parent on attach, which subclasses
 * use as their callback target.
 */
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
    public abstract class BaseDialogFragment<TParent> : BaseDialogFragment where TParent : class
    {
        protected TParent Parent { get; set; }

        /// <summary>
        /// Parent is assigned only in this attach overload, after the base call, so it stays null
        /// before the fragment is attached.
        /// </summary>
        [Obsolete("deprecation"), TargetApi(Value = (int)(BuildVersionCodes.JellyBeanMr1))]
        public override void OnAttach(Activity activity)
        {
            base.OnAttach(activity);
            Parent = FragmentUtils.EnsureImplements<TParent>(this);
        }

    }

    /// <summary>
    /// A support dialog fragment with BaseFragment's loading, failure, success and no-results
    /// views.
    /// </summary>
    public abstract class BaseDialogFragment : DialogFragment
    {
        /// <summary>
        /// Owns the state views given to InitStates; the UiState property below reads and writes
        /// its state directly.
        /// </summary>
        private readonly UiStates _uiStates = new UiStates();

        protected void InitStates(View rootView, int? loadingViewId, int? failureViewId, int? successFulViewId, int? noResultsViewId = null)
        {
            _uiStates.Init(rootView, loadingViewId, failureViewId, successFulViewId, noResultsViewId);
        }

        public UiState UiState
        {
            get => _uiStates.UiState;
            set => _uiStates.UiState = value;
        }

        /// <summary>
        /// BaseFragment's state switch, used as a plain object and never attached.
        /// </summary>
        private sealed class UiStates : BaseFragment
        {
            public void Init(View rootView, int? loadingViewId, int? failureViewId, int? successFulViewId, int? noResultsViewId)
            {
                InitStates(rootView, loadingViewId, failureViewId, successFulViewId, noResultsViewId);
            }
        }
    }
}
