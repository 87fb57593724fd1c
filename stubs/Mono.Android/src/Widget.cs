// Stand-in for Xamarin.Android's Android.Widget: text, buttons, images, layouts, adapters and the adapter views that make their rows through them, popup menus and toasts.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android widget classes in memory: setting text, checks, images and adapters updates
    /// fields and raises the matching events, adapter views rebuild one child per item when an
    /// attached adapter reports a change, and popup menus and toasts record what was shown in
    /// static properties for the host to read instead of appearing on screen.
    /// </summary>
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
        Multiple = 2
    }

    public class TextView : View
    {
        public sealed class BufferType : Java.Lang.Object
        {
            BufferType() { }
            public static BufferType Normal { get; } = new BufferType();
            public static BufferType Spannable { get; } = new BufferType();
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId) { Handled = handled; ActionId = actionId; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }

        string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? "";
                TextFormatted = new Java.Lang.String(_text);
                // TextChanged fires here only when the text differs, whereas Android's TextView
                // notifies its text watchers on each setText, even when the text is the same.
                if (old != _text) TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
            }
        }

        public Java.Lang.ICharSequence TextFormatted { get; private set; }
        public string Hint { get; set; }
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public float TextSize { get; set; } = 14;
        public GravityFlags Gravity { get; set; }
        public InputTypes InputType { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The buffer type is ignored in this stub, unlike Android, which stores a spannable copy
        /// of the text when BufferType.Spannable is passed.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;

        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString();
            TextFormatted = text;
        }

        public void SetTextColor(Color color) => CurrentTextColor = color;
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool _checked;
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Checked
        {
            get => _checked;
            set { if (_checked != value) { _checked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); } }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType() { }
            public static ScaleType CenterCrop { get; } = new ScaleType();
            public static ScaleType FitCenter { get; } = new ScaleType();
        }

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Drawable Drawable { get; private set; }
        /// <summary>Stand-in: the drawable resource set with SetImageResource, or 0.</summary>
        public int ImageResource { get; private set; }

        public void SetImageBitmap(Bitmap bm) => SetImageDrawable(bm == null ? null : new BitmapDrawable(bm));
        public void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageResource = 0; }
        public void SetImageResource(int resId) { Drawable = null; ImageResource = resId; }
        /// <summary>
        /// Does nothing in this stub, unlike Android's ImageView, which scales its drawable
        /// according to the chosen scale type.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }

        /// <summary>Draws the image's bitmap layers stretched over the view.</summary>
        protected override void OnDraw(Canvas canvas)
        {
            // Only BitmapDrawable layers are drawn, each stretched to the view's size with no
            // scale type applied, whereas Android's ImageView draws any drawable through its
            // scaling matrix.
            var layers = Drawable is LayerDrawable layer ? Enumerable.Range(0, layer.NumberOfLayers).Select(layer.GetDrawable) : new[] { Drawable };
            foreach (var bitmap in layers.OfType<BitmapDrawable>().Where(d => d.IsVisible && d.Bitmap != null).Select(d => d.Bitmap))
                canvas.DrawBitmap(bitmap, null, new RectF(0, 0, Width > 0 ? Width : bitmap.Width, Height > 0 ? Height : bitmap.Height), null);
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Progress is not clamped in this stub, unlike Android's ProgressBar, which keeps it
        /// within its range up to Max.
        /// </summary>
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }

        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }

        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);
    }

    public class GridLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
        }

        public GridLayout(Context context) : base(context) { }
        public GridLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ColumnCount { get; set; }
        public int RowCount { get; set; }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent));
        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p as LayoutParams ?? new LayoutParams(p);
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        /// <summary>
        /// Year, month and day start at zero in this stub, while Android's DatePicker starts at the
        /// current date.
        /// </summary>
        public int Year { get; private set; }
        /// <summary>From 0, as in Java.</summary>
        public int Month { get; private set; }
        public int DayOfMonth { get; private set; }
        public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        /// <summary>
        /// Hour and minute start at zero in this stub, while Android's TimePicker starts at the
        /// current time.
        /// </summary>
        public int Hour { get; set; }
        public int Minute { get; set; }
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();

        protected BaseAdapter() { }

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => _observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToList()) o.OnChanged(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => this[position] as Java.Lang.Object;
    }

    /// <summary>Rows are text views showing each item's ToString().</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        readonly Context _context;
        readonly List<T> _items;

        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, (IList<T>)objects) { }
        /// <summary>
        /// The text view resource id is ignored and rows are plain TextViews, unlike Android's
        /// ArrayAdapter, which inflates that resource for each row.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { _context = context; _items = objects.ToList(); }

        public override int Count => _items.Count;
        public override T this[int position] => _items[position];
        public override Java.Lang.Object GetItem(int position) => _items[position]?.ToString();
        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView as TextView ?? new TextView(_context);
            view.Text = _items[position]?.ToString();
            return view;
        }
    }

    /// <summary>Shows one row view per adapter item as its children, and makes them again when the adapter's data changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }

        sealed class Observer : DataSetObserver
        {
            readonly AdapterView _view;
            public Observer(AdapterView view) { _view = view; }
            public override void OnChanged() => _view.Refresh();
        }

        readonly Observer _observer;
        IAdapter _adapter;

        protected AdapterView(Context context) : base(context) { _observer = new Observer(this); }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { _observer = new Observer(this); }
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { _observer = new Observer(this); }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public int Count => _adapter?.Count ?? 0;

        internal IAdapter RawAdapter
        {
            get => _adapter;
            set
            {
                _adapter?.UnregisterDataSetObserver(_observer);
                _adapter = value;
                _adapter?.RegisterDataSetObserver(_observer);
                Refresh();
            }
        }

        /// <summary>What a tap on row <paramref name="position"/> does.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            var handler = ItemClick;
            if (handler == null) return false;
            handler(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            var handler = ItemLongClick;
            if (handler == null) return false;
            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>Makes the row views again from the adapter.</summary>
        protected virtual void Refresh()
        {
            RemoveAllViews();
            // Makes a view for each item and passes a null convertView, whereas Android's ListView
            // makes views only for visible rows and recycles old ones.
            for (var i = 0; _adapter != null && i < _adapter.Count; i++) AddView(_adapter.GetView(i, null, this));
        }
    }

    public class AbsListView : AdapterView
    {
        readonly HashSet<int> _checked = new HashSet<int>();

        public AbsListView(Context context) : base(context) { }
        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual IListAdapter Adapter { get => (IListAdapter)RawAdapter; set => RawAdapter = value; }
        public ChoiceMode ChoiceMode { get; set; }
        public bool IsItemChecked(int position) => _checked.Contains(position);

        public void SetItemChecked(int position, bool value)
        {
            // Positions are recorded even when ChoiceMode is None, unlike Android's AbsListView,
            // which ignores SetItemChecked in that mode.
            if (ChoiceMode == ChoiceMode.Single && value) _checked.Clear();
            if (value) _checked.Add(position); else _checked.Remove(position);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public interface IExpandableListAdapter
    {
        int GroupCount { get; }
        int GetChildrenCount(int groupPosition);
        View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        void RegisterDataSetObserver(DataSetObserver observer);
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object, IExpandableListAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();
        public abstract int GroupCount { get; }
        public abstract int GetChildrenCount(int groupPosition);
        public abstract Java.Lang.Object GetGroup(int groupPosition);
        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);
        public abstract long GetGroupId(int groupPosition);
        public abstract long GetChildId(int groupPosition, int childPosition);
        public abstract bool HasStableIds { get; }
        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);
        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);
        public abstract bool IsChildSelectable(int groupPosition, int childPosition);
        public virtual void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToList()) o.OnChanged(); }
    }

    /// <summary>Rows are each group's view followed, when the group is expanded, by its children's views; tapping a group row toggles it.</summary>
    public class ExpandableListView : ListView
    {
        sealed class Observer : DataSetObserver
        {
            readonly ExpandableListView _view;
            public Observer(ExpandableListView view) { _view = view; }
            public override void OnChanged() => _view.Refresh();
        }

        readonly HashSet<int> _expanded = new HashSet<int>();
        readonly List<(int Group, int Child)> _rows = new List<(int, int)>();
        IExpandableListAdapter _expandableAdapter;

        public ExpandableListView(Context context) : base(context) { }
        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            _expandableAdapter = adapter;
            adapter?.RegisterDataSetObserver(new Observer(this));
            Refresh();
        }

        public bool IsGroupExpanded(int groupPosition) => _expanded.Contains(groupPosition);
        public bool ExpandGroup(int groupPosition) { var added = _expanded.Add(groupPosition); Refresh(); return added; }
        public bool CollapseGroup(int groupPosition) { var removed = _expanded.Remove(groupPosition); Refresh(); return removed; }

        public override bool PerformItemClick(View view, int position, long id)
        {
            if (_expandableAdapter == null || position < 0 || position >= _rows.Count) return base.PerformItemClick(view, position, id);
            var row = _rows[position];
            if (row.Child >= 0) return base.PerformItemClick(view, position, id);
            if (IsGroupExpanded(row.Group)) CollapseGroup(row.Group); else ExpandGroup(row.Group);
            return true;
        }

        protected override void Refresh()
        {
            if (_expandableAdapter == null) { base.Refresh(); return; }
            RemoveAllViews();
            _rows.Clear();
            for (var g = 0; g < _expandableAdapter.GroupCount; g++)
            {
                var expanded = _expanded.Contains(g);
                _rows.Add((g, -1));
                AddView(_expandableAdapter.GetGroupView(g, expanded, null, this));
                if (!expanded) continue;
                var children = _expandableAdapter.GetChildrenCount(g);
                for (var c = 0; c < children; c++)
                {
                    _rows.Add((g, c));
                    AddView(_expandableAdapter.GetChildView(g, c, c == children - 1, null, this));
                }
            }
        }
    }

    /// <summary>An edit field with suggestions from its adapter; SetListSelection and PerformCompletion choose one.</summary>
    public class AutoCompleteTextView : EditText
    {
        int _selection = -1;

        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public IListAdapter Adapter { get; set; }
        public bool IsPopupShowing { get; private set; }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public void ShowDropDown() => IsPopupShowing = true;
        public void DismissDropDown() => IsPopupShowing = false;
        public void SetListSelection(int position) => _selection = position;

        public void PerformCompletion()
        {
            if (Adapter == null || _selection < 0 || _selection >= Adapter.Count) return;
            Text = Adapter.GetItem(_selection)?.ToString();
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, null, _selection, Adapter.GetItemId(_selection)));
            DismissDropDown();
        }
    }

    /// <summary>A menu shown next to a view; the host reads <see cref="Showing"/> and chooses an item with Menu.Perform.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        readonly Context _context;
        readonly StandInMenu _menu;

        public PopupMenu(Context context, View anchor)
        {
            _context = context;
            Anchor = anchor;
            _menu = new StandInMenu(context)
            {
                Callback = item =>
                {
                    var args = new MenuItemClickEventArgs(true, item);
                    MenuItemClick?.Invoke(this, args);
                    return MenuItemClick != null && args.Handled;
                }
            };
        }

        /// <summary>Stand-in: the popup menu on screen, or null.</summary>
        public static PopupMenu Showing { get; private set; }

        public View Anchor { get; }
        public IMenu Menu => _menu;
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public void Inflate(int menuRes) => new MenuInflater(_context).Inflate(menuRes, _menu);
        public void Show() => Showing = this;

        public void Dismiss()
        {
            if (Showing == this) Showing = null;
        }

        /// <summary>Stand-in: taps item <paramref name="index"/> and closes the popup.</summary>
        public bool Perform(int index)
        {
            Dismiss();
            return _menu.Perform(_menu.GetItem(index));
        }
    }

    /// <summary>Shown toasts are kept in <see cref="Shown"/> for the host to print.</summary>
    public class Toast : Java.Lang.Object
    {
        static readonly List<string> ShownTexts = new List<string>();

        Toast(string text) { Text = text; }

        /// <summary>Stand-in: the text of every toast shown, oldest first.</summary>
        public static IReadOnlyList<string> Shown { get { lock (ShownTexts) return ShownTexts.ToArray(); } }

        public string Text { get; }

        /// <summary>
        /// The context and duration are ignored, and Show only appends the text to Shown, whereas
        /// Android displays the toast on screen for the given length.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            lock (ShownTexts) ShownTexts.Add(Text);
        }
    }
}
