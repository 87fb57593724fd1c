// Stand-in for MvvmCross 3 (Cirrious.CrossCore.Core, .Exceptions, .Platform, .UI): dispatcher, event args, exceptions, JSON converter contract, colour.
using System;

namespace Cirrious.CrossCore.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}

namespace Cirrious.CrossCore.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message, params object[] args) : base(args.Length == 0 ? message : string.Format(message, args)) { }
        public MvxException(Exception innerException, string message, params object[] args) : base(args.Length == 0 ? message : string.Format(message, args), innerException) { }
    }

    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message, params object[] args) : base(message, args) { }
        public MvxIoCResolveException(Exception innerException, string message, params object[] args) : base(innerException, message, args) { }
    }
}

namespace Cirrious.CrossCore.Platform
{
    public interface IMvxJsonConverter
    {
        string SerializeObject(object toSerialise);
        T DeserializeObject<T>(string inputText);
    }
}

namespace Cirrious.CrossCore.UI
{
    /// <summary>
    /// This stub has no constructor, so R, G, B and A always stay 0. MvvmCross's MvxColor is built
    /// from channel or ARGB values.
    /// </summary>
    public class MvxColor
    {
        public int R { get; private set; }
        public int G { get; private set; }
        public int B { get; private set; }
        public int A { get; private set; }
    }
}
