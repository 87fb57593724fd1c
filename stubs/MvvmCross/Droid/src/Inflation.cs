// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.Binding.Droid.BindingContext, .Binders): binding contexts and BindingInflate,
// which reads the layout XML named by a Resource.Layout id, builds the view tree and applies `local:MvxBind`.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BindingFlags = System.Reflection.BindingFlags;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Bindings.Target.Construction;
using Cirrious.MvvmCross.Binding.Droid.Binders;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Cirrious.MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
        void RegisterBinding(MvxFullBinding binding);
        void ClearAllBindings();
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    /// <summary>Holds the bindings made for one view (or list item); a new DataContext rebinds all of them.</summary>
    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<MvxFullBinding> _bindings = new List<MvxFullBinding>();
        private object _dataContext;

        public MvxBindingContext(object dataContext = null)
        {
            _dataContext = dataContext;
        }

        public event EventHandler DataContextChanged;

        public object DataContext
        {
            get => _dataContext;
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings.ToList())
                    binding.DataContext = value;
                DataContextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void RegisterBinding(MvxFullBinding binding)
        {
            _bindings.Add(binding);
            binding.DataContext = _dataContext;
        }

        public void ClearAllBindings()
        {
            foreach (var binding in _bindings)
                binding.Dispose();
            _bindings.Clear();
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        LayoutInflater LayoutInflater { get; }
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private LayoutInflater _layoutInflater;

        public MvxAndroidBindingContext(Context context, LayoutInflater layoutInflater = null, object dataContext = null) : base(dataContext)
        {
            Context = context;
            _layoutInflater = layoutInflater;
        }

        /// <summary>The context views are made with (a fragment's one is its activity, set when it inflates).</summary>
        public Context Context { get; set; }

        public LayoutInflater LayoutInflater => _layoutInflater ?? (Context == null ? null : _layoutInflater = LayoutInflater.From(Context));

        public View BindingInflate(int resourceId, ViewGroup viewGroup) => BindingInflate(resourceId, viewGroup, viewGroup != null);

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot)
            => MvxAndroidLayouts.Inflate(Context, resourceId, viewGroup, attachToRoot, this);
    }

    public static class MvxBindingContextOwnerExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
            => owner.BindingInflate(resourceId, viewGroup, viewGroup != null);

        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot)
        {
            var context = (IMvxAndroidBindingContext)owner.BindingContext;
            if (owner is Fragment fragment && context is MvxAndroidBindingContext androidContext && fragment.Activity != null)
                androidContext.Context = fragment.Activity;
            return context.BindingInflate(resourceId, viewGroup, attachToRoot);
        }
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Binders
{
    /// <summary>The attributes of one layout element, as the views' (Context, IAttributeSet) constructors see them.</summary>
    public class MvxAttributeSet : Java.Lang.Object, IAttributeSet
    {
        public MvxAttributeSet(XElement element) { Element = element; }

        public XElement Element { get; }

        /// <summary>The value of the attribute with that local name (any namespace, the android one first).</summary>
        public string GetValue(string localName)
            => (Element.Attribute(MvxAndroidLayouts.AndroidNs + localName) ?? Element.Attributes().FirstOrDefault(a => a.Name.LocalName == localName))?.Value;

        public string GetAttributeValue(string namespaceUri, string name) => Element.Attribute(XName.Get(name, namespaceUri ?? ""))?.Value;
    }

    public static class MvxAttributeHelpers
    {
        /// <summary>The layout id named by `local:MvxItemTemplate="@layout/x"` (0 when absent).</summary>
        public static int ReadListItemTemplateId(IAttributeSet attrs)
        {
            var value = (attrs as MvxAttributeSet)?.GetValue("MvxItemTemplate");
            return value == null ? 0 : MvxAndroidLayouts.ResolveReference(value);
        }
    }

    /// <summary>
    /// Turns layout files into view trees. Ids and files come from the Android stand-in's Resources (the app's generated
    /// Resource class and its Resources folder); it is also LayoutInflater's hook, so plain inflation builds the same trees.
    /// </summary>
    public static class MvxAndroidLayouts
    {
        public static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly object Lock = new object();
        private static readonly Dictionary<string, int> GeneratedIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>();
        private static readonly MvxTargetBindingFactoryRegistry DefaultTargetFactory = new MvxTargetBindingFactoryRegistry();

        static MvxAndroidLayouts()
        {
            InstallInflateHook();
        }

        /// <summary>Makes LayoutInflater (the plain, unbound inflation) build its trees here.</summary>
        public static void InstallInflateHook()
            => LayoutInflater.InflateHook ??= (context, layoutId, root) => Inflate(context, layoutId, root, false, null);

        /// <summary>Assemblies searched first for view classes named in layouts (then all loaded ones).</summary>
        public static IList<Assembly> ViewAssemblies { get; set; } = new List<Assembly>();

        /// <summary>Namespaces tried for unqualified element names, and abbreviations for the first part of a name.</summary>
        public static IList<string> ViewNamespaces { get; set; } = new List<string> { "Android.Views", "Android.Widget", "Android.Webkit", "Cirrious.MvvmCross.Binding.Droid.Views" };
        public static IDictionary<string, string> ViewNamespaceAbbreviations { get; } = new Dictionary<string, string> { { "Mvx", "Cirrious.MvvmCross.Binding.Droid.Views" } };

        /// <summary>"@layout/x", "@+id/x", "@id/x", "@android:id/x", "@drawable/x" to ids; unknown view ids get a new id of their own.</summary>
        public static int ResolveReference(string value)
        {
            if (string.IsNullOrEmpty(value) || value[0] != '@')
                return int.TryParse(value, out var number) ? number : 0;
            var slash = value.IndexOf('/');
            var type = value.Substring(1, slash - 1).TrimStart('+');
            var package = type.StartsWith("android:") ? "android" : null;
            type = type.Replace("android:", "");
            var name = value.Substring(slash + 1);
            var id = Resources.System.GetIdentifier(name, type, package);
            if (id != 0 || type != "id")
                return id;
            lock (Lock)
            {
                if (!GeneratedIds.TryGetValue(name, out id))
                    GeneratedIds[name] = id = 0x7e000001 + GeneratedIds.Count;
                return id;
            }
        }

        /// <summary>Inflates the layout; with a root and attachToRoot the views go into the root, which is returned.</summary>
        public static View Inflate(Context context, int layoutId, ViewGroup root, bool attachToRoot, IMvxAndroidBindingContext bindingContext)
        {
            var file = Resources.GetResourceFile(layoutId)
                ?? throw new Resources.NotFoundException("Layout resource #0x" + layoutId.ToString("x") + " has no file");
            var element = XDocument.Load(file).Root;
            // A <merge> root has its children added to whatever root is passed, and attachToRoot
            // is ignored; Android instead throws an InflateException unless a non-null root is
            // given with attachToRoot true.
            if (element.Name.LocalName == "merge")
            {
                AddChildren(context, element, root, bindingContext);
                return root;
            }
            var view = CreateView(context, element, bindingContext);
            if (root != null)
                view.LayoutParameters = root.GenerateLayoutParams(new MvxAttributeSet(element));
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        private static void AddChildren(Context context, XElement parentElement, ViewGroup parent, IMvxAndroidBindingContext bindingContext)
        {
            foreach (var child in parentElement.Elements())
            {
                // A <requestFocus> element is skipped here, whereas Android makes its parent view
                // request focus.
                if (child.Name.LocalName == "requestFocus")
                    continue;
                if (child.Name.LocalName == "include")
                {
                    var layout = ResolveReference((string)child.Attribute("layout"));
                    var id = (string)child.Attribute(AndroidNs + "id");
                    var included = Inflate(context, layout, parent, false, bindingContext);
                    if (included == parent)
                        continue;
                    // Only the include tag's android:id is carried over to the included view;
                    // Android also applies the tag's android:visibility and, when width and height
                    // are given, its layout attributes.
                    if (id != null)
                        included.Id = ResolveReference(id);
                    parent.AddView(included);
                    continue;
                }
                var view = CreateView(context, child, bindingContext);
                view.LayoutParameters = parent.GenerateLayoutParams(new MvxAttributeSet(child));
                parent.AddView(view);
            }
        }

        private static View CreateView(Context context, XElement element, IMvxAndroidBindingContext bindingContext)
        {
            var name = element.Name.LocalName;
            if (name == "fragment")
                return CreateFragmentView(context, element);
            if (name == "view")
                name = (string)element.Attribute("class");
            var type = FindViewType(name) ?? throw new InvalidOperationException("No view class found for <" + name + "> in a layout");
            var attrs = new MvxAttributeSet(element);
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            // When the view class lacks a (Context, IAttributeSet) constructor, this stub falls
            // back to a (Context) one; Android's inflater requires the two-argument constructor
            // and fails without it.
            var constructor = type.GetConstructor(flags, null, new[] { typeof(Context), typeof(IAttributeSet) }, null);
            View view;
            try
            {
                view = constructor != null
                    ? (View)constructor.Invoke(new object[] { context, attrs })
                    : (View)Activator.CreateInstance(type, flags, null, new object[] { context }, null);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            ApplyAndroidAttributes(context, view, attrs);
            // Child elements of an AdapterView are silently left out, unlike Android, where adding
            // children to an AdapterView throws an UnsupportedOperationException.
            if (view is ViewGroup group && !(view is AdapterView))
                AddChildren(context, element, group, bindingContext);
            var bind = attrs.GetValue("MvxBind");
            if (bind != null && bindingContext != null)
                Bind(view, bind, bindingContext);
            return view;
        }

        /// <summary>Creates the fragment named by `android:name` or `class`, adds it under the element's id and returns its view.</summary>
        private static View CreateFragmentView(Context context, XElement element)
        {
            var name = (string)element.Attribute(AndroidNs + "name") ?? (string)element.Attribute("class");
            var type = FindType(name, typeof(Fragment)) ?? throw new InvalidOperationException("No fragment class " + name);
            var fragment = (Fragment)Activator.CreateInstance(type);
            var id = ResolveReference((string)element.Attribute(AndroidNs + "id"));
            var activity = (AndroidX.Fragment.App.FragmentActivity)context;
            return activity.SupportFragmentManager.AddFromLayout(fragment, id, null);
        }

        private static void ApplyAndroidAttributes(Context context, View view, MvxAttributeSet attrs)
        {
            // Only the android attributes named below are applied and all others, including
            // layout, padding and style attributes, are ignored; Android applies every attribute
            // the view class reads.
            foreach (var attribute in attrs.Element.Attributes().Where(a => a.Name.Namespace == AndroidNs))
            {
                var value = attribute.Value;
                switch (attribute.Name.LocalName)
                {
                    case "id": view.Id = ResolveReference(value); break;
                    case "text": if (view is TextView text) text.Text = value; break;
                    case "hint": if (view is TextView hint) hint.Hint = value; break;
                    case "inputType": if (view is TextView input) input.InputType = InputTypeOf(value); break;
                    case "visibility": view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), value, true); break;
                    case "enabled": view.Enabled = value != "false"; break;
                    case "checked": if (view is CompoundButton button) button.Checked = value == "true"; break;
                    case "src": if (view is ImageView image) image.SetImageResource(ResolveReference(value)); break;
                    case "max": if (view is ProgressBar maxBar) maxBar.Max = int.Parse(value); break;
                    case "progress": if (view is ProgressBar bar) bar.Progress = int.Parse(value); break;
                    case "columnCount": if (view is GridLayout grid) grid.ColumnCount = int.Parse(value); break;
                    case "onClick": AddOnClick(context, view, value); break;
                }
            }
        }

        /// <summary>
        /// The type is guessed from the value's prefix and whether it contains "Password"; Android
        /// instead combines every '|'-separated flag, so variations such as email or multi-line are
        /// lost here.
        /// </summary>
        private static InputTypes InputTypeOf(string value)
        {
            if (value.StartsWith("number"))
                return InputTypes.ClassNumber | (value.Contains("Password") ? InputTypes.NumberVariationPassword : 0);
            if (value.StartsWith("date") || value.StartsWith("time"))
                return InputTypes.ClassDatetime;
            return InputTypes.ClassText | (value.Contains("Password") ? InputTypes.TextVariationPassword : 0);
        }

        /// <summary>`android:onClick="Name"` calls the context's method of that name with the view, as Android does.</summary>
        private static void AddOnClick(Context context, View view, string methodName)
        {
            view.Click += (sender, e) =>
            {
                // Non-public methods are matched here too, while Android only finds public methods
                // for android:onClick.
                var method = context.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(view))
                    ?? throw new InvalidOperationException("Could not find method " + methodName + "(View) in " + context.GetType().Name + " for android:onClick");
                try { method.Invoke(context, new object[] { view }); }
                catch (TargetInvocationException ex) { throw ex.InnerException; }
            };
        }

        private static void Bind(View view, string bindText, IMvxAndroidBindingContext bindingContext)
        {
            var factory = Mvx.TryResolve<IMvxTargetBindingFactory>(out var registered) ? registered : DefaultTargetFactory;
            var converters = Mvx.TryResolve<IMvxValueConverterLookup>(out var lookup) ? lookup : null;
            foreach (var description in MvxBindingDescription.Parse(bindText))
            {
                var target = factory.CreateBinding(view, description.TargetName);
                if (target == null)
                {
                    MvxFullBinding.Trace("no target {0} on {1}", description.TargetName, view.GetType().Name);
                    continue;
                }
                var converter = converters?.Find(description.ConverterName);
                if (description.ConverterName != null && converter == null)
                    MvxFullBinding.Trace("converter {0} not found", description.ConverterName);
                bindingContext.RegisterBinding(new MvxFullBinding(description, target, converter));
            }
        }

        /// <summary>A view class for an element name: a [Register] name, a full or abbreviated class name, or a name in ViewNamespaces.</summary>
        public static Type FindViewType(string name)
        {
            lock (Lock)
            {
                if (ViewTypes.TryGetValue(name, out var cached))
                    return cached;
                Type type = null;
                var dot = name.IndexOf('.');
                if (dot > 0 && ViewNamespaceAbbreviations.TryGetValue(name.Substring(0, dot), out var ns))
                    type = FindType(ns + name.Substring(dot), typeof(View));
                if (type == null && dot < 0)
                    type = ViewNamespaces.Select(n => FindType(n + "." + name, typeof(View))).FirstOrDefault(t => t != null);
                type = type ?? FindType(name, typeof(View));
                return ViewTypes[name] = type;
            }
        }

        /// <summary>
        /// By [Register] name, full name (exact, then ignoring case), then by the class name alone; in ViewAssemblies first, then
        /// in the assemblies they reference (loading them) and the other loaded ones.
        /// </summary>
        private static Type FindType(string name, Type baseType)
        {
            var referenced = ViewAssemblies.SelectMany(a => a.GetReferencedAssemblies()).Select(n =>
            {
                try { return Assembly.Load(n); }
                catch (Exception) { return null; }
            });
            var assemblies = ViewAssemblies.Concat(referenced).Concat(AppDomain.CurrentDomain.GetAssemblies()).Where(a => a != null && !a.IsDynamic).Distinct();
            var candidates = assemblies.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => baseType.IsAssignableFrom(t) && !t.IsAbstract).ToList();
            var simpleName = name.Substring(name.LastIndexOf('.') + 1);
            return candidates.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name)
                ?? candidates.FirstOrDefault(t => t.FullName == name)
                ?? candidates.FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                ?? (name.Contains('.') ? null : candidates.FirstOrDefault(t => t.Name == simpleName));
        }
    }
}
