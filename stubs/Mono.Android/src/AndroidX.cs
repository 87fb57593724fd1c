// Stand-in for the AndroidX bindings 003 calls: fragments with their life cycle under a FragmentManager whose transactions put their views into container views, fragment activities, ViewPager with pager adapters, permissions, FileProvider and gesture detection.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int Initial = 0, Created = 1, Started = 2, Resumed = 3;
        internal int State;
        internal FragmentManager Manager;
        internal int ContainerId;
        internal bool FromLayout;
        internal ViewGroup Container;
        FragmentManager _children;

        public Fragment() { }
        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FragmentActivity Activity { get; private set; }
        public Context Context => Activity;
        public View View { get; private set; }
        public int Id => ContainerId;
        public string Tag { get; internal set; }
        /// <summary>
        /// Only stored: this stub never re-creates activities, so retaining has no effect, unlike
        /// Android, which keeps such a fragment across configuration changes.
        /// </summary>
        public bool RetainInstance { get; set; }
        public bool IsAdded => Manager != null;
        /// <summary>
        /// When the fragment is not attached, this stub falls back to the system resources;
        /// AndroidX's Fragment.Resources throws IllegalStateException there.
        /// </summary>
        public Resources Resources => Activity?.Resources ?? Resources.System;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);
        public FragmentManager ChildFragmentManager => _children ??= new FragmentManager(null, this, State);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }

        public void StartActivity(Intent intent) => Activity.StartActivity(intent);

        internal virtual void AfterCreateView() { }
        internal virtual void AfterStart() { }
        internal virtual void BeforeDestroy() { }

        /// <summary>Steps the fragment up or down its life cycle to the given state.</summary>
        internal void MoveTo(int target)
        {
            // Every callback gets a null Bundle: this stub saves and restores no instance state,
            // unlike Android, which passes saved state on re-creation.
            while (State < target)
            {
                if (State == Initial)
                {
                    Activity = Manager.HostActivity;
                    OnAttach(Activity);
                    OnCreate(null);
                    Container = ContainerId != 0 && !FromLayout ? Manager.FindContainer(ContainerId) : null;
                    View = OnCreateView(LayoutInflater.From(Activity), Container, null);
                    if (View != null && Container != null) Container.AddView(View);
                    if (View != null) OnViewCreated(View, null);
                    OnActivityCreated(null);
                    State = Created;
                    AfterCreateView();
                }
                else if (State == Created)
                {
                    OnStart();
                    State = Started;
                    AfterStart();
                }
                else
                {
                    OnResume();
                    State = Resumed;
                }
                _children?.Dispatch(State);
            }
            while (State > target)
            {
                _children?.Dispatch(State - 1);
                if (State == Resumed)
                {
                    OnPause();
                    State = Started;
                }
                else if (State == Started)
                {
                    OnStop();
                    State = Created;
                }
                else
                {
                    BeforeDestroy();
                    OnDestroyView();
                    (View?.Parent as ViewGroup)?.RemoveView(View);
                    View = null;
                    OnDestroy();
                    OnDetach();
                    Activity = null;
                    State = Initial;
                }
            }
        }
    }

    /// <summary>Shows the dialog from OnCreateDialog while the fragment is started; dismissing the dialog removes the fragment.</summary>
    public class DialogFragment : Fragment
    {
        public DialogFragment() { }

        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public void Dismiss()
        {
            Dialog?.Dismiss();
            if (IsAdded) Manager.BeginTransaction().Remove(this).Commit();
        }

        internal override void AfterCreateView()
        {
            if (!ShowsDialog) return;
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            if (View != null && Dialog.Window.DecorView == null) Dialog.SetContentView(View);
            Dialog.DismissEvent += (sender, args) => { if (IsAdded) Manager.BeginTransaction().Remove(this).Commit(); };
        }

        internal override void AfterStart() => Dialog?.Show();

        internal override void BeforeDestroy()
        {
            var dialog = Dialog;
            Dialog = null;
            dialog?.Dismiss();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        internal readonly List<(Fragment Fragment, int ContainerId, string Tag, bool Add)> Ops = new List<(Fragment, int, string, bool)>();
        /// <summary>
        /// There is no AddToBackStack here, so this stays false, transactions never enter the back
        /// stack and BackStackEntryCount stays 0, unlike AndroidX.
        /// </summary>
        bool _toBackStack;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(Fragment fragment, string tag) => Add(0, fragment, tag);

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            Ops.Add((fragment, containerViewId, tag, true));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment, null);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            foreach (var old in _manager.Added.Where(f => f.ContainerId == containerViewId && containerViewId != 0)) Remove(old);
            return Add(containerViewId, fragment, tag);
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            Ops.Add((fragment, fragment.ContainerId, fragment.Tag, false));
            return this;
        }

        /// <summary>Carried out at once (Android does it on the next loop turn).</summary>
        public int Commit()
        {
            _manager.Execute(this, _toBackStack);
            // This stub always returns 0; AndroidX returns the back stack entry id, or a negative
            // number when the transaction was not added to the back stack.
            return 0;
        }
    }

    /// <summary>Keeps the added fragments at the state of their host (activity or parent fragment) and runs transactions and the back stack.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity _activity;
        readonly Fragment _parent;
        internal readonly List<Fragment> Added = new List<Fragment>();
        readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        int _state;

        internal FragmentManager(FragmentActivity activity, Fragment parent, int state = 0)
        {
            _activity = activity;
            _parent = parent;
            _state = state;
        }

        internal FragmentActivity HostActivity => _activity ?? _parent?.Activity;

        public IList<Fragment> Fragments => Added.ToList();
        public int BackStackEntryCount => _backStack.Count;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentById(int id) => Added.LastOrDefault(f => f.ContainerId == id);
        public Fragment FindFragmentByTag(string tag) => Added.LastOrDefault(f => f.Tag == tag);

        /// <summary>
        /// Runs at once here; AndroidX pops asynchronously on the next loop turn unless
        /// PopBackStackImmediate is used.
        /// </summary>
        public void PopBackStack()
        {
            if (_backStack.Count == 0) return;
            var transaction = _backStack[^1];
            _backStack.RemoveAt(_backStack.Count - 1);
            foreach (var op in Enumerable.Reverse(transaction.Ops))
                if (op.Add) Detach(op.Fragment); else Attach(op.Fragment, op.ContainerId, op.Tag);
        }

        /// <summary>
        /// Stand-in for the &lt;fragment&gt; tag of a layout file: adds the fragment under the tag's id (for FindFragmentById), creates
        /// its view now and returns it for the inflater to put where the tag was.
        /// </summary>
        public View AddFromLayout(Fragment fragment, int id, string tag)
        {
            fragment.FromLayout = true;
            Attach(fragment, id, tag);
            if (fragment.State == Fragment.Initial) fragment.MoveTo(Fragment.Created);
            return fragment.View;
        }

        internal void Execute(FragmentTransaction transaction, bool toBackStack)
        {
            foreach (var op in transaction.Ops)
                if (op.Add) Attach(op.Fragment, op.ContainerId, op.Tag); else Detach(op.Fragment);
            if (toBackStack) _backStack.Add(transaction);
        }

        internal void Dispatch(int state)
        {
            _state = state;
            foreach (var fragment in Added.ToList()) fragment.MoveTo(state);
        }

        internal ViewGroup FindContainer(int id) =>
            (_parent != null ? _parent.View?.FindViewById(id) : _activity?.FindViewById(id)) as ViewGroup
            ?? throw new Java.Lang.RuntimeException($"No view found for id 0x{id:x} for fragment");

        void Attach(Fragment fragment, int containerId, string tag)
        {
            fragment.Manager = this;
            fragment.ContainerId = containerId;
            fragment.Tag = tag;
            // Adding a fragment that is already added puts it in the list twice here; AndroidX
            // throws IllegalStateException instead.
            Added.Add(fragment);
            fragment.MoveTo(_state);
        }

        void Detach(Fragment fragment)
        {
            if (!Added.Remove(fragment)) return;
            fragment.MoveTo(Fragment.Initial);
            fragment.Manager = null;
        }
    }

    /// <summary>Its fragments follow its life cycle; Back pops the fragment back stack first.</summary>
    public class FragmentActivity : Android.App.Activity
    {
        public FragmentActivity() { SupportFragmentManager = new FragmentManager(this, null); }

        public FragmentManager SupportFragmentManager { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.Dispatch(Fragment.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.Dispatch(Fragment.Started);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            OnResumeFragments();
        }

        protected virtual void OnResumeFragments() => SupportFragmentManager.Dispatch(Fragment.Resumed);

        protected override void OnPause()
        {
            SupportFragmentManager.Dispatch(Fragment.Started);
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.Dispatch(Fragment.Created);
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.Dispatch(Fragment.Initial);
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.BackStackEntryCount > 0) SupportFragmentManager.PopBackStack();
            else base.OnBackPressed();
        }
    }

    /// <summary>Each page is the fragment GetItem gives, added to the pager with a "android:switcher:pager:position" tag.</summary>
    public abstract class FragmentPagerAdapter : AndroidX.ViewPager.Widget.PagerAdapter
    {
        readonly FragmentManager _manager;

        protected FragmentPagerAdapter(FragmentManager fm) { _manager = fm; }

        public abstract Fragment GetItem(int position);
        public virtual long GetItemId(int position) => position;

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var tag = $"android:switcher:{container.Id}:{GetItemId(position)}";
            var fragment = _manager.FindFragmentByTag(tag);
            if (fragment != null) return fragment;
            fragment = GetItem(position);
            _manager.BeginTransaction().Add(container.Id, fragment, tag).Commit();
            return fragment;
        }

        /// <summary>
        /// Removes the fragment, so revisiting the page calls GetItem for a new one; AndroidX's
        /// FragmentPagerAdapter only detaches it, keeping the instance and its state in the
        /// manager, and commits all changes together in FinishUpdate.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
            _manager.BeginTransaction().Remove((Fragment)@object).Commit();

        public override bool IsViewFromObject(View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
    }
}

