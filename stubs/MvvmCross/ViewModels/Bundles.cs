// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.ViewModels): string bundles that carry navigation parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Cirrious.MvvmCross.ViewModels
{
    /// <summary>
    /// Only Data and Read(Type) are declared in this stub; MvvmCross's IMvxBundle also declares
    /// Write(object), which stores an object's properties into the bundle.
    /// </summary>
    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
        object Read(Type type);
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle() : this(null)
        {
        }

        public MvxBundle(IDictionary<string, string> data)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; private set; }

        /// <summary>Creates the type and fills its settable public properties from the bundle.</summary>
        public object Read(Type type)
        {
            var result = Activator.CreateInstance(type);
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && MvxBundleValues.IsSimple(p.PropertyType)))
            {
                if (Data.TryGetValue(property.Name, out var text))
                    property.SetValue(result, MvxBundleValues.Parse(text, property.PropertyType));
            }
            return result;
        }
    }

    internal static class MvxBundleValues
    {
        public static IDictionary<string, string> ToDictionary(object source)
        {
            if (source == null)
                return new Dictionary<string, string>();
            if (source is IDictionary<string, string> dictionary)
                return new Dictionary<string, string>(dictionary);
            return source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new { p.Name, Value = p.GetValue(source) })
                .Where(p => p.Value != null)
                .ToDictionary(p => p.Name, p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));
        }

        public static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime);
        }

        public static object Parse(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (text == null || (underlying != null && text.Length == 0))
                return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            type = underlying ?? type;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Calls every public method of that name with arguments read from the bundle: one
        /// parameter of a complex type is filled from the bundle as a whole, otherwise each
        /// parameter is read by name. The IMvxBundle overload itself is skipped.
        /// </summary>
        public static void CallBundleMethods(object target, string methodName, IMvxBundle bundle)
        {
            bundle = bundle ?? new MvxBundle();
            foreach (var method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name == methodName && !m.IsAbstract))
            {
                var parameters = method.GetParameters();
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(IMvxBundle))
                    continue;
                object[] arguments;
                if (parameters.Length == 1 && !IsSimple(parameters[0].ParameterType))
                    arguments = new[] { bundle.Read(parameters[0].ParameterType) };
                else
                    arguments = parameters.Select(p => bundle.Data.TryGetValue(p.Name, out var text)
                        ? Parse(text, p.ParameterType)
                        : p.HasDefaultValue ? p.DefaultValue : Parse(null, p.ParameterType)).ToArray();
                method.Invoke(target, arguments);
            }
        }
    }
}
