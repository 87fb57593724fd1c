// Stand-in for MvvmCross 3 (Cirrious.CrossCore): the portable reflection shim and the string With extension.
using System;
using System.Linq;
using System.Reflection;

namespace Cirrious.CrossCore
{
    [Flags]
    public enum BindingFlags
    {
        Default = 0,
        IgnoreCase = 1,
        DeclaredOnly = 2,
        Instance = 4,
        Static = 8,
        Public = 16,
        NonPublic = 32
    }

    public static class ReflectionExtensions
    {
        public static PropertyInfo GetProperty(Type type, string name) => type.GetRuntimeProperty(name);

        /// <summary>
        /// Instance or Static picks the kind of field; without Public or NonPublic both are
        /// searched; base classes are searched unless DeclaredOnly is given.
        /// </summary>
        public static FieldInfo GetField(this Type type, string name, BindingFlags flags)
        {
            var wanted = (System.Reflection.BindingFlags)0;
            wanted |= flags.HasFlag(BindingFlags.Static) ? System.Reflection.BindingFlags.Static : 0;
            wanted |= flags.HasFlag(BindingFlags.Instance) || !flags.HasFlag(BindingFlags.Static) ? System.Reflection.BindingFlags.Instance : 0;
            var anyAccess = !flags.HasFlag(BindingFlags.Public) && !flags.HasFlag(BindingFlags.NonPublic);
            wanted |= anyAccess || flags.HasFlag(BindingFlags.Public) ? System.Reflection.BindingFlags.Public : 0;
            wanted |= anyAccess || flags.HasFlag(BindingFlags.NonPublic) ? System.Reflection.BindingFlags.NonPublic : 0;
            wanted |= flags.HasFlag(BindingFlags.IgnoreCase) ? System.Reflection.BindingFlags.IgnoreCase : 0;
            wanted |= System.Reflection.BindingFlags.DeclaredOnly;

            for (var current = type; current != null; current = current.BaseType)
            {
                var field = current.GetField(name, wanted);
                if (field != null || flags.HasFlag(BindingFlags.DeclaredOnly))
                    return field;
            }
            return null;
        }
    }

    public static class MvxStringExtensions
    {
        public static string With(this string format, params object[] args) => string.Format(format, args);
    }
}
