// Stand-in for Xamarin.Android's Java.* and Javax.* bindings: Java objects, strings, exceptions, files and NIO buffers over System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Runtime;

namespace Java.Lang
{
    public interface ICharSequence { }

    public interface IRunnable { }

    public class Object : IDisposable
    {
        public Object() { }
        protected Object(IntPtr javaReference, JniHandleOwnership transfer) { }
        public virtual void Dispose() { }
        public static implicit operator Object(string value) => value == null ? null : new String(value);
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;
        public String(string value) { _value = value ?? ""; }
        public override string ToString() => _value;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public virtual void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public sealed class Math
    {
        public static double Pow(double x, double y) => System.Math.Pow(x, y);
        public static double Sqrt(double x) => System.Math.Sqrt(x);
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action _action;
        public Runnable(Action action) { _action = action; }
        public virtual void Run() => _action?.Invoke();
    }
}

namespace Java.Interop
{
    /// <summary>Marks a method that layouts and menus call by name (android:onClick).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public string Name { get; }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public static string Separator => "/";
        public File(string pathname) { Path = pathname ?? ""; }
        public File(string parent, string child) { Path = System.IO.Path.Combine(parent ?? "", child); }
        public File(File parent, string child) : this(parent?.Path, child) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public bool SetReadable(bool readable) => Exists();

        public bool Mkdirs()
        {
            if (Directory.Exists(Path)) return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path)) { System.IO.File.Delete(Path); return true; }
            if (Directory.Exists(Path) && Directory.GetFileSystemEntries(Path).Length == 0) { Directory.Delete(Path); return true; }
            return false;
        }

        public File[] ListFiles()
        {
            if (!Directory.Exists(Path)) return null;
            var list = new List<File>();
            foreach (var entry in Directory.GetFileSystemEntries(Path)) list.Add(new File(entry));
            return list.ToArray();
        }

        public override string ToString() => Path;
    }

    public class FileInputStream : Java.Lang.Object
    {
        readonly FileStream _stream;
        public FileInputStream(string name)
        {
            if (!System.IO.File.Exists(name)) throw new FileNotFoundException(name + " (No such file or directory)");
            _stream = System.IO.File.OpenRead(name);
        }
        /// <summary>Returns -1 at the end of the stream, as Java does.</summary>
        public int Read(byte[] buffer)
        {
            var n = _stream.Read(buffer, 0, buffer.Length);
            return n == 0 ? -1 : n;
        }
        public void Close() => _stream.Dispose();
    }

    public class FileOutputStream : Java.Lang.Object
    {
        readonly FileStream _stream;
        public FileOutputStream(string name) { _stream = new FileStream(name, FileMode.Create, FileAccess.Write); }
        public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public void Close() => _stream.Dispose();
    }

    public class RandomAccessFile : Java.Lang.Object
    {
        internal readonly FileStream Stream;
        public RandomAccessFile(File file, string mode)
        {
            try
            {
                Stream = new FileStream(file.Path, mode.Contains("w") ? FileMode.OpenOrCreate : FileMode.Open,
                    mode.Contains("w") ? FileAccess.ReadWrite : FileAccess.Read);
            }
            catch (System.IO.IOException e)
            {
                throw new FileNotFoundException(file.Path + ": " + e.Message);
            }
            Channel = new Java.Nio.Channels.FileChannel(Stream);
        }
        public Java.Nio.Channels.FileChannel Channel { get; }
        public void Close() => Stream.Dispose();
    }
}

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        protected int position;
        public abstract int Capacity();
        public int Position() => position;
        public Buffer Position(int newPosition) { position = newPosition; return this; }
    }

    public sealed class ByteOrder : Java.Lang.Object
    {
        ByteOrder() { }
        public static ByteOrder LittleEndian { get; } = new ByteOrder();
        public static ByteOrder BigEndian { get; } = new ByteOrder();
        public static ByteOrder NativeOrder() => BitConverter.IsLittleEndian ? LittleEndian : BigEndian;
    }

    public class ByteBuffer : Buffer
    {
        internal readonly byte[] Bytes;
        internal ByteBuffer(int capacity) { Bytes = new byte[capacity]; }
        public static ByteBuffer AllocateDirect(int capacity) => new ByteBuffer(capacity);
        public override int Capacity() => Bytes.Length;
        public ByteBuffer Order(ByteOrder order) => this;
        public FloatBuffer AsFloatBuffer() => new FloatBuffer((Bytes.Length - position) / 4);
        public ShortBuffer AsShortBuffer() => new ShortBuffer((Bytes.Length - position) / 2);
    }

    public class MappedByteBuffer : ByteBuffer
    {
        internal MappedByteBuffer(int capacity) : base(capacity) { }
    }

    public class FloatBuffer : Buffer
    {
        internal readonly float[] Values;
        internal FloatBuffer(int capacity) { Values = new float[capacity]; }
        public override int Capacity() => Values.Length;
        public FloatBuffer Put(float[] src)
        {
            Array.Copy(src, 0, Values, position, src.Length);
            position += src.Length;
            return this;
        }
    }

    public class ShortBuffer : Buffer
    {
        internal readonly short[] Values;
        internal ShortBuffer(int capacity) { Values = new short[capacity]; }
        public override int Capacity() => Values.Length;
        public ShortBuffer Put(short[] src)
        {
            Array.Copy(src, 0, Values, position, src.Length);
            position += src.Length;
            return this;
        }
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel : Java.Lang.Object
    {
        readonly FileStream _stream;
        internal FileChannel(FileStream stream) { _stream = stream; }

        public sealed class MapMode : Java.Lang.Object
        {
            MapMode() { }
            public static MapMode ReadWrite { get; } = new MapMode();
        }

        /// <summary>Reads the region into memory; the stand-in does not write changes back to the file.</summary>
        public Java.Nio.MappedByteBuffer Map(MapMode mode, long position, long size)
        {
            var buffer = new Java.Nio.MappedByteBuffer((int)size);
            if (position < _stream.Length)
            {
                _stream.Position = position;
                _stream.ReadExactly(buffer.Bytes, 0, (int)System.Math.Min(size, _stream.Length - position));
            }
            return buffer;
        }

        public void Close() { }
    }
}

namespace Java.Util
{
    public enum CalendarField
    {
        Year = 1,
        Month = 2,
        DayOfMonth = 5,
        HourOfDay = 11,
        Minute = 12,
        Second = 13
    }

    public class Calendar : Java.Lang.Object
    {
        readonly DateTime _time;
        Calendar(DateTime time) { _time = time; }
        public static Calendar Instance => new Calendar(DateTime.Now);

        /// <summary>Months count from 0, as in Java.</summary>
        public int Get(CalendarField field) => field switch
        {
            CalendarField.Year => _time.Year,
            CalendarField.Month => _time.Month - 1,
            CalendarField.DayOfMonth => _time.Day,
            CalendarField.HourOfDay => _time.Hour,
            CalendarField.Minute => _time.Minute,
            CalendarField.Second => _time.Second,
            _ => 0
        };
    }
}

namespace Javax.Microedition.Khronos.Opengles
{
    public interface IGL10 { }
}

namespace Javax.Microedition.Khronos.Egl
{
    public class EGLConfig : Java.Lang.Object { }
}
