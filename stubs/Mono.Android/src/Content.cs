// Stand-in for Xamarin.Android's Android.Content and Android.Content.Res: contexts rooted in the app's data folder, intents, content URIs and the app's resources (ids, files, dimensions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        GrantPersistableUriPermission = 0x40,
        GrantPrefixUriPermission = 0x80,
        ClearTask = 0x8000,
        NewDocument = 0x80000,
        ClearTop = 0x4000000,
        NoHistory = 0x40000000,
        NewTask = 0x10000000
    }

    [Flags]
    public enum FileCreationMode
    {
        Private = 0,
        Append = 32
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { Which = which; IsChecked = isChecked; }
        public int Which { get; }
        public bool IsChecked { get; }
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string WindowService = "window";

        protected Context() { }
        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Context ApplicationContext => Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual string PackageName => Application.AppPackageName;
        public virtual Resources Resources => Resources.System;
        public virtual Resources.Theme Theme => Resources.AppTheme;

        public virtual Java.IO.File FilesDir => Folder(Path.Combine(Application.DataDirectory, "files"));
        public virtual Java.IO.File CacheDir => Folder(Path.Combine(Application.DataDirectory, "cache"));

        public virtual Java.IO.File GetExternalFilesDir(string type) =>
            Folder(Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? ""));

        public virtual Java.IO.File GetFileStreamPath(string name) => new Java.IO.File(FilesDir, name);

        public virtual Stream OpenFileOutput(string name, FileCreationMode mode) =>
            new FileStream(GetFileStreamPath(name).Path, mode.HasFlag(FileCreationMode.Append) ? FileMode.Append : FileMode.Create, FileAccess.Write);

        public virtual Java.Lang.Object GetSystemService(string name) => name switch
        {
            InputMethodService => InputMethodManager.Instance,
            LayoutInflaterService => LayoutInflater.From(this),
            WindowService => WindowManagerImpl.Instance,
            _ => null
        };

        public virtual void StartActivity(Intent intent) => Activity.Start(this, intent, -1);

        static Java.IO.File Folder(string path)
        {
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public ComponentName(Context pkg, Type cls) : this(pkg?.PackageName, cls.FullName) { Type = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
        /// <summary>Stand-in: the activity class itself, when the intent names one.</summary>
        public Type Type { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionOpenDocument = "android.intent.action.OPEN_DOCUMENT";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { SetClass(packageContext, type); }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; set; }
        public Bundle Extras { get; } = new Bundle();

        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int i ? i : defaultValue;
        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;

        Intent Put(string name, object value) { Extras.Values[name] = value; return this; }

        public override string ToString() =>
            $"Intent {{ act={Action} dat={Data} typ={Type} cmp={Component?.ClassName} }}";
    }

    /// <summary>Opens file:// URIs and the content:// URIs that FileProvider hands out (content://authority/root/absolute/path).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(FilePath(uri));

        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = FilePath(uri);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }

        /// <summary>Answers the columns _display_name, _size and orientation (degrees, from EXIF) of the file behind the URI.</summary>
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var path = FilePath(uri);
            if (!File.Exists(path)) return null;
            var columns = projection ?? new[] { "_display_name", "_size", "orientation" };
            var cursor = new MatrixCursor(columns);
            cursor.AddRow(columns.Select(c => c switch
            {
                "_display_name" => (object)Path.GetFileName(path),
                "_size" => new FileInfo(path).Length,
                "orientation" => Degrees(new Android.Media.ExifInterface(path).GetAttributeInt(Android.Media.ExifInterface.TagOrientation, 0)),
                _ => null
            }).ToArray());
            return cursor;
        }

        static int Degrees(int exif) => exif switch { 6 => 90, 3 => 180, 8 => 270, _ => 0 };

        internal static string FilePath(Android.Net.Uri uri)
        {
            var path = Uri.UnescapeDataString(uri.Path ?? "");
            if (uri.Scheme == "file") return path;
            // The URI's authority is ignored here: any content URI whose path starts with /root/
            // maps to the file path after that segment, and every other content URI throws.
            // Android instead asks the provider registered for the authority.
            if (uri.Scheme == "content" && path.StartsWith("/root/")) return path.Substring(5);
            throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }
    }
}

namespace Android.Content.Res
{
    public enum Orientation
    {
        Portrait = 1,
        Landscape = 2
    }

    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    public class TypedArray : Java.Lang.Object
    {
        readonly int[] _attrs;
        internal TypedArray(int[] attrs) { _attrs = attrs; }

        /// <summary>Only the framework's actionBarSize (56dp) is known.</summary>
        public float GetDimension(int index, float defValue) =>
            index < _attrs.Length && _attrs[index] == Android.Resource.Attribute.ActionBarSize ? 56 * Resources.Screen.Density : defValue;
    }

    /// <summary>
    /// The app's resources. Ids and names come from the app's generated Resource class (<see cref="ResourceClass"/>, found by name
    /// when not set), files and values from its Resources folder (<see cref="ResourceDirectory"/>); the screen is <see cref="Screen"/>.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }

