// Stand-in for the Android platform (Xamarin.Android, Support and Design libraries): Android.Support.V4.App, with
// fragment transactions run as Android runs them: on the UI loop after Commit, with tags and a back stack.
// Only the types and members the app calls; no Android runtime runs behind it.
#pragma warning disable CS1591
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Device;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        private FragmentManagerImpl _childManager;
        private View _view;

        public FragmentActivity Activity { get; private set; }
        /// <summary>The fragment whose ChildFragmentManager holds this one, or null.</summary>
        public Fragment ParentFragment => Manager?.Parent;
        public Bundle Arguments { get; set; }
        public FragmentManager ChildFragmentManager => Children;
        /// <summary>
        /// Always available here, even when the fragment is detached; Android's fragment Resources
        /// throws IllegalStateException when the fragment is not attached to an activity.
        /// </summary>
        public Android.Content.Res.Resources Resources => Android.Content.Res.Resources.Instance;
        public virtual View View => _view;

        internal FragmentManagerImpl Manager { get; private set; }
        internal FragmentManagerImpl Children => _childManager ?? (_childManager = new FragmentManagerImpl(null, this));
        internal int ContainerId { get; private set; }
        internal string Tag { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnDestroyView() { }
        [Obsolete] public virtual void OnAttach(Android.App.Activity activity) { }

        public string GetString(int resId) => Resources.GetString(resId);
        public virtual void StartActivity(Android.Content.Intent intent) =>
            (Activity ?? throw new InvalidOperationException($"Fragment {GetType().Name} not attached to Activity")).StartActivity(intent);

#pragma warning disable CS0612
        internal void Attach(FragmentManagerImpl manager, int containerId)
        {
            ContainerId = containerId;
            if (Activity != null)
                return;
            Manager = manager;
            Activity = manager.Host;
            OnAttach(Activity);
            OnCreate(null);
        }
#pragma warning restore CS0612

        internal virtual void CreateView(ViewGroup container)
        {
            _view = OnCreateView(new Inflater(Activity), container, null);
            if (_view == null)
                return;
            container?.AddView(_view);
            OnViewCreated(_view, null);
        }

        internal virtual void DestroyView()
        {
            _childManager?.DestroyAll();
            if (_view == null)
                return;
            OnDestroyView();
            _view.ParentView?.RemoveView(_view);
            _view = null;
        }

        internal void Detach()
        {
            Activity = null;
            Manager = null;
        }
    }

    public class DialogFragment : Fragment
    {
        private Android.App.Dialog _dialog;
        private bool _dismissing;

        public virtual Android.App.Dialog Dialog => _dialog;
        public virtual void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(0, this, tag).Commit();
        public virtual int Show(FragmentTransaction transaction, string tag)
        {
            transaction.Add(0, this, tag);
            return transaction.Commit();
        }

        /// <summary>Closes the dialog and removes the fragment: by popping the back stack entry that added it, if any.</summary>
        public virtual void Dismiss()
        {
            if (_dismissing)
                return;
            _dismissing = true;
            _dialog?.Dismiss();
            Manager?.RemoveLater(this);
        }

        internal override void CreateView(ViewGroup container)
        {
            _dismissing = false;
            _dialog = new Android.App.Dialog(Activity) { Dismissed = Dismiss };
            base.CreateView(container);
            _dialog.Content = View;
            _dialog.Show();
        }

        internal override void DestroyView()
        {
            _dismissing = true;
            _dialog?.Dismiss();
            _dialog = null;
            base.DestroyView();
        }
    }

    public class FragmentActivity : Android.App.Activity
    {
        private FragmentManagerImpl _manager;

        public virtual FragmentManager SupportFragmentManager => Fragments;
        internal FragmentManagerImpl Fragments => _manager ?? (_manager = new FragmentManagerImpl(this, null));

        /// <summary>Back pops this activity's own fragment back stack, else finishes it.</summary>
        public override void OnBackPressed()
        {
            if (!Fragments.PopNow())
                base.OnBackPressed();
        }

        internal override void PerformDestroy()
        {
            _manager?.DestroyAll();
            base.PerformDestroy();
        }
    }

    public abstract class FragmentManager : Java.Lang.Object
    {
        public abstract FragmentTransaction BeginTransaction();
        public abstract Fragment FindFragmentByTag(string tag);
        public abstract void PopBackStack();
        public abstract int BackStackEntryCount { get; }
    }

    public abstract class FragmentTransaction : Java.Lang.Object
    {
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Add(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment);
        public abstract FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag);
        public abstract FragmentTransaction Remove(Fragment fragment);
        public abstract FragmentTransaction AddToBackStack(string name);
        public abstract FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit);
        public abstract int Commit();
    }

    /// <summary>
    /// The fragments of an activity or of a fragment's children. A transaction runs on the UI loop after Commit;
    /// one added to the back stack is undone by PopBackStack, which brings the fragments it replaced or removed back.
    /// </summary>
    internal sealed class FragmentManagerImpl : FragmentManager
    {
        private readonly FragmentActivity _activity;
        private readonly List<Transaction> _backStack = new List<Transaction>();

        internal FragmentManagerImpl(FragmentActivity activity, Fragment parent)
        {
            _activity = activity;
            Parent = parent;
        }

        internal Fragment Parent { get; }
        internal FragmentActivity Host => _activity ?? Parent.Activity;
        internal List<Fragment> Added { get; } = new List<Fragment>();

        public override FragmentTransaction BeginTransaction() => new Transaction(this);
        /// <summary>
        /// Searches only fragments now added; Android also finds fragments that a back-stacked
        /// transaction removed but still keeps, which give null here.
        /// </summary>
        public override Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);
        public override void PopBackStack() => Phone.Current.Looper.Post(Pop);
        public override int BackStackEntryCount => _backStack.Count;

        private void Execute(Transaction transaction)
        {
            if (Host == null || Host.Destroyed)
                return;
            foreach (var op in transaction.Ops)
                switch (op.Kind)
                {
                    case "replace":
                        op.Removed = Added.Where(f => f.ContainerId == op.ContainerId).ToList();
                        op.Removed.ForEach(f => Remove(f, transaction.ToBackStack));
                        Add(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case "add":
                        Add(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case "remove":
                        Remove(op.Fragment, transaction.ToBackStack);
                        break;
                }
            if (transaction.ToBackStack)
                _backStack.Add(transaction);
        }

        private void Add(Fragment fragment, int containerId, string tag)
        {
            if (tag != null)
                fragment.Tag = tag;
            fragment.Attach(this, containerId);
            Added.Add(fragment);
            ViewGroup container = null;
            if (containerId != 0)
                container = (Parent == null ? Host.FindViewById<View>(containerId) : Parent.View?.FindViewById(containerId)) as ViewGroup
                    ?? throw new InvalidOperationException($"No view found for id 0x{containerId:x} ({Android.Content.Res.Res.NameOrNull("Id", containerId)}) for fragment {fragment.GetType().Name}");
            fragment.CreateView(container);
        }

        /// <summary>Takes the fragment out; one kept for the back stack loses only its view.</summary>
        private void Remove(Fragment fragment, bool keep)
        {
            if (!Added.Remove(fragment))
                return;
            fragment.DestroyView();
            if (!keep)
                fragment.Detach();
        }

        private void Pop()
        {
            if (_backStack.Count == 0)
                return;
            var transaction = _backStack[_backStack.Count - 1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
            {
                if (op.Kind != "remove")
                    Remove(op.Fragment, false);
                if (op.Kind == "remove")
                    Add(op.Fragment, op.Fragment.ContainerId, null);
                foreach (var fragment in op.Removed)
                    Add(fragment, op.ContainerId, null);
            }
        }

        /// <summary>A dismissed dialog fragment: pops the entry that added it, or removes it.</summary>
        internal void RemoveLater(Fragment fragment) => Phone.Current.Looper.Post(() =>
        {
            var index = _backStack.FindLastIndex(t => t.Ops.Any(o => o.Fragment == fragment && o.Kind == "add"));
            if (index < 0)
            {
                Remove(fragment, false);
                return;
            }
            while (_backStack.Count > index)
                Pop();
        });

        /// <summary>Pops the top back stack entry at once; false when the stack is empty.</summary>
        internal bool PopNow()
        {
            if (_backStack.Count == 0)
                return false;
            Pop();
            return true;
        }

        internal void DestroyAll()
        {
            foreach (var fragment in Enumerable.Reverse(Added).ToList())
                Remove(fragment, false);
            foreach (var fragment in _backStack.SelectMany(t => t.Ops).SelectMany(o => o.Removed.Append(o.Fragment)).Distinct().ToList())
            {
                fragment.DestroyView();
                fragment.Detach();
            }
            _backStack.Clear();
        }

        private sealed class Op
        {
            public string Kind;
            public int ContainerId;
            public Fragment Fragment;
            public string Tag;
            public List<Fragment> Removed = new List<Fragment>();
        }

        private sealed class Transaction : FragmentTransaction
        {
            private readonly FragmentManagerImpl _manager;
            private bool _committed;

            public Transaction(FragmentManagerImpl manager) { _manager = manager; }

            public List<Op> Ops { get; } = new List<Op>();
            public bool ToBackStack { get; private set; }

            private FragmentTransaction Do(string kind, int containerId, Fragment fragment, string tag)
            {
                Ops.Add(new Op { Kind = kind, ContainerId = containerId, Fragment = fragment, Tag = tag });
                return this;
            }

            public override FragmentTransaction Add(int containerViewId, Fragment fragment) => Do("add", containerViewId, fragment, null);
            public override FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Do("add", containerViewId, fragment, tag);
            public override FragmentTransaction Replace(int containerViewId, Fragment fragment) => Do("replace", containerViewId, fragment, null);
            public override FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Do("replace", containerViewId, fragment, tag);
            public override FragmentTransaction Remove(Fragment fragment) => Do("remove", 0, fragment, null);
            /// <summary>
            /// The animations are ignored and fragments change at once, where Android plays them.
            /// </summary>
            public override FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit) => this;
            /// <summary>
            /// The name is not kept; only the entry is marked for the back stack, where Android
            /// records the name with the entry.
            /// </summary>
            public override FragmentTransaction AddToBackStack(string name)
            {
                ToBackStack = true;
                return this;
            }

            public override int Commit()
            {
                if (_committed)
                    throw new InvalidOperationException("commit already called");
                _committed = true;
                Phone.Current.Looper.Post(() => _manager.Execute(this));
                return ToBackStack ? _manager._backStack.Count : -1;
            }
        }
    }

    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        /// <summary>
        /// Does nothing: no permission prompt is shown and no result callback follows, unlike
        /// Android, which asks the user and then reports to the activity.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) { }
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private string _title;
            private string _text;

            public Builder(Android.Content.Context context) { }
            public virtual Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }
            public virtual Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }
            /// <summary>
            /// The small icon, content intent and auto-cancel flag are dropped; the built
            /// notification keeps only the title and text.
            /// </summary>
            public virtual Builder SetSmallIcon(int icon) => this;
            public virtual Builder SetContentIntent(Android.App.PendingIntent intent) => this;
            public virtual Builder SetAutoCancel(bool autoCancel) => this;
            public virtual Android.App.Notification Build() => new Android.App.Notification($"{_title}: {_text}");
        }
    }
}
