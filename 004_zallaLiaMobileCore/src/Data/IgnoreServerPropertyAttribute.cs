/*
 * Class attribute naming one property; AllowMultiple lets a class carry several, one name each.
 */
using System;

namespace zallaLia.Mobile.Core.Data
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal class IgnoreServerPropertyAttribute : Attribute
    {
        public string PropertyName { get; private set; }

        public IgnoreServerPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
