/*
 * Writes downloaded sync objects into the local user database inside one transaction per session.
 * Each object's record name is mapped to a model type by reflection, its string data is copied
 * into typed properties, and the row found by SyncGuid is inserted or updated. Foreign-key columns
 * are filled by looking up the related record's local ID. When that record has not arrived yet,
 * the object is buffered, indexed by the awaited SyncGuid, and released once that record is saved.
 * Callers run BeginSession, then WriteSyncObject for each object, then EndSession, which deletes
 * still-buffered rows and commits, or CancelSession, which rolls back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Database;
using zallaLia.Mobile.Core.Extensions;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using PropertyForeignKeyPair = System.Collections.Generic.KeyValuePair<System.Reflection.PropertyInfo, zallaLia.Mobile.Core.Data.SyncForeignKeyAttribute>;
using Newtonsoft.Json.Linq;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    internal class SyncObjectWriter : ISyncObjectWriter
    {
        #region Lifecyle

        /// <summary>
        /// The connection starts as the data context's user database connection;
        /// BeginSession(connection) can replace it for a session.
        /// </summary>
        public SyncObjectWriter(IDataContext dataContext, IAppLoggerService appLoggerService)
        {
            _dataContext = dataContext;
            _connection = dataContext.UserDatabaseConnection;
            _appLoggerService = appLoggerService;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Static, so every writer shares it and ClearCaches never empties it; keys have the form
        /// "{sourceFullName}-{destinationFullName}-{relationName}".
        /// </summary>
        private static readonly Dictionary<string, PropertyInfo> RelatedPropertyCache
            = new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// Properties with these names are never set from incoming data: ID is the local key, and
        /// SyncGuid is assigned from the sync object itself.
        /// </summary>
        private static readonly string[] IgnoredFieldNames = new[] { "ID", "SyncGuid" };

        /// <summary>
        /// Failed lookups are cached as null too, so an unknown record name scans the assembly only
        /// once per writer.
        /// </summary>
        private readonly Dictionary<string, Type> _typeCache = new Dictionary<string, Type>();
        private IDomeSqliteConnection _connection;
        private IAppLoggerService _appLoggerService;
        private readonly IDataContext _dataContext;
        /// <summary>
        /// Holds objects that were saved with at least one unresolved relation; a fresh set is
        /// created by each BeginSession.
        /// </summary>
        private HashSet<BufferedSyncObject> _objectBuffer = new HashSet<BufferedSyncObject>();
        /// <summary>
        /// Maps a record's SyncGuid string to its local row ID. Only CancelSession clears it, so
        /// entries survive EndSession into later sessions.
        /// </summary>
        private readonly Dictionary<string, int> _guidCache = new Dictionary<string, int>();
        private string _stringGuid;
        /// <summary>
        /// Accumulates "(U)id, " and "(D)id, " markers for the breadcrumb across every session of
        /// this writer.
        /// </summary>
        private string _unresolvedLog = string.Empty;

        /// <summary>
        /// Holds the last object built by TryResolveRelations; CheckBuffer uses its own loop
        /// variable of the same name instead.
        /// </summary>
        private BufferedSyncObject bufferedObject;

        /// <summary>
        /// Per-type property lists and per-property SyncRoot flags, both reset by ClearCaches when
        /// a session ends.
        /// </summary>
        private readonly Dictionary<Type, List<PropertyInfo>> _cachedProperties
           = new Dictionary<Type, List<PropertyInfo>>();

        private readonly Dictionary<PropertyInfo, bool> _cachedAttributes = new Dictionary<PropertyInfo, bool>();
        /// <summary>
        /// Per-type SyncID property, stored as null when the type has none.
        /// </summary>
        private readonly Dictionary<Type, PropertyInfo> _syncIdCache = new Dictionary<Type, PropertyInfo>();

        /// <summary>
        /// Keyed by the SyncGuid string of a record not yet written; each entry lists the buffered
        /// objects waiting for it and the relation that points at it.
        /// </summary>
        private readonly Dictionary<string, List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>>> _bufferCache
                = new Dictionary<string, List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>>>();

        #endregion

        #region Properties

        public IRecord SyncRoot { get; set; }

        #endregion

        #region Events

        public event WriterObjectEvent WroteObject;

        #endregion

        #region Methods

        public void BeginSession()
        {
            BeginSession(_connection);
        }

        /// <summary>
        /// Must be followed by EndSession or CancelSession, which commit or roll back this
        /// transaction. _bufferCache and _guidCache are not reset here.
        /// </summary>
        public void BeginSession(IDomeSqliteConnection connection)
        {
            _connection = connection;
            _objectBuffer = new HashSet<BufferedSyncObject>();
            _connection.BeginTransaction();
        }

        /// <summary>
        /// Any object still buffered here never received its related record. The object's own
        /// row is deleted by SyncGuid, and the object is then removed from the buffer.
        /// </summary>
        public void CheckBuffer() {
            if (_objectBuffer.Count > 0) {
                // ToArray is needed because DebufferObject removes items from the set being looped
                // over.
                foreach (var bufferedObject in _objectBuffer.ToArray()) {
                    // Deleted once, however many of its relations stayed unresolved.
                    _connection.Execute(string.Format("DELETE FROM \"{0}\" WHERE SyncGuid = ?;", bufferedObject.SyncType.Name),
                        bufferedObject.SyncGuid);
                    // Each relation still unresolved gets its own warning event and its own (U)
                    // marker.
                    foreach (var relation in bufferedObject.UnresolvedRelations) {
                        var syncObject = new SyncObject() {
                            SyncGuid = relation.SyncGuid,
                            TransactionID = bufferedObject.TransactionID,
                            RecordName = relation.RecordName
                        };
                        Type syncType = ResolveType(relation.RecordName);

                        _appLoggerService?.TrackAppEvent("Deleted buffered orphaned sync object - Record Name: " + syncObject.RecordName + ", " +
                            string.Format("Transaction ID: {0}, ", syncObject.TransactionID) +
                            "Type: " + syncType.Name, LoggerLevel.Warn);

                        _unresolvedLog += string.Format("(U){0}, ", syncObject.TransactionID);
                    }
                    // Clearing first lets the object pass DebufferObject's check that no relations
                    // remain.
                    bufferedObject.UnresolvedRelations.Clear();
                    DebufferObject(bufferedObject);
                }

                if (_unresolvedLog != string.Empty) {
                    _appLoggerService?.TrackAppAddBreadcrumb("Download Sync", "Deleting Objects - Tran ID's': " + _unresolvedLog, LoggerLevel.Warn);
                }
            }
        }

        /// <summary>
        /// CheckBuffer runs before Commit so the orphan deletions land in the same transaction; the
        /// per-type caches are dropped afterwards.
        /// </summary>
        public void EndSession()
        {
            CheckBuffer();
            _connection.Commit();
            ClearCaches();
        }

        /// <summary>
        /// Rolling back invalidates the IDs written in this session, so the guid map and the buffer
        /// index are cleared as well.
        /// </summary>
        public void CancelSession()
        {
            _objectBuffer.Clear();
            _objectBuffer = new HashSet<BufferedSyncObject>();
            _connection.Rollback();
            _guidCache.Clear();
            _bufferCache.Clear();
            ClearCaches();
        }

        private void ClearCaches()
        {
            _cachedProperties.Clear();
            _cachedAttributes.Clear();
            _syncIdCache.Clear();
        }

        /// <summary>
        /// Only deletions may carry an empty SyncGuid, since they are matched by ObjectID.
        /// AmbiguousSyncRelationship passes through unchanged; any other failure is wrapped in
        /// ObjectWriterException together with the offending sync object.
        /// </summary>
        public void WriteSyncObject(SyncObject syncObject)
        {
            Type syncType = ResolveType(syncObject.RecordName);
            if (syncType == null)
                throw new InvalidOperationException($"Unknown type {syncObject.RecordName}");

            if (syncObject.SyncGuid == Guid.Empty && !syncObject.IsDeletion)
                throw new FormatException($"Received invalid SyncGuid for {syncObject.RecordName} (transaction #{syncObject.TransactionID}).");

            try
            {
                // Deletion Flag
                if (syncObject.IsDeletion) {
                    DeleteObjectInternal(syncObject, syncType);

                    _appLoggerService?.TrackAppEvent("Deleted sync object marked as IsDeletion - Record Name: " + syncObject.RecordName + ", " +
                        string.Format("Transaction ID: {0}, ", syncObject.TransactionID) +
                        "Type: " + syncType.Name, LoggerLevel.Warn);

                    _unresolvedLog += string.Format("(D){0}, ", syncObject.TransactionID);
                }
                else {// Insert, Modify, or Override
                    WriteObjectInternal(syncObject, syncType);
                }
            }
            catch (AmbiguousSyncRelationship)
            {
                // Do not log as we log when this exception instance is created.  This save a bit of processing
                // cost.
                throw;
            }
            catch (Exception ex)
            {
                throw new ObjectWriterException(syncObject, ex);
            }
        }

        /// <summary>
        /// The row is saved before its relations are filled, because TryFillRelation updates it by
        /// SyncGuid in SQL. Saving also releases buffered objects waiting on this SyncGuid. The
        /// guid-to-ID entry is added last, so those released objects look this row up through the
        /// data context rather than the cache.
        /// </summary>
        private void WriteObjectInternal(SyncObject syncObject, Type syncType)
        {
            var instance = (ISyncObject) Activator.CreateInstance(syncType);
            instance.SyncGuid = syncObject.SyncGuid.ToString();

            WriteDataToInstance(instance, syncType, syncObject);

            // Before saving - parse and thus validate
            if (instance is IComplexObject)
                JToken.Parse((instance as IComplexObject).Body);

            SaveObject(instance, syncType);

            BufferedSyncObject unresolvedObject = TryResolveRelations(instance, syncType, syncObject);
            if (unresolvedObject != null)
                BufferObject(unresolvedObject);

            WroteObject?.Invoke(this, new WriterObjectEventArgs(instance));

            IRecord record = (IRecord)instance;
            // Lets later relations that point to this record skip the database lookup.
            _guidCache[instance.SyncGuid] = record.ID;
        }

        /// <summary>
        /// Deletions match SyncID against ObjectID rather than SyncGuid, so the type must declare a
        /// SyncID property. A missing row simply deletes nothing and raises no error.
        /// </summary>
        private void DeleteObjectInternal(SyncObject syncObject, Type syncType)
        {
            if(Cirrious.CrossCore.ReflectionExtensions.GetProperty(syncType, "SyncID") == null) {

                var message = "Unable to process deletion due to NULL sync ID - Record Name: " + syncObject.RecordName + ", " +
                    string.Format("Transaction ID: {0})", syncObject.TransactionID);

                _appLoggerService?.TrackAppError(message, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                throw new InvalidOperationException(message);
            }

            var updateStatement = string.Format("DELETE FROM \"{0}\" WHERE SyncID = ?;", syncType.Name);

            _connection.Execute(updateStatement, syncObject.ObjectID);
        }

        /// <summary>
        /// ExecuteScalar yields 0 when no row has this SyncGuid, which selects Insert. Otherwise
        /// the existing ID is copied onto the instance so that Update targets that row.
        /// </summary>
        private void SaveObject(ISyncObject instance, Type syncType)
        {
            var findIdStatement =
                string.Format("SELECT \"ID\" FROM \"{0}\" WHERE \"SyncGuid\" = ?;", syncType.Name);
            var id = _connection.ExecuteScalar<int>(findIdStatement, instance.SyncGuid);
            if (id == 0)
                _connection.Insert(instance, syncType);
            else
            {
                ((IRecord) instance).ID = id;
                _connection.Update(instance, syncType);
            }
            // Saving this record may satisfy objects buffered earlier that point to its SyncGuid.
            TryWriteRelatedBufferedObjects(instance);
        }

        /// <summary>
        /// Returns null when there are no relations or all of them were filled, otherwise a
        /// buffered object holding only the failed ones. For example, with relations to A (already
        /// stored) and B (not yet received), A's column is set now and the object is returned with
        /// B unresolved.
        /// </summary>
        private BufferedSyncObject TryResolveRelations(ISyncObject instance, Type syncType, SyncObject syncObject)
        {
            //  Container layers could be null from server response.
            IEnumerable<SyncObjectRelation> relations = syncObject.Relations ?? new List<SyncObjectRelation>();

            // Materialized once because the relations are enumerated twice below.
            relations = relations.ToList();

            if (!relations.Any())
                return null;

            TryWriteRelatedBufferedObjects(instance);

            // Properties are resolved for every relation before any column is written, so an
            // ambiguous mapping throws before any update runs.
            var properties = new Dictionary<string, PropertyInfo>();
            foreach (SyncObjectRelation relation in relations)
            {
                Type relationType = ResolveType(relation.RecordName);
                PropertyInfo propertyInfo
                    = GetRelatedProperty(syncType, relationType, relation.RelationName, instance.SyncGuid);
                properties[RelationKey(relation)] = propertyInfo;
            }

            bufferedObject = new BufferedSyncObject(syncType, instance.SyncGuid, properties, syncObject.TransactionID);
            // Set to false once any relation fails, which makes the method return the buffered
            // object.
            bool unresolved = true;
            foreach (SyncObjectRelation relation in relations)
            {
                if (!TryFillRelation(relation, instance.SyncGuid, bufferedObject.PropertyInfo[RelationKey(relation)], syncType))
                {
                    unresolved = false;
                    bufferedObject.UnresolvedRelations.Add(relation);
                }
            }
            if (!unresolved)
                return bufferedObject;

            // Relation was resolved.
            return null;
        }

        /// <summary>
        /// Looks up the related record's local ID first in _guidCache and then through the data
        /// context, caching any hit, and returns false when the record isn't stored yet. On success
        /// it writes that ID into the property's column of the row with the given SyncGuid. An
        /// unknown relation type throws.
        /// </summary>
        private bool TryFillRelation(SyncObjectRelation relation, string syncGuid, PropertyInfo propertyInfo, Type syncType) {

            var relationType = ResolveType(relation.RecordName);
            if (relationType == null) {

                var message = "Couldn't resolve relation record type - Record Name: " + relation.RecordName;

                _appLoggerService?.TrackAppError(message, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                throw new InvalidOperationException(message);
            }

            _stringGuid = relation.SyncGuid.ToString();

            int id;
            if (!_guidCache.TryGetValue(_stringGuid, out id))
            {
                IRecord relatedRecord = _dataContext.GetRecordFromDatabase(relationType,
                    relation.SyncGuid);
                if (relatedRecord == null)
                    return false;
                id = relatedRecord.ID;


                _guidCache[_stringGuid] = id;
            }

            var updateStatement = string.Format("UPDATE \'{0}\' SET {1} = ? WHERE SyncGuid = ?",
                        syncType.Name, propertyInfo.Name);
            _connection.Execute(updateStatement, id, syncGuid);

            return true;
        }

        // ReSharper disable once CyclomaticComplexity
        private void TryWriteRelatedBufferedObjects(ISyncObject instance)
        {
            // Loops over a copy of the waiting list because DeBufferRelation removes entries from
            // the cached list. A relation that still cannot be filled here throws, since the
            // record it waits for has just been saved.
            IEnumerable<KeyValuePair<BufferedSyncObject, SyncObjectRelation>> dependents
                = GetRelatedBufferedObjects(instance);

            foreach (KeyValuePair<BufferedSyncObject, SyncObjectRelation> pair in dependents)
            {
                BufferedSyncObject dependentSyncObject = pair.Key;
                SyncObjectRelation dependentRelation = pair.Value;

                DeBufferRelation(dependentSyncObject, dependentRelation);

                if (!TryFillRelation(dependentRelation, dependentSyncObject.SyncGuid,
                    dependentSyncObject.PropertyInfo[RelationKey(dependentRelation)],
                    dependentSyncObject.SyncType))
                {
                    var message = "Sync relation unresolvable - Record Name: " 
                        + dependentRelation.RecordName + ", Sync Type: " + dependentSyncObject.SyncType.Name;

                    _appLoggerService?.TrackAppError(message, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                    throw new InvalidOperationException(message);
                }

                // The object leaves the buffer only once its last relation is filled.
                if (!dependentSyncObject.UnresolvedRelations.Any())
                    DebufferObject(dependentSyncObject);
            }
        }

        /// <summary>
        /// Candidates are properties marked with SyncForeignKeyAttribute whose Type equals the
        /// destination and whose Name is null or equals the relation name. Exactly one must match,
        /// so zero or several matches throw AmbiguousSyncRelationship. Only successful lookups are
        /// cached; syncGuid is used only in the exception.
        /// </summary>
        private PropertyInfo GetRelatedProperty(Type sourceType, Type destinationType, string relationName, string syncGuid)
        {
            var cacheKey = $"{sourceType.FullName}-{destinationType.FullName}-{relationName}";
            PropertyInfo result;
            if (RelatedPropertyCache.TryGetValue(cacheKey, out result))
                return result;

            List<PropertyInfo> candidates = sourceType.GetProperties()
                .Select(property => new PropertyForeignKeyPair(
                    property, property.GetCustomAttributes(typeof(SyncForeignKeyAttribute), false)
                                           .FirstOrDefault() as SyncForeignKeyAttribute))
                .Where(a => a.Value != null && a.Value.Type == destinationType &&
                            (a.Value.Name == null || a.Value.Name == relationName))
                .Select(a => a.Key)
                .ToList();

            if (candidates.Count() != 1)
            {
                var ex = new AmbiguousSyncRelationship(sourceType, destinationType, relationName, candidates, syncGuid);

                _appLoggerService?.TrackAppError(ex, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                throw ex;
            }


            result = candidates.First();
            RelatedPropertyCache[cacheKey] = result;
            return result;
        }

        private static string RelationKey(SyncObjectRelation relation)
        {
            // Combines the target SyncGuid with the relation name, so two relations to the same
            // record under different names, such as "<guid>|Owner" and "<guid>|Editor", keep
            // separate properties.
            return relation.SyncGuid.ToString() + "|" + relation.RelationName;
        }

        /// <summary>
        /// Matches on the simple type name within the assembly that defines IRecord, taking the
        /// first match, or null when there is none.
        /// </summary>
        private Type ResolveType(string name)
        {
            Type result;
            if (!_typeCache.TryGetValue(name, out result))
            {
                result = typeof(IRecord).GetTypeInfo().Assembly.GetTypes()
                    .FirstOrDefault(assemblyType => assemblyType.Name == name);
                _typeCache[name] = result;
            }
            return result;
        }

        /// <summary>
        /// Properties with SyncRootAttribute take SyncRoot.ID, so SyncRoot must be set before
        /// writing such types. Other writable properties are set only when the data has a key with
        /// exactly their name; absent keys leave the defaults. If the type has a SyncID property,
        /// it receives the sync object's ObjectID.
        /// </summary>
        private void WriteDataToInstance(object instance, Type syncType, SyncObject syncObject)
        {
            Dictionary<string, string> data = syncObject.Data;

            if (!_cachedProperties.ContainsKey(syncType))
                _cachedProperties.Add(syncType, syncType.GetProperties().ToList());

            foreach (PropertyInfo property in _cachedProperties[syncType])
            {
                if (!_cachedAttributes.ContainsKey(property))
                    _cachedAttributes.Add(
                        property,
                        property.GetCustomAttributes(typeof(SyncRootAttribute), false).Any());

                if (_cachedAttributes[property])
                    // Root object.
                    property.SetValue(instance, SyncRoot.ID, null);

                else if (!IgnoredFieldNames.Contains(property.Name) &&
                         data.Keys.Contains(property.Name) && property.CanWrite)
                {
                    property.SetValue(instance, ConvertToType(property.PropertyType, data[property.Name]), null);
                }
            }

            if (!_syncIdCache.ContainsKey(syncType))
                _syncIdCache.Add(syncType, Cirrious.CrossCore.ReflectionExtensions.GetProperty(syncType, "SyncID"));

            if (_syncIdCache[syncType] != null)
                _syncIdCache[syncType].SetValue(instance, syncObject.ObjectID, null);
        }

        /// <summary>
        /// Null input returns null for any type. Numbers are parsed with Convert or the invariant
        /// culture. Enums and nullable enums come from integer strings, so "2" becomes the member
        /// with value 2. Both DateTime and DateTime? require exactly "yyyy-MM-dd HH:mm:ss".
        /// Unlisted types, such as decimal or Guid, throw InvalidCastException.
        /// </summary>
        private static object ConvertToType(Type type, string stringRepresentation)
        {
            // ReSharper disable once CyclomaticComplexity
            if (stringRepresentation == null)
                return null;
            if (type == typeof(string))
                return stringRepresentation;
            if (type == typeof(int))
                return Convert.ToInt32(stringRepresentation);
            // Only "1" or any casing of "true" gives true; every other text, such as "0" or "yes",
            // gives false.
            if (type == typeof(bool))
                return stringRepresentation == "1" || stringRepresentation.ToLower() == "true";
            if (type.GetTypeInfo().IsEnum)
                return Enum.ToObject(type, Convert.ToInt32(stringRepresentation));
            if (type == typeof(DateTime))
                return DateTime.ParseExact(stringRepresentation, "yyyy-MM-dd HH:mm:ss",
                                            System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(DateTime?))
                return DateTime.ParseExact(stringRepresentation, "yyyy-MM-dd HH:mm:ss",
                                            System.Globalization.CultureInfo.InvariantCulture);
            if (type == typeof(double))
                 return Convert.ToDouble(stringRepresentation, CultureInfo.InvariantCulture);
            if (type == typeof(float))
                return float.Parse(stringRepresentation, CultureInfo.InvariantCulture);
            if (type == typeof(int?))
                return Convert.ToInt32(stringRepresentation);
            if (type == typeof(long))
                return Convert.ToInt64(stringRepresentation);
            if (type.IsNullableEnum())
            {
                int intValue = Convert.ToInt32(stringRepresentation);
                return Enum.ToObject(Nullable.GetUnderlyingType(type), intValue);
            }
            throw new InvalidCastException($"Invalid sync type conversion - Source: {stringRepresentation}, Destination Type: {type}");
        }

        /// <summary>
        /// Returns a copy so callers can loop while the cached list is edited; the result is empty
        /// when nothing waits on this SyncGuid.
        /// </summary>
        private IEnumerable<KeyValuePair<BufferedSyncObject, SyncObjectRelation>> GetRelatedBufferedObjects(ISyncObject instance)
        {
            List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>> result;
            if (_bufferCache.TryGetValue(instance.SyncGuid, out result))
                return result.ToList();

            return new List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>>();
        }

        /// <summary>
        /// Indexes the object once per unresolved relation under the SyncGuid it waits for, so an
        /// object waiting on two records appears in two lists.
        /// </summary>
        private void BufferObject(BufferedSyncObject bufferedObject)
        {
            if (bufferedObject == null)
                throw new ArgumentNullException("bufferedObject");

            _objectBuffer.Add(bufferedObject);

            foreach (SyncObjectRelation unresolvedRelation in bufferedObject.UnresolvedRelations)
            {
                string key = unresolvedRelation.SyncGuid.ToString();
                List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>> dependents;
                if (!_bufferCache.TryGetValue(key, out dependents))
                {
                    dependents = new List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>>();
                    _bufferCache[key] = dependents;
                }
                dependents.Add(new KeyValuePair<BufferedSyncObject, SyncObjectRelation>(
                    bufferedObject, unresolvedRelation));
            }
        }

        /// <summary>
        /// Throws if any relation is still unresolved, so callers must fill or clear them all
        /// first.
        /// </summary>
        private void DebufferObject(BufferedSyncObject dependentSyncObject)
        {
            int relationCount = dependentSyncObject.UnresolvedRelations.Count();
            if (relationCount > 0)
            {
                var ex = new InvalidOperationException(
                    $"Buffered items still remain - Sync Type: {dependentSyncObject.SyncType.Name}, " +
                    $"Count: {relationCount}");

                _appLoggerService?.TrackAppError(ex, null, LoggerConstants.SyncTags, LoggerConstants.SyncBreadcrumbs);

                throw ex;
            }

            _objectBuffer.Remove(dependentSyncObject);
        }

        /// <summary>
        /// Removes the relation from the object, and removes the object's entry from the list under
        /// the target SyncGuid. First throws if no entry for this object is found.
        /// </summary>
        private void DeBufferRelation(BufferedSyncObject dependentSyncObject,
                                      SyncObjectRelation dependentRelation)
        {
            dependentSyncObject.UnresolvedRelations.Remove(dependentRelation);
            List<KeyValuePair<BufferedSyncObject, SyncObjectRelation>> dependents
                = _bufferCache[dependentRelation.SyncGuid.ToString()];
            dependents.Remove(dependents.First(value => value.Key.SyncGuid == dependentSyncObject.SyncGuid));
        }

        #endregion
    }
}
