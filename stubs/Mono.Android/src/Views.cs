// Stand-in for Xamarin.Android's Android.Views: a tree of view objects (ids, visibility, events, a plain layout pass), windows, layout and menu inflation, menus, touch events and gesture detectors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        Left = 3,
        Right = 5,
        Center = 17,
        Top = 48
    }

    [Flags]
    public enum ShowAsAction
    {
        Never = 0,
        IfRoom = 1,
        Always = 2,
        WithText = 4
    }

    [Flags]
    public enum SoftInput
    {
        StateVisible = 4
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 128
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerUp = 6
    }

    public interface IViewParent { }

    public class View : Java.Lang.Object
    {
        public class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom)
            {
                Left = left; Top = top; Right = right; Bottom = bottom; OldLeft = oldLeft; OldTop = oldTop; OldRight = oldRight; OldBottom = oldBottom;
            }
            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
            public int OldLeft { get; }
            public int OldTop { get; }
            public int OldRight { get; }
            public int OldBottom { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        /// <summary>
        /// One token is shared by every view, attached or not, while Android gives each window its
        /// own token and a detached view null.
        /// </summary>
        static readonly IBinder Token = new Android.OS.Binder();
        EventHandler _click;
        EventHandler<LongClickEventArgs> _longClick;
        ViewStates _visibility;
        ViewGroup.LayoutParams _layoutParams;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Resources Resources => Context?.Resources ?? Resources.System;
        public int Id { get; set; } = -1;
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public Drawable Background { get; set; }
        public IViewParent Parent { get; internal set; }
        public IBinder WindowToken => Token;
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public ViewStates Visibility
        {
            get => _visibility;
            set { if (_visibility != value) { _visibility = value; RequestLayout(); } }
        }

        public ViewGroup.LayoutParams LayoutParameters
        {
            get => _layoutParams;
            set { _layoutParams = value; RequestLayout(); }
        }

        public View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent) view = parent;
                return view;
            }
        }

        /// <summary>Stand-in: the window whose decor view this view is, when it is one.</summary>
        internal Window AttachedWindow { get; set; }

        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }

        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public virtual bool PerformClick()
        {
            var handler = _click;
            if (handler == null) return false;
            handler(this, EventArgs.Empty);
            return true;
        }

        public virtual bool PerformLongClick()
        {
            var handler = _longClick;
            if (handler == null) return false;
            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>Touch listeners first, then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler != null && Enabled)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>A clickable view is clicked when the finger lifts.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (Clickable && Enabled && e.Action == MotionEventActions.Up) PerformClick();
            return Clickable;
        }

        public View FindViewById(int id) => Find(id);
        public T FindViewById<T>(int id) where T : View => (T)Find(id);
        internal virtual View Find(int id) => Id == id ? this : null;

        /// <summary>
        /// Only visibility and Enabled are checked and focus does not move; Android also needs the
        /// view to be focusable and moves focus to it.
        /// </summary>
        public bool RequestFocus() => Visibility == ViewStates.Visible && Enabled;
        /// <summary>
        /// No redraw is scheduled, so OnDraw is never reached through it, while on Android it leads
        /// to a later OnDraw.
        /// </summary>
        public void Invalidate() { }
        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        /// <summary>
        /// The resource is not loaded and any background is cleared, where Android sets the
        /// drawable that the id names.
        /// </summary>
        public void SetBackgroundResource(int resid) => Background = null;

        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        /// <summary>The window went out of sight (its activity stopped) or came back.</summary>
        protected virtual void OnWindowVisibilityChanged(ViewStates visibility) { }
        internal virtual void DispatchWindowVisibilityChanged(ViewStates visibility) => OnWindowVisibilityChanged(visibility);

        public void Layout(int l, int t, int r, int b)
        {
            int ol = Left, ot = Top, or = Right, ob = Bottom, ow = Width, oh = Height;
            Left = l; Top = t; Right = r; Bottom = b;
            var changed = l != ol || t != ot || r != or || b != ob;
            if (Width != ow || Height != oh) OnSizeChanged(Width, Height, ow, oh);
            OnLayout(changed, l, t, r, b);
            if (changed) LayoutChange?.Invoke(this, new LayoutChangeEventArgs(l, t, r, b, ol, ot, or, ob));
        }

        /// <summary>Lays the window out again when this view is in one that is showing.</summary>
        public void RequestLayout() => RootView.AttachedWindow?.Layout();
    }

    public class ViewGroup : View, IViewParent
    {
        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) : this(source.Width, source.Height) { }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom;
            }
        }

        readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public int IndexOfChild(View child) => _children.IndexOf(child);

        public virtual void AddView(View child) => AddView(child, -1);

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            var p = child.LayoutParameters ?? GenerateDefaultLayoutParams();
            child.LayoutParameters = GenerateLayoutParams(p);
            _children.Insert(index < 0 || index > _children.Count ? _children.Count : index, child);
            child.Parent = this;
            RequestLayout();
        }

        public virtual void RemoveView(View view)
        {
            if (!_children.Remove(view)) return;
            view.Parent = null;
            RequestLayout();
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in _children) child.Parent = null;
            _children.Clear();
            RequestLayout();
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;

        /// <summary>Layout parameters from the layout_width and layout_height attributes of a layout file.</summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            const string android = "http://schemas.android.com/apk/res/android";
            // A missing layout_width or layout_height gives WrapContent here; Android throws a
            // runtime exception asking for the attribute.
            int Size(string name) => attrs?.GetAttributeValue(android, name) is string v ? (int)Resources.ParseDimension(v) : LayoutParams.WrapContent;
            return GenerateLayoutParams(new LayoutParams(Size("layout_width"), Size("layout_height")));
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        protected virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p;

        internal override void DispatchWindowVisibilityChanged(ViewStates visibility)
        {
            base.DispatchWindowVisibilityChanged(visibility);
            foreach (var child in _children.ToList()) child.DispatchWindowVisibilityChanged(visibility);
        }

        internal override View Find(int id)
        {
            if (Id == id) return this;
            foreach (var child in _children.ToList())
            {
                var found = child.Find(id);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Stand-in layout: each child gets its fixed size, its image's size when it is an image view that wraps its content, or else the size of this group.</summary>
        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (var child in _children.ToList().Where(c => c.Visibility != ViewStates.Gone))
            {
                var p = child.LayoutParameters;
                var image = (child as Android.Widget.ImageView)?.Drawable is BitmapDrawable { Bitmap: { } bitmap } && WrapsImages ? bitmap : null;
                child.Layout(0, 0, p != null && p.Width >= 0 ? p.Width : image != null && p?.Width == LayoutParams.WrapContent ? image.Width : Width,
                    p != null && p.Height >= 0 ? p.Height : image != null && p?.Height == LayoutParams.WrapContent ? image.Height : Height);
            }
        }

        /// <summary>False where the group sizes its children itself (a pager's pages fill it).</summary>
        internal virtual bool WrapsImages => true;
    }

    public class Window : Java.Lang.Object
    {
        static bool _layingOut, _again;
        View _decor;

        internal Window(Context context) { Context = context; }

        public Context Context { get; }
        internal bool Active { get; set; }
        internal int Width { get; set; } = ViewGroup.LayoutParams.MatchParent;
        internal int Height { get; set; } = ViewGroup.LayoutParams.MatchParent;
        public SoftInput SoftInputMode { get; private set; }

        public View DecorView
        {
            get => _decor;
            internal set
            {
                if (_decor != null) _decor.AttachedWindow = null;
                _decor = value;
                if (value != null) value.AttachedWindow = this;
                Layout();
            }
        }

        public void SetLayout(int width, int height)
        {
            Width = width;
            Height = height;
            Layout();
        }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        /// <summary>Stand-in: the window flags set (Attributes.Flags on a device).</summary>
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

        /// <summary>Lays the decor view out over the screen (or the size set with SetLayout); a layout asked for meanwhile runs after.</summary>
        internal void Layout()
        {
            if (!Active || _decor == null) return;
            lock (typeof(Window))
            {
                if (_layingOut) { _again = true; return; }
                _layingOut = true;
                try
                {
                    for (var pass = 0; pass < 3; pass++)
                    {
                        _again = false;
                        var screen = Resources.Screen;
                        _decor.Layout(0, 0, Width > 0 ? Width : screen.WidthPixels, Height > 0 ? Height : Height == ViewGroup.LayoutParams.WrapContent ? screen.HeightPixels / 2 : screen.HeightPixels);
                        if (!_again) break;
                    }
                }
                finally
                {
                    _layingOut = false;
                }
            }
        }
    }

    public class Display : Java.Lang.Object
    {
        public int Width => Resources.Screen.WidthPixels;
        public int Height => Resources.Screen.HeightPixels;
        public void GetMetrics(DisplayMetrics outMetrics) => outMetrics.CopyFrom(Resources.Screen);
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    internal sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>Builds view trees from layout resources through <see cref="InflateHook"/>, which the binding layer sets.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        /// <summary>
        /// Stand-in: builds the view tree of a layout resource (context, layout id, the parent it will go in or null) and returns
        /// its root, not yet attached; Inflate attaches it when asked to.
        /// </summary>
        public static Func<Context, int, ViewGroup, View> InflateHook { get; set; }

        protected LayoutInflater(Context context) { Context = context; }

        public Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var hook = InflateHook ?? throw new InvalidOperationException("LayoutInflater.InflateHook is not set: no layout can be inflated.");
            var view = hook(Context, resource, root);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
        View ActionView { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetIcon(int iconRes);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
    }

    /// <summary>Stand-in menu item; OnClick names the [Export] method from the menu file's android:onClick.</summary>
    public sealed class StandInMenuItem : Java.Lang.Object, IMenuItem
    {
        public StandInMenuItem(int groupId, int itemId, string title) { GroupId = groupId; ItemId = itemId; SetTitle(title); }
        public int ItemId { get; }
        public int GroupId { get; }
        public Java.Lang.ICharSequence TitleFormatted { get; private set; }
        public View ActionView { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public int IconResource { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }
        public string OnClick { get; set; }
        public IMenuItem SetTitle(string title) { TitleFormatted = new Java.Lang.String(title); return this; }
        public IMenuItem SetIcon(int iconRes) { IconResource = iconRes; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
        public override string ToString() => TitleFormatted?.ToString();
    }

    /// <summary>Stand-in menu; Perform chooses an item as a tap would.</summary>
    public sealed class StandInMenu : Java.Lang.Object, IMenu
    {
        readonly Context _context;
        readonly List<StandInMenuItem> _items = new List<StandInMenuItem>();
        public StandInMenu(Context context) { _context = context; }

        /// <summary>What a chosen item without android:onClick is handed to (the activity's OnMenuItemSelected, a popup's listener).</summary>
        public Func<IMenuItem, bool> Callback { get; set; }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new StandInMenuItem(groupId, itemId, title);
            _items.Add(item);
            return item;
        }

        public IMenuItem FindItem(int id) => _items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => _items[index];
        public int Size() => _items.Count;
        public void Clear() => _items.Clear();

        /// <summary>Chooses an item: its android:onClick method on the context when it has one, else the callback.</summary>
        public bool Perform(IMenuItem item)
        {
            if (!item.IsEnabled || !item.IsVisible) return false;
            if (item is StandInMenuItem { OnClick: not null } inflated)
            {
                var method = _context.GetType().GetMethod(inflated.OnClick, BindingFlags.Public | BindingFlags.Instance, null, new[] { typeof(IMenuItem) }, null)
                    ?? throw new InvalidOperationException($"Could not find method {inflated.OnClick}(MenuItem) in {_context.GetType().Name}");
                return method.Invoke(_context, new object[] { item }) as bool? ?? true;
            }
            return Callback?.Invoke(item) ?? false;
        }
    }

    /// <summary>Reads menu resources (item id, title, icon, showAsAction, onClick, actionLayout, visible, enabled).</summary>
    public class MenuInflater : Java.Lang.Object
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly Context _context;
        public MenuInflater(Context context) { _context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var file = Resources.GetResourceFile(menuRes) ?? throw new Resources.NotFoundException($"Menu resource #0x{menuRes:x} has no file");
            var order = 0;
            foreach (var element in XDocument.Load(file).Descendants("item"))
            {
                string Attr(string name) => (string)element.Attribute(AndroidNs + name);
                int Ref(string name, string type) => Attr(name) is string r && r.Contains('/') ? _context.Resources.GetIdentifier(r.Substring(r.IndexOf('/') + 1), type, null) : 0;
                var title = Attr("title") ?? "";
                // Here the title becomes the string's resource name, not its text, because no
                // string resource is looked up as Android would.
                if (title.StartsWith("@string/")) title = title.Substring(8);
                // Group ids are always 0 here, because group elements are skipped and their items
                // read as though ungrouped.
                var item = (StandInMenuItem)menu.Add(0, Ref("id", "id"), order++, title);
                item.OnClick = Attr("onClick");
                item.SetIcon(Ref("icon", "drawable"));
                item.SetVisible(Attr("visible") != "false");
                item.SetEnabled(Attr("enabled") != "false");
                var show = (Attr("showAsAction") ?? "").Split('|');
                item.SetShowAsAction((show.Contains("always") ? ShowAsAction.Always : show.Contains("ifRoom") ? ShowAsAction.IfRoom : ShowAsAction.Never)
                    | (show.Contains("withText") ? ShowAsAction.WithText : 0));
                var actionLayout = Ref("actionLayout", "layout");
                if (actionLayout != 0) item.SetActionView(LayoutInflater.From(_context).Inflate(actionLayout, null));
            }
        }
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float[] _x, _y;

        MotionEvent(long downTime, long eventTime, MotionEventActions action, float[] x, float[] y)
        {
            DownTime = downTime; EventTime = eventTime; Action = action; _x = x; _y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(downTime, eventTime, action, new[] { x }, new[] { y });

        public static MotionEvent Obtain(MotionEvent other) =>
            new MotionEvent(other.DownTime, other.EventTime, other.Action, (float[])other._x.Clone(), (float[])other._y.Clone());

        /// <summary>Events are not pooled here, so there is nothing to hand back.</summary>
        public void Recycle() { }

        public MotionEventActions Action { get; }
        public long DownTime { get; }
        public long EventTime { get; }
        public int PointerCount => _x.Length;
        /// <summary>
        /// Same as GetX here, because events carry one set of coordinates; on Android RawX is on
        /// the screen and GetX is relative to the view.
        /// </summary>
        public float RawX => _x[0];
        public float RawY => _y[0];
        public float GetX() => _x[0];
        public float GetY() => _y[0];
        public float GetX(int pointerIndex) => _x[pointerIndex];
        public float GetY(int pointerIndex) => _y[pointerIndex];
    }

    /// <summary>Finds taps, scrolls and flings in single-finger touch events.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            bool OnSingleTapUp(MotionEvent e);
        }

        /// <summary>
        /// Fixed values in raw pixels, not scaled for the screen density the way Android's
        /// ViewConfiguration values are.
        /// </summary>
        const float TouchSlop = 8, MinimumFlingVelocity = 50;
        readonly IOnGestureListener _listener;
        MotionEvent _down;
        float _lastX, _lastY;
        bool _scrolling;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

        /// <summary>
        /// Stored but has no effect: no long press is detected, and the listener has no OnLongPress
        /// or OnShowPress, both of which Android's listener has.
        /// </summary>
        public bool IsLongpressEnabled { get; set; } = true;

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _down = e;
                    _lastX = e.GetX();
                    _lastY = e.GetY();
                    _scrolling = false;
                    return _listener.OnDown(e);
                case MotionEventActions.Move when _down != null:
                    if (!_scrolling && Math.Abs(e.GetX() - _down.GetX()) + Math.Abs(e.GetY() - _down.GetY()) < TouchSlop) return false;
                    _scrolling = true;
                    var handled = _listener.OnScroll(_down, e, _lastX - e.GetX(), _lastY - e.GetY());
                    _lastX = e.GetX();
                    _lastY = e.GetY();
                    return handled;
                case MotionEventActions.Up when _down != null:
                    var down = _down;
                    _down = null;
                    if (!_scrolling) return _listener.OnSingleTapUp(e);
                    // Velocity is the average over the whole drag, from down to up, where Android
                    // measures the most recent movement with a VelocityTracker; for example, 300
                    // px in 500 ms gives 600 px/s.
                    var seconds = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
                    float vx = (e.GetX() - down.GetX()) / seconds, vy = (e.GetY() - down.GetY()) / seconds;
                    return Math.Abs(vx) + Math.Abs(vy) > MinimumFlingVelocity && _listener.OnFling(down, e, vx, vy);
                default:
                    return false;
            }
        }
    }

    /// <summary>Follows the distance between two fingers.</summary>
    public class ScaleGestureDetector : Java.Lang.Object
    {
        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        readonly IOnScaleGestureListener _listener;
        float _span;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { _listener = listener; }

        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public float ScaleFactor { get; private set; } = 1;
        public bool IsInProgress { get; private set; }

        public bool OnTouchEvent(MotionEvent e)
        {
            var ending = e.PointerCount < 2 || e.Action is MotionEventActions.Up or MotionEventActions.PointerUp or MotionEventActions.Cancel;
            if (ending)
            {
                if (IsInProgress) { IsInProgress = false; _listener.OnScaleEnd(this); }
                return true;
            }
            float dx = e.GetX(1) - e.GetX(0), dy = e.GetY(1) - e.GetY(0);
            var span = (float)Math.Sqrt(dx * dx + dy * dy);
            FocusX = (e.GetX(0) + e.GetX(1)) / 2;
            FocusY = (e.GetY(0) + e.GetY(1)) / 2;
            if (!IsInProgress)
            {
                _span = span;
                ScaleFactor = 1;
                IsInProgress = _listener.OnScaleBegin(this);
                return true;
            }
            ScaleFactor = _span > 0 ? span / _span : 1;
            if (_listener.OnScale(this)) _span = span;
            return true;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        None = 1,
        Go = 2,
        Next = 5,
        Done = 6
    }

    [Flags]
    public enum ShowFlags
    {
        Forced = 2
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0
    }

    /// <summary>Keeps only whether the soft keyboard would be up.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        public bool IsAcceptingText { get; private set; }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var wasShown = IsAcceptingText;
            IsAcceptingText = false;
            return wasShown;
        }

        /// <summary>
        /// The flags are ignored, and each call flips the state whether or not a text field has
        /// focus.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) => IsAcceptingText = !IsAcceptingText;
    }
}
