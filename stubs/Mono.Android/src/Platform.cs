// Stand-in for Xamarin.Android's small platform namespaces: Android (Manifest, Resource), Runtime, OS, Util, Net, Database, Text, Provider, Media, Content.PM, Webkit and Accounts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.App;


namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadMediaAudio = "android.permission.READ_MEDIA_AUDIO";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
        }
    }

    /// <summary>The framework's resource ids (android.R), with their real values.</summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int ActionBarSize = 16843499;
        }

        public sealed class Id
        {
            public const int Home = 16908332;
            public const int Content = 16908290;
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : System.Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : System.Attribute { }
}

namespace Android.OS
{
    public interface IParcelable { }

    public interface IBinder { }

    public class Binder : Java.Lang.Object, IBinder { }

    /// <summary>Key/value store for saved state and intent extras.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Bundle() { }
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;
    }

    public enum BuildVersionCodes
    {
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level the stand-in pretends to run on (settable).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    /// <summary>External storage, rooted in a folder under <see cref="Application.DataDirectory"/>.</summary>
    public static class Environment
    {
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryDownloads = "Download";
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(Application.DataDirectory, "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(ExternalStorageDirectory, type);
    }

    public static class Process
    {
        /// <summary>Set when the app asked to kill its own process; the stand-in then finishes every activity instead.</summary>
        public static bool Killed { get; private set; }

        public static int MyPid() => System.Environment.ProcessId;

        public static void KillProcess(int pid)
        {
            // Any pid other than this process's own is ignored here; on Android a process may also
            // kill others that share its user id.
            if (pid != MyPid()) return;
            Killed = true;
            foreach (var activity in Activity.Stack.Reverse().ToList()) activity.Finish();
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }

        internal void CopyFrom(DisplayMetrics other)
        {
            WidthPixels = other.WidthPixels; HeightPixels = other.HeightPixels; Xdpi = other.Xdpi; Ydpi = other.Ydpi;
            Density = other.Density; ScaledDensity = other.ScaledDensity;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
        /// <summary>
        /// Query and fragment stay in the path and nothing is percent-decoded, while Android's
        /// getPath leaves them out and decodes it; text with a scheme but no // gives everything
        /// after the colon, where Android gives null for such an opaque uri.
        /// </summary>
        public string Path
        {
            get
            {
                if (Scheme == null) return _text;
                var rest = _text.Substring(Scheme.Length + 1);
                if (!rest.StartsWith("//")) return rest;
                var slash = rest.IndexOf('/', 2);
                return slash < 0 ? "" : rest.Substring(slash);
            }
        }
        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        int GetColumnIndex(string columnName);
        int GetInt(int columnIndex);
        string GetString(int columnIndex);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<object[]> _rows = new List<object[]>();
        int _position = -1;
        public MatrixCursor(string[] columnNames) { _columns = columnNames; }
        public void AddRow(object[] columnValues) => _rows.Add(columnValues);
        public int Count => _rows.Count;
        public bool MoveToFirst() { _position = 0; return _rows.Count > 0; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public int GetInt(int columnIndex) => Convert.ToInt32(_rows[_position][columnIndex] ?? 0);
        public string GetString(int columnIndex) => _rows[_position][columnIndex]?.ToString();
        public void Close() { }
    }

    /// <summary>Told when an adapter's data changes.</summary>
    public class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        ClassDatetime = 4,
        NumberVariationPassword = 16,
        TextVariationPassword = 128
    }

    /// <summary>Styled text; the stand-in keeps only the plain characters.</summary>
    public class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string _text;
        public SpannedString(string text) { _text = text ?? ""; }
        public override string ToString() => _text;
    }

    public static class Html
    {
        /// <summary>
        /// Only &lt;br&gt; becomes a line break here; every other tag, &lt;p&gt; included, is
        /// dropped with no break, where Android's FromHtml starts a new paragraph and keeps styles
        /// as spans.
        /// </summary>
        public static ISpanned FromHtml(string source) =>
            new SpannedString(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(source ?? "", "<br\\s*/?>", "\n"), "<[^>]*>", "")));
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>
        /// Always true, whatever the context; on Android the answer follows the user's clock
        /// setting and locale.
        /// </summary>
        public static bool Is24HourFormat(Android.Content.Context context) => true;
    }
}

namespace Android.Provider
{
    public enum ThumbnailKind
    {
        FullScreenKind = 2
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenSize = 1024
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }
}

namespace Android.Media
{
    public enum Orientation
    {
        Undefined = 0,
        Normal = 1,
        Rotate180 = 3,
        FlipVertical = 4,
        Transpose = 5,
        Rotate90 = 6,
        Transverse = 7,
        Rotate270 = 8
    }

    /// <summary>Reads the EXIF orientation of a JPEG through SkiaSharp.</summary>
    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        readonly string _path;
        public ExifInterface(string filename) { _path = filename; }

        /// <summary>
        /// Only the orientation tag is read; any other tag gives the default, where Android's
        /// ExifInterface reads every EXIF tag it knows.
        /// </summary>
        public int GetAttributeInt(string tag, int defaultValue)
        {
            if (tag != TagOrientation || !File.Exists(_path)) return defaultValue;
            using var codec = SkiaSharp.SKCodec.Create(_path);
            return codec == null ? defaultValue : (int)codec.EncodedOrigin;
        }
    }

    public static class ThumbnailUtils
    {
        /// <summary>Videos are not decoded: a file that holds a still image gives that image, anything else null (as Android does when it cannot read the video).</summary>
        public static Android.Graphics.Bitmap CreateVideoThumbnail(string filePath, Android.Provider.ThumbnailKind kind) =>
            Android.Graphics.BitmapFactory.DecodeFile(filePath);
    }
}

namespace Android.Webkit
{
    /// <summary>Present because 003 imports the namespace; nothing in it is called.</summary>
    public class MimeTypeMap : Java.Lang.Object { }
}

namespace Android.Accounts
{
    /// <summary>Present because 003 imports the namespace; nothing in it is called.</summary>
    public class Account : Java.Lang.Object { }
}
