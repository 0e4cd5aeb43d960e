/*
 * Gives fragments a four-state screen switcher: subclasses call InitStates with the root view and
 * the ids of up to four sub-layouts, then assign UiState, and the setter makes the matching layout
 * visible and hides the others. The generic subclass adds a typed Parent, assigned when the
 * fragment attaches, which derived fragments call to report events to their host activity. Parent
 * is usable only from attach onward, so code that uses it belongs in OnCreateView or later.
 */
using Android.Annotation;
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using CommonDroid.Utils;
using System;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace CommonDroid.Fragments
{
    public abstract class BaseFragment : Fragment, View.IOnTouchListener
    {
        /// <summary>
        /// Backing store for UiState; only the setter changes it, and only when the new value
        /// differs.
        /// </summary>
        UiState _uiState;

        #region Separate Layout Constructor
        // Useful when the view has a separate layout, e.g., one for the content and one for the progress indicator.

        protected View _loadingView { get; set; }
        protected View _failureView { get; set; }
        protected View _successFulView { get; set; }
        protected View _noResultsView { get; set; }
        /// <summary>
        /// Looks each id up under rootView, and a null id leaves that view null. Any state whose
        /// view stays null throws when it is selected, so pass ids for every state the subclass
        /// will set.
        /// </summary>
        protected void InitStates(View rootView, int? loadingViewId, int? failureViewId, int? successFulViewId, int? noResultsViewId = null)
        {
            _loadingView = loadingViewId.HasValue ? rootView.FindViewById(loadingViewId.Value) : null;
            _failureView = failureViewId.HasValue ? rootView.FindViewById(failureViewId.Value) : null;
            _successFulView = successFulViewId.HasValue ? rootView.FindViewById(successFulViewId.Value) : null;
            _noResultsView = noResultsViewId.HasValue ? rootView.FindViewById(noResultsViewId.Value) : null;

        }

        public UiState UiState
        {
            get => _uiState;
            set
            {
                // Assigning the current value again does nothing and touches no views; for
                // example, setting Loading twice in a row runs ShowLoadingUi once.
                if (_uiState != value)
                {
                    _uiState = value;

                    switch (_uiState)
                    {
                        case UiState.Success:
                            ShowSuccessFulUi();
                            break;
                        case UiState.Loading:
                            ShowLoadingUi();
                            break;
                        case UiState.Failure:
                            ShowFailureUi();
                            break;
                        case UiState.NoResults:
                            ShowNoResultsUi();
                            break;
                        // Any other value is stored but changes no visibility.
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each Show method makes its own view visible, throwing InvalidOperationException if that
        /// view was never found. It then sets every other non-null state view to Gone, so after the
        /// call its view is the only visible one of the four.
        /// </summary>
        void ShowLoadingUi()
        {
            if (_loadingView == null)
            {
                throw new InvalidOperationException("LoadingView is not initialized! (check the InitStates() methid)");
            }

            _loadingView.Visibility = ViewStates.Visible;

            if (_successFulView != null)
                _successFulView.Visibility = ViewStates.Gone;
            if (_noResultsView != null)
                _noResultsView.Visibility = ViewStates.Gone;
            if (_failureView != null)
                _failureView.Visibility = ViewStates.Gone;
        }

        void ShowFailureUi()
        {
            if (_failureView == null)
            {
                throw new InvalidOperationException("FailureView is not initialized! (check the InitStates() methid)");
            }

            _failureView.Visibility = ViewStates.Visible;

            if (_loadingView != null)
                _loadingView.Visibility = ViewStates.Gone;
            if (_successFulView != null)
                _successFulView.Visibility = ViewStates.Gone;
            if (_noResultsView != null)
                _noResultsView.Visibility = ViewStates.Gone;
        }

        void ShowSuccessFulUi()
        {
            if (_successFulView == null)
            {
                throw new InvalidOperationException("SuccessView is not initialized! (check the InitStates() method)");
            }

            _successFulView.Visibility = ViewStates.Visible;

            if (_loadingView != null)
                _loadingView.Visibility = ViewStates.Gone;
            if (_noResultsView != null)
                _noResultsView.Visibility = ViewStates.Gone;
            if (_failureView != null)
                _failureView.Visibility = ViewStates.Gone;
        }

        void ShowNoResultsUi()
        {
            if (_noResultsView == null)
            {
                throw new InvalidOperationException("NoResultsView is not initialized! (check the InitStates() methid)");
            }

            _noResultsView.Visibility = ViewStates.Visible;

            if (_loadingView != null)
                _loadingView.Visibility = ViewStates.Gone;
            if (_successFulView != null)
                _successFulView.Visibility = ViewStates.Gone;
            if (_failureView != null)
                _failureView.Visibility = ViewStates.Gone;

        }
        #endregion

        /// <summary>
        /// Returns false to report the key as not handled; subclasses can override it to handle the
        /// key.
        /// </summary>
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        // -- Avoid item touches on ListView while dragging the sliding panel.
        public bool OnTouch(View v, MotionEvent e) => true;
    }

    /// <summary>
	/// A specialized fragment that has an interface representing the containing activity, already wraps it in a type parameter, and ensures that it gets cast properly on attach.
    /// </summary>
    /// <typeparam name="TParent">The type of the containing activity's interface.</typeparam>
    public abstract class BaseFragment<TParent> : BaseFragment where TParent : class
    {
        [TargetApi(Value = (int)BuildVersionCodes.JellyBeanMr1)]
        [Obsolete("deprecation")]
        public override void OnAttach(Activity activity)
        {
            // The base attach runs first; then Parent is taken from FragmentUtils.EnsureImplements
            // for this fragment, typed as TParent.
            base.OnAttach(activity);
            Parent = FragmentUtils.EnsureImplements<TParent>(this);
        }

        /// <summary>
        /// Null until OnAttach runs; derived fragments call it from OnCreateView, click handlers
        /// and async continuations.
        /// </summary>
        protected TParent Parent { get; set; }
    }
}
