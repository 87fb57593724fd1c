namespace zallaLia.Mobile.Core.Data
{
    using System;

    /// <summary>
    /// Marker attribute for properties; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class NeverDeletedRemotelyAttribute : Attribute
    {
    }
}
