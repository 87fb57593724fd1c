/*
 * Defines an attribute that stores a Type fixed by its constructor and an optionally settable
 * Name.
 */
using System;

namespace zallaLia.Mobile.Core.Data
{
    public class ComplexSyncForeignKeyAttribute : Attribute
    {
        public Type Type { get; private set; }
        public string Name { get; set; }

        public ComplexSyncForeignKeyAttribute(Type type)
        {
            Type = type;
        }
    }
}