namespace AndroidX.ViewPager.Widget
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1;
        public const int PositionNone = -2;
        /// <summary>
        /// There is no NotifyDataSetChanged here, so registered observers are never called and a
        /// ViewPager does not refresh when the data change, unlike AndroidX.
        /// </summary>
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        protected PagerAdapter() { }

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(View view, Java.Lang.Object @object);

        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => InstantiateItem((View)container, position);
        /// <summary>
        /// AndroidX throws UnsupportedOperationException here, not NotSupportedException.
        /// </summary>
        public virtual Java.Lang.Object InstantiateItem(View container, int position) => throw new NotSupportedException("Required method InstantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => DestroyItem((View)container, position, @object);
        public virtual void DestroyItem(View container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method DestroyItem was not overridden");
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) => SetPrimaryItem((View)container, position, @object);
        public virtual void SetPrimaryItem(View container, int position, Java.Lang.Object @object) { }
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

        public virtual void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => _observers.Remove(observer);
    }

    /// <summary>Keeps the current page and one page either side made through its adapter; SetCurrentItem turns pages.</summary>
    public class ViewPager : ViewGroup
    {
        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        sealed class Observer : DataSetObserver
        {
            readonly ViewPager _pager;
            public Observer(ViewPager pager) { _pager = pager; }
            public override void OnChanged() => _pager.DataSetChanged();
        }

        readonly SortedDictionary<int, Java.Lang.Object> _items = new SortedDictionary<int, Java.Lang.Object>();
        Observer _observer;
        PagerAdapter _adapter;
        int _current;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        internal override bool WrapsImages => false;

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.UnregisterDataSetObserver(_observer);
                    _adapter.StartUpdate(this);
                    foreach (var item in _items.ToList()) _adapter.DestroyItem(this, item.Key, item.Value);
                    _adapter.FinishUpdate(this);
                    _items.Clear();
                }
                _adapter = value;
                _current = 0;
                if (value == null) return;
                value.RegisterDataSetObserver(_observer ??= new Observer(this));
                Populate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, false);
        }

        /// <summary>
        /// smoothScroll is ignored: pages switch without animation, where AndroidX scrolls to the
        /// page.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0) return;
            item = Math.Clamp(item, 0, _adapter.Count - 1);
            var changed = item != _current;
            _current = item;
            Populate();
            if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        /// <summary>
        /// This stub never calls it; AndroidX's ViewPager calls it before taking a horizontal drag
        /// and by default lets scrollable children take the drag.
        /// </summary>
        protected virtual bool CanScroll(View v, bool checkV, int dx, int x, int y) => false;

        float _downX;

        /// <summary>A swipe across a quarter of the pager's width turns to the next page (leftwards) or the previous one.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
                _downX = e.GetX();
            else if (e.Action == MotionEventActions.Up && Math.Abs(e.GetX() - _downX) > Width / 4f)
                SetCurrentItem(_current + (e.GetX() < _downX ? 1 : -1), true);
            return true;
        }

        void DataSetChanged()
        {
            _adapter.StartUpdate(this);
            foreach (var item in _items.ToList().Where(i => i.Key >= _adapter.Count || _adapter.GetItemPosition(i.Value) == PagerAdapter.PositionNone))
            {
                _adapter.DestroyItem(this, item.Key, item.Value);
                _items.Remove(item.Key);
            }
            _adapter.FinishUpdate(this);
            Populate();
        }

        /// <summary>
        /// This stub always keeps one page either side; AndroidX's ViewPager lets
        /// OffscreenPageLimit change that number.
        /// </summary>
        void Populate()
        {
            var count = _adapter.Count;
            _current = Math.Clamp(_current, 0, Math.Max(0, count - 1));
            _adapter.StartUpdate(this);
            foreach (var item in _items.ToList().Where(i => Math.Abs(i.Key - _current) > 1 || i.Key >= count))
            {
                _adapter.DestroyItem(this, item.Key, item.Value);
                _items.Remove(item.Key);
            }
            for (var position = Math.Max(0, _current - 1); position <= Math.Min(count - 1, _current + 1); position++)
                if (!_items.ContainsKey(position)) _items[position] = _adapter.InstantiateItem(this, position);
            if (_items.TryGetValue(_current, out var primary)) _adapter.SetPrimaryItem(this, _current, primary);
            _adapter.FinishUpdate(this);
        }
    }
}

namespace AndroidX.Core.App
{
    public class ActivityCompat : Java.Lang.Object
    {
        /// <summary>Asks <see cref="Application.PermissionHook"/> (or grants) and answers through OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            activity.RequestPermissions(permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>
        /// Answers only from this stub's Application.GrantedPermissions, where Android asks the
        /// system's permission state.
        /// </summary>
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Application.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://authority/root/absolute/path, which ContentResolver opens again.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/root{file.AbsolutePath}");
    }
}

namespace AndroidX.Core.View
{
    public class GestureDetectorCompat : Java.Lang.Object
    {
        readonly GestureDetector _detector;
        public GestureDetectorCompat(Context context, GestureDetector.IOnGestureListener listener) { _detector = new GestureDetector(context, listener); }
        public bool IsLongpressEnabled { get => _detector.IsLongpressEnabled; set => _detector.IsLongpressEnabled = value; }
        public bool OnTouchEvent(MotionEvent e) => _detector.OnTouchEvent(e);
    }
}
