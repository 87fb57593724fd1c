namespace zallaLia.Mobile.Core.Data
{
    using System;

    /// <summary>
    /// Marker attribute for classes and properties; it carries no data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    internal class NeverDeletedRemotelyAttribute : Attribute
    {
    }
}
