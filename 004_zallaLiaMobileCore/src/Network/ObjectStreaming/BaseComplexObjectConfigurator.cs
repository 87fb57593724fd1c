/*
 * Writes child rows parsed from stored parent objects into their own tables, one level at a time.
 * WriteToDatabase walks the root objects a subclass supplies. For each registered child
 * configuration it fetches that parent's children through GetSubTypes, deletes the parent's old
 * child rows, and stamps the parent ID and any guid-resolved foreign key onto each child. It then
 * inserts the child and raises ObjectWritten. Afterwards it passes those children to the child
 * configuration's WriteToDb, which runs the same loop one level down, so FromBody must build that
 * tree before any write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    internal abstract class BaseComplexObjectConfigurator<TObject> : IComplexObjectDBWriter
        where TObject : class, IRecord, ISyncObject, new()
    {
        /// <summary>
        /// Maps each child configuration to the parent property that holds its collection; FromBody
        /// fills this map and GetSubTypes reads it.
        /// </summary>
        protected readonly Dictionary<IComplexChildObjectConfiguration, PropertyInfo> SubConfigurations = new Dictionary<IComplexChildObjectConfiguration, PropertyInfo>();
        protected IDataContext DataContext;

        protected const int BatchSize = 1000;

        protected BaseComplexObjectConfigurator(IDataContext dataContext)
        {
            DataContext = dataContext;
        }

        /// <summary>
        /// Root object will hold the top level complex object i.e. Records
        /// SubTypes that are from the JSon object that reference one other sub-type i.e. Record.Fields
        /// </summary>
        public ComplexChildObjectConfiguration<TSubType> FromBody<TSubType>(Expression<Func<TObject, IEnumerable<TSubType>>> action, Expression<Func<TSubType, int>> idExpression)
            where TSubType : class, IComplexObjectChild, IRecord, ISyncObject, new()
        {
            var childObjectConfig = new ComplexChildObjectConfiguration<TSubType>(idExpression, DataContext);
            var prop = ReflectionHelper.GetPropertyFromExpression(action);
            // Every call creates a new configuration object as the key, so each call adds its own
            // entry.
            SubConfigurations.Add(childObjectConfig, prop);

            return childObjectConfig;
        }

        public virtual void WriteToDatabase(ComplexObjectWrittenEvent writerEvent = null)
        {
            // Assigning here replaces, rather than adds to, any handlers already subscribed to
            // ObjectWritten.
            if(writerEvent != null)
                ObjectWritten = writerEvent;

            var allObjects = GetRootObjects();

            if (allObjects == null) return;

            foreach(var objects in allObjects)
            foreach (var record in objects)
            {
                foreach (var keyValuePair in SubConfigurations)
                {
                    var subTypes = GetSubTypes(record, keyValuePair.Key);

                    // A parent with no children of this kind is skipped before the DELETE, so its
                    // existing child rows stay in place.
                    if (subTypes == null || subTypes.Count == 0)
                        continue;

                    // Removes the rows already stored for this parent, using the first child's
                    // runtime type name as the table and the parent-key property's name as the
                    // column, so the inserts below replace those rows rather than add to them.
                    DataContext.UserDatabaseConnection.Execute("DELETE FROM '" + subTypes[0].GetType().Name + "' where " +
                                                               keyValuePair.Key.PrimaryKeyPropertyInfo.Name + " = ?", record.ID);
                    foreach (var prop in subTypes)
                    {
                        // The parent key comes from the parent's ID, not from the parsed data.
                        keyValuePair.Key.PrimaryKeyPropertyInfo.SetValue(prop, record.ID);

                        if (keyValuePair.Key.ForeignKeyPropertyInfo != null)
                        {
                            var foreignKeyPropInfo = keyValuePair.Key.ForeignKeyPropertyInfo;

                            // HasForeignKey sets the key and guid properties together, so the guid
                            // property is present whenever this branch runs; the lookup table is
                            // the type name it recorded.
                            var foreignKeyIDGuid = (string) keyValuePair.Key.ForeignKeyGuidPropertyInfo.GetValue(prop);
                            if (!string.IsNullOrEmpty(foreignKeyIDGuid))
                            {
                                // The ID is read for each child, so a guid with no matching
                                // row yields 0 for this child only.
                                int id = DataContext.UserDatabaseConnection.ExecuteScalar<int>("SELECT ID from '" + keyValuePair.Key.Name +
                                                                        "' WHERE SyncGuid = ?",
                                                                        foreignKeyIDGuid);
                                foreignKeyPropInfo.SetValue(prop, id);
                            }
                        }

                        DataContext.UserDatabaseConnection.Insert(prop);
                        ObjectHasBeenWritten(prop);
                    }

                    // Recurses: the child configuration treats these children as its roots, so
                    // their own collections, such as a field's option values, are written with
                    // each child's ID as their parent key. The same handler is passed down, so
                    // every level reports through it.
                    keyValuePair.Key.WriteToDb(subTypes, ObjectWritten);
                }
            }
        }

        private void ObjectHasBeenWritten(object complexObject)
        {
            if (ObjectWritten != null)
                ObjectWritten(complexObject);
        }

        public event ComplexObjectWrittenEvent ObjectWritten;

        protected abstract IEnumerable<IEnumerable<TObject>> GetRootObjects();
        protected abstract IList GetSubTypes(TObject rootObject, IComplexChildObjectConfiguration childObjectConfig);
    }
}
