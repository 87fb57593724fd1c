// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Binding.Droid.Views): bindable adapters, list item views, MvxListView,
// MvxLinearLayout, MvxAutoCompleteTextView with its filtering adapter, and MvxImageView.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Plugins.File;

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    public interface IMvxAdapter : IListAdapter
    {
        IEnumerable ItemsSource { get; set; }
        int ItemTemplateId { get; set; }
        object GetRawItem(int position);
    }

    public interface IMvxAdapterWithChangedEvent : IMvxAdapter
    {
        event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
    }

    /// <summary>Wraps a .NET object for the places where Android wants a Java object.</summary>
    public class MvxJavaContainer : Java.Lang.Object
    {
        public MvxJavaContainer(object value) { Object = value; }
        public object Object { get; }
        public override string ToString() => Object?.ToString();
    }

    /// <summary>Items from ItemsSource, each shown as an MvxListItemView inflated from ItemTemplateId and bound to the item.</summary>
    public class MvxAdapter : BaseAdapter, IMvxAdapter
    {
        private IEnumerable _itemsSource;

        /// <summary>
        /// This stub gives the adapter a new binding context of its own, unlike MvvmCross, whose
        /// MvxAdapter(Context) takes the binding context of the layout currently being inflated.
        /// </summary>
        public MvxAdapter(Context context) : this(context, new MvxAndroidBindingContext(context))
        {
        }

        public MvxAdapter(Context context, IMvxAndroidBindingContext bindingContext)
        {
            Context = context;
            BindingContext = bindingContext;
        }

        protected Context Context { get; }
        protected IMvxAndroidBindingContext BindingContext { get; }
        public int ItemTemplateId { get; set; }

        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                if (ReferenceEquals(_itemsSource, value))
                    return;
                if (_itemsSource is INotifyCollectionChanged oldCollection)
                    oldCollection.CollectionChanged -= OnItemsSourceCollectionChanged;
                _itemsSource = value;
                if (_itemsSource is INotifyCollectionChanged newCollection)
                    newCollection.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged(e);

        public virtual void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e) => NotifyDataSetChanged();

        public override int Count => _itemsSource == null ? 0 : _itemsSource is ICollection c ? c.Count : _itemsSource.Cast<object>().Count();

        public virtual object GetRawItem(int position)
        {
            if (_itemsSource is IList list)
                return position >= 0 && position < list.Count ? list[position] : null;
            return _itemsSource?.Cast<object>().ElementAtOrDefault(position);
        }

        public override Java.Lang.Object GetItem(int position) => new MvxJavaContainer(GetRawItem(position));

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
            => GetBindableView(convertView, GetRawItem(position), ItemTemplateId);

        /// <summary>Reuses convertView when it shows the same template (only its data context changes).</summary>
        protected virtual View GetBindableView(View convertView, object dataContext, int templateId)
        {
            if (convertView is MvxListItemView existing && existing.TemplateId == templateId)
            {
                existing.DataContext = dataContext;
                return existing;
            }
            return new MvxListItemView(Context, BindingContext.LayoutInflater, dataContext, templateId);
        }
    }

    public class MvxAdapterWithChangedEvent : MvxAdapter, IMvxAdapterWithChangedEvent
    {
        public MvxAdapterWithChangedEvent(Context context) : base(context)
        {
        }

        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;

        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged(e);
            DataSetChanged?.Invoke(this, e);
        }
    }

    /// <summary>A frame holding one template inflated with its own binding context, whose data context is the list item.</summary>
    public class MvxListItemView : FrameLayout, IMvxBindingContextOwner
    {
        public MvxListItemView(Context context, LayoutInflater layoutInflater, object dataContext, int templateId) : base(context)
        {
            TemplateId = templateId;
            var bindingContext = new MvxAndroidBindingContext(context, layoutInflater) { DataContext = dataContext };
            BindingContext = bindingContext;
            Content = bindingContext.BindingInflate(templateId, this) == this && ChildCount > 0 ? GetChildAt(0) : null;
        }

        public IMvxBindingContext BindingContext { get; set; }
        public int TemplateId { get; }
        public View Content { get; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }
    }

    /// <summary>A ListView over an MvxAdapter: ItemsSource, `local:MvxItemTemplate` and the ItemClick/ItemLongClick commands.</summary>
    public class MvxListView : ListView
    {
        public MvxListView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapter(context))
        {
        }

        public MvxListView(Context context, IAttributeSet attrs, IMvxAdapter adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(attrs);
            Adapter = adapter;
            base.ItemClick += (s, e) => ExecuteCommandOnItem(ItemClick, e.Position);
            base.ItemLongClick += (s, e) => ExecuteCommandOnItem(ItemLongClick, e.Position);
        }

        /// <summary>Ends the bindings of the old rows before the rows are made again.</summary>
        protected override void Refresh()
        {
            for (var i = 0; i < ChildCount; i++)
                (GetChildAt(i) as IMvxBindingContextOwner)?.BindingContext.ClearAllBindings();
            base.Refresh();
        }

        public new IMvxAdapter Adapter
        {
            get => base.Adapter as IMvxAdapter;
            set
            {
                var existing = Adapter;
                if (existing == value)
                    return;
                if (existing != null && value != null)
                {
                    value.ItemsSource = existing.ItemsSource;
                    value.ItemTemplateId = existing.ItemTemplateId;
                }
                base.Adapter = value;
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public new ICommand ItemClick { get; set; }
        public new ICommand ItemLongClick { get; set; }

        protected virtual void ExecuteCommandOnItem(ICommand command, int position)
        {
            var item = Adapter.GetRawItem(position);
            if (command != null && item != null && command.CanExecute(item))
                command.Execute(item);
        }
    }

    /// <summary>A LinearLayout whose children are the adapter's views, rebuilt whenever the items change.</summary>
    public class MvxLinearLayout : LinearLayout
    {
        private IMvxAdapterWithChangedEvent _adapter;

        public MvxLinearLayout(Context context, IAttributeSet attrs) : this(context, attrs, new MvxAdapterWithChangedEvent(context))
        {
        }

        public MvxLinearLayout(Context context, IAttributeSet attrs, IMvxAdapterWithChangedEvent adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(attrs);
            Adapter = adapter;
        }

        public IMvxAdapterWithChangedEvent Adapter
        {
            get => _adapter;
            set
            {
                var existing = _adapter;
                if (existing == value)
                    return;
                if (existing != null)
                {
                    existing.DataSetChanged -= OnDataSetChanged;
                    if (value != null)
                    {
                        value.ItemsSource = existing.ItemsSource;
                        value.ItemTemplateId = existing.ItemTemplateId;
                    }
                }
                _adapter = value;
                if (_adapter != null)
                    _adapter.DataSetChanged += OnDataSetChanged;
                Refill();
            }
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        private void OnDataSetChanged(object sender, NotifyCollectionChangedEventArgs e) => Refill();

        private void Refill()
        {
            for (var i = ChildCount - 1; i >= 0; i--)
                (GetChildAt(i) as IMvxBindingContextOwner)?.BindingContext.ClearAllBindings();
            RemoveAllViews();
            if (_adapter == null)
                return;
            for (var i = 0; i < _adapter.Count; i++)
                AddView(_adapter.GetView(i, null, this));
        }
    }

    /// <summary>Holds the suggestions (ItemsSource) and the text typed so far (PartialText) for MvxAutoCompleteTextView.</summary>
    public class MvxFilteringAdapter : MvxAdapter
    {
        private string _partialText;

        public MvxFilteringAdapter(Context context) : base(context)
        {
        }

        public string PartialText
        {
            get => _partialText;
            set
            {
                if (_partialText == value)
                    return;
                _partialText = value;
                PartialTextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler PartialTextChanged;
    }

    /// <summary>
    /// A text box with suggestions: the typed text goes to PartialText (the view model filters ItemsSource from it)
    /// and choosing suggestion n (OnItemClick) sets SelectedObject.
    /// </summary>
    public class MvxAutoCompleteTextView : AutoCompleteTextView
    {
        private object _selectedObject;

        public MvxAutoCompleteTextView(Context context, IAttributeSet attrs) : this(context, attrs, new MvxFilteringAdapter(context))
        {
        }

        public MvxAutoCompleteTextView(Context context, IAttributeSet attrs, MvxFilteringAdapter adapter) : base(context, attrs)
        {
            adapter.ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(attrs);
            Adapter = adapter;
            adapter.PartialTextChanged += (s, e) => PartialTextChanged?.Invoke(this, EventArgs.Empty);
            TextChanged += (s, e) => adapter.PartialText = Text;
            ItemClick += (s, e) => OnItemClick(e.Position);
        }

        protected MvxAutoCompleteTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public new MvxFilteringAdapter Adapter
        {
            get => base.Adapter as MvxFilteringAdapter;
            set => base.Adapter = value;
        }

        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public string PartialText => Adapter.PartialText;
        public event EventHandler PartialTextChanged;

        public object SelectedObject
        {
            get => _selectedObject;
            protected set
            {
                _selectedObject = value;
                SelectedObjectChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler SelectedObjectChanged;

        protected virtual void OnItemClick(int position) => SelectedObject = Adapter.GetRawItem(position);
    }

    /// <summary>
    /// An ImageView showing ImageUrl: "res:name" is a drawable, anything else a file path or a key of the file store.
    /// </summary>
    public class MvxImageView : ImageView
    {
        private string _imageUrl;

        public MvxImageView(Context context) : base(context)
        {
        }

        public MvxImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set
            {
                _imageUrl = value;
                if (string.IsNullOrEmpty(value))
                {
                    SetImageBitmap(null);
                    return;
                }
                if (value.StartsWith("res:"))
                {
                    SetImageResource(Resources.GetIdentifier(value.Substring(4), "drawable", null));
                    return;
                }
                var path = value;
                // A web address that is neither a file nor a file-store key gives no image in this
                // stub, which decodes the file at once on the calling thread, unlike MvvmCross,
                // whose MvxImageView loads ImageUrl asynchronously through its image helper and
                // fetches web addresses with the DownloadCache plugin.
                if (!File.Exists(path) && Mvx.TryResolve<IMvxFileStore>(out var fileStore))
                    path = fileStore.NativePath(value);
                SetImageBitmap(File.Exists(path) ? BitmapFactory.DecodeFile(path) : null);
            }
        }
    }
}
