/*
 * Writes the children stored as JSON in the Body column of one root table, then marks those rows
 * done. Root rows are those that match the caller's filter, are unprocessed and still have a body.
 * They are read lazily in pages of BatchSize, and each row is parsed into the collection that each
 * child configuration expects. After the base write finishes, matching rows are flagged processed
 * and their bodies cleared.
 */
using System.Collections;
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using Newtonsoft.Json;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    internal class ComplexObjectConfigurator<TObject> : BaseComplexObjectConfigurator<TObject>
        where TObject : class, IRecord, ISyncObject, IComplexObject, new()
    {
        private readonly string _selectStatement;
        private readonly string _typeName;

        public ComplexObjectConfigurator(IDataContext dataContext, string selectStatement) : base(dataContext)
        {
            _selectStatement = selectStatement;
            _typeName = typeof(TObject).Name;
        }

        private string ProcessedString()
        {
            // For Record this gives " AND 'Record'.Processed = 0 AND 'Record'.Body is not null",
            // appended after the caller's filter, so that filter must already open a WHERE clause.
            return string.Format(" AND '{0}'.Processed = 0 AND '{0}'.Body is not null", _typeName);
        }

        protected override IEnumerable<IEnumerable<TObject>> GetRootObjects()
        {
            // The total is counted once before paging. For 2500 matching rows the loop yields
            // pages at offsets 0, 1000 and 2000, each queried only when the caller's foreach
            // reaches it.
            int totalRecords = DataContext.UserDatabaseConnection.ExecuteScalar<int>(
                string.Format("SELECT COUNT(*) FROM '{0}' {1} {2}", _typeName, _selectStatement,
                              ProcessedString()));
            int count = 0;
            while (count < totalRecords)
            {
                var query = string.Format("SELECT '{0}'.* FROM {0} {1} {2} LIMIT ? OFFSET ?", _typeName,
                                          _selectStatement, ProcessedString());

                var result = DataContext.UserDatabaseConnection.Query<TObject>(query, BatchSize, count);

                yield return result;

                count += BatchSize;
            }
        }

        protected override IList GetSubTypes(TObject record, IComplexChildObjectConfiguration childObjectConfig)
        {
            if (!SubConfigurations.ContainsKey(childObjectConfig))
                return null;

            // The whole body is parsed as the configured property's type, such as Record's Fields
            // collection type, so the body is expected to hold that child list itself.
            return (IList) JsonConvert.DeserializeObject(record.Body, SubConfigurations[childObjectConfig].PropertyType);
        }

        private void SetAllRootObjectsToProcessed()
        {
            var savePoint = DataContext.UserDatabaseConnection.SaveTransactionPoint();

            // Uses the filter without the Processed and Body conditions, so every row the filter
            // matches is flagged, not only the pages just read.
            string query = string.Format("UPDATE '{0}' SET Processed = 1 where ID in (SELECT '{0}'.ID FROM {0} {1}) AND Processed != 1; ", _typeName, _selectStatement);

            DataContext.UserDatabaseConnection.Execute(query);

            DataContext.UserDatabaseConnection.Release(savePoint);
        }

        private void SetBodyObjectToNull()
        {
            var savePoint = DataContext.UserDatabaseConnection.SaveTransactionPoint();

            // Clears bodies of the rows matched by the select statement only.
            string query = string.Format("UPDATE '{0}' SET Body = null WHERE ID in (SELECT '{0}'.ID FROM {0} {1}) AND Body is not null;", _typeName, _selectStatement);

            DataContext.UserDatabaseConnection.Execute(query);

            DataContext.UserDatabaseConnection.Release(savePoint);
        }
    
        public override void WriteToDatabase(ComplexObjectWrittenEvent writerEvent = null)
        {
            // Flags change only after every page is read; flipping Processed during paging would
            // shrink the matched set and make later offsets skip rows.
            base.WriteToDatabase(writerEvent);
            SetAllRootObjectsToProcessed();

            SetBodyObjectToNull();
        }
    }
}
