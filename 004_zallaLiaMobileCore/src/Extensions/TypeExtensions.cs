/*
 * Reports whether a type is a Nullable<T> whose T is an enum.
 */
using System;
using System.Reflection;

namespace zallaLia.Mobile.Core.Extensions
{
    public static class TypeExtensions
    {
        public static bool IsNullableEnum(this Type t)
        {
            // This is null for non-nullable types, plain enums included, so those return false.
            var u = Nullable.GetUnderlyingType(t);
            return (u != null) && u.GetTypeInfo().IsEnum;
        }
    }
}
