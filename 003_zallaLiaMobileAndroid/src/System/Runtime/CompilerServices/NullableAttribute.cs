/*
 * Internal attribute holding nullability flags as a byte array; the single-byte constructor wraps
 * its value in a one-element array, so both constructors fill the same field.
 */
#pragma warning disable 1591

namespace System.Runtime.CompilerServices;

[AttributeUsage(
    AttributeTargets.Class |
    AttributeTargets.Event |
    AttributeTargets.Field |
    AttributeTargets.GenericParameter |
    AttributeTargets.Parameter |
    AttributeTargets.Property |
    AttributeTargets.ReturnValue,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
    public readonly byte[] NullableFlags;

    public NullableAttribute(byte c)
    {
        NullableFlags=new[] {c};
    }

    public NullableAttribute(byte[] c)
    {
        NullableFlags=c;
    }
}