        public class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs);
        }

        /// <summary>
        /// Resources.System here also answers the app's own ids, files and values, and
        /// Context.Resources returns it; in Android, Resources.System holds only the framework's
        /// resources, and app resources come from the context.
        /// </summary>
        public static Resources System { get; } = new Resources();
        internal static readonly Theme AppTheme = new Theme();

        /// <summary>Stand-in: the device screen (a 1080x1920 phone at 420 dpi unless the host sets another).</summary>
        public static DisplayMetrics Screen { get; set; } = new DisplayMetrics
        { WidthPixels = 1080, HeightPixels = 1920, Xdpi = 420, Ydpi = 420, Density = 2.625f, ScaledDensity = 2.625f };

        /// <summary>Stand-in: the app's generated Resource class (nested Id, Layout, Menu, Drawable, Dimension with const ints).</summary>
        public static Type ResourceClass { get; set; }

        /// <summary>Stand-in: the app's Resources folder (layout/, menu/, drawable/, values/); defaults to Resources beside the program.</summary>
        public static string ResourceDirectory { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        static readonly Dictionary<string, string> TypeNames = new Dictionary<string, string>
        {
            ["Attribute"] = "attr", ["Dimension"] = "dimen", ["Animation"] = "anim", ["Boolean"] = "bool"
        };

        static Type _indexedClass;
        static Dictionary<int, (string Type, string Name)> _byId;

        public DisplayMetrics DisplayMetrics => Screen;

        public Configuration Configuration => new Configuration
        { Orientation = Screen.HeightPixels >= Screen.WidthPixels ? Orientation.Portrait : Orientation.Landscape };

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var index = defPackage == "android" ? Index(typeof(Android.Resource)) : Index(AppResourceClass());
            return index.FirstOrDefault(p => p.Value.Type == defType && p.Value.Name == name).Key;
        }

        public string GetResourceEntryName(int resid) => Lookup(resid).Name;

        public float GetDimension(int id)
        {
            var (type, name) = Lookup(id);
            foreach (var file in Files("values"))
            {
                var value = XDocument.Load(file).Root?.Elements(type).FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value;
                if (value != null) return ParseDimension(value);
            }
            throw new NotFoundException($"Resource ID #0x{id:x} ({type}/{name}) has no value");
        }

        /// <summary>
        /// Math.Round rounds ties to even and can give 0 for a small nonzero size, such as 0.4 px.
        /// Android rounds half away from zero and gives at least one pixel, or -1, for any nonzero
        /// size.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));

        /// <summary>Stand-in: the file of a layout, menu or drawable resource, or null when there is none.</summary>
        public static string GetResourceFile(int id)
        {
            if (!Index(AppResourceClass()).TryGetValue(id, out var entry)) return null;
            return Files(entry.Type).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), entry.Name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Stand-in: "12dp", "12sp", "12px", "@dimen/name", "match_parent", "wrap_content" in pixels (-1 and -2 for the last two).</summary>
        public static float ParseDimension(string value)
        {
            value = value.Trim();
            if (value.StartsWith("@dimen/")) return System.GetDimension(System.GetIdentifier(value.Substring(7), "dimen", null));
            if (value == "match_parent" || value == "fill_parent") return -1;
            if (value == "wrap_content") return -2;
            var unit = new string(value.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var number = float.Parse(value.Substring(0, value.Length - unit.Length), CultureInfo.InvariantCulture);
            return unit switch
            {
                "dp" or "dip" => number * Screen.Density,
                "sp" => number * Screen.ScaledDensity,
                "pt" => number * Screen.Xdpi / 72,
                "in" => number * Screen.Xdpi,
                "mm" => number * Screen.Xdpi / 25.4f,
                _ => number
            };
        }

        (string Type, string Name) Lookup(int id)
        {
            if (Index(AppResourceClass()).TryGetValue(id, out var entry) || Index(typeof(Android.Resource)).TryGetValue(id, out entry)) return entry;
            throw new NotFoundException($"Resource ID #0x{id:x}");
        }

        static IEnumerable<string> Files(string type)
        {
            if (ResourceDirectory == null || !Directory.Exists(ResourceDirectory)) return Enumerable.Empty<string>();
            // Qualified folders are not matched against the screen or configuration. The plain
            // folder comes first because its name is shortest, and qualified folders follow in
            // order of name length. Android instead picks the best-matching qualifier for the
            // device.
            return Directory.GetDirectories(ResourceDirectory)
                .Where(d => Path.GetFileName(d) == type || Path.GetFileName(d).StartsWith(type + "-"))
                .OrderBy(d => d.Length)
                .SelectMany(Directory.GetFiles);
        }

        static Type AppResourceClass() => ResourceClass ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a != typeof(Resources).Assembly && !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
            .FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null && t.GetNestedType("Layout") != null);

        static Dictionary<int, (string Type, string Name)> Index(Type resourceClass)
        {
            if (resourceClass == null) return new Dictionary<int, (string, string)>();
            if (resourceClass == typeof(Android.Resource)) return Build(resourceClass);
            lock (TypeNames)
            {
                if (_indexedClass != resourceClass) { _byId = Build(resourceClass); _indexedClass = resourceClass; }
                return _byId;
            }
        }

        static Dictionary<int, (string Type, string Name)> Build(Type resourceClass)
        {
            var index = new Dictionary<int, (string, string)>();
            foreach (var nested in resourceClass.GetNestedTypes())
            {
                var type = TypeNames.TryGetValue(nested.Name, out var t) ? t : nested.Name.ToLowerInvariant();
                foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    index.TryAdd((int)field.GetValue(null), (type, field.Name));
            }
            return index;
        }
    }
}
