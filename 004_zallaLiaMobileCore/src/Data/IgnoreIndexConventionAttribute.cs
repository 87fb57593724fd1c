/*
 * Marker attribute for properties; it has no members.
 */
using System;

namespace zallaLia.Mobile.Core.Data
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class IgnoreIndexConventionAttribute : Attribute
    {
    }
}
