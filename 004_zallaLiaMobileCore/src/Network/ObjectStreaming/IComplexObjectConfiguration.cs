/*
 * Describes how complex objects are written to the database: a configuration holds a list of
 * writers, each writing on request and raising ObjectWritten with a written object. Child
 * configurations carry reflected primary key, foreign key and foreign key GUID properties plus a
 * name, and write a non-generic sub-collection with a written-object callback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using zallaLia.Mobile.Core.Database;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    public interface IComplexChildObjectConfiguration
    {
        PropertyInfo PrimaryKeyPropertyInfo { get; }
        PropertyInfo ForeignKeyPropertyInfo { get; }
        PropertyInfo ForeignKeyGuidPropertyInfo { get; }
        string Name { get; }
        void WriteToDb(IList subCollection, ComplexObjectWrittenEvent onObjectWritten);
    }

    public interface IComplexObjectConfiguration
    {
        List<IComplexObjectDBWriter> Configurations { get; }
    }

    public interface IComplexObjectDBWriter
    {
        void WriteToDatabase(ComplexObjectWrittenEvent writeEvent = null);
        event ComplexObjectWrittenEvent ObjectWritten;
    }
}
