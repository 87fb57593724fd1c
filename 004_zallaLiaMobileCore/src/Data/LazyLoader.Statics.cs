namespace zallaLia.Mobile.Core.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Cirrious.CrossCore;
    using Database;
    using Local;

    /// <summary>
    /// Base for the generic loaders that fill a record's child collections with deferred queries;
    /// the static helpers find and build those loaders per record type.
    /// </summary>
    internal abstract class LazyLoader
    {
        /// <summary>
        /// Keyed by record type and filled on first use; access is guarded by a lock, but
        /// concurrent first calls for the same type may each build and store the list.
        /// </summary>
        protected static Dictionary<Type, List<LazyRelation>> LazyLoadingPropertyCache =
            new Dictionary<Type, List<LazyRelation>>();

        private static readonly object LazyLoadingPropertyCacheLock = new object();

        #region Statics
        /// <summary>
        /// This method uses reflection to find properties that have entity framework-like foreign key attributes.
        /// uses those attributes to assemble the relations.
        /// </summary>        
        private static IEnumerable<LazyRelation> GetLazyLoadingProperties(Type type)
        {
            List<LazyRelation> list;
            // Reflection runs once per type; later calls reuse the cached relation list, including
            // an empty one.
            lock (LazyLoadingPropertyCacheLock)
            {
                if (LazyLoadingPropertyCache.TryGetValue(type, out list))
                {
                    return list;
                }
            }

            // A relation is a generic collection property whose element type implements IRecord
            // and has a property with a ForeignKey attribute pointing back at this type.
            list = type
                .GetProperties()
                .Where(property =>
                    property.PropertyType.GetInterfaces().Contains(typeof(IEnumerable)) &&
                    property.PropertyType.GetTypeInfo().IsGenericType &&
                    property.PropertyType.GetGenericArguments().First().GetInterfaces().Contains(typeof(IRecord)))
                .Select(property => new
                {
                    property,
                    propertyType = property.PropertyType.GetGenericArguments().First()
                })
                .SelectMany(a =>
                    a.propertyType.GetProperties(), (a, foreignProperty) => new { a, foreignProperty })
                .Select(a => new
                {
                    mp = a,
                    attribute = a.foreignProperty.GetCustomAttributes(typeof(ForeignKeyAttribute), false).FirstOrDefault() as ForeignKeyAttribute
                })
                .Where(a => a.attribute != null && a.attribute.Type == type)
                .Select(a => new LazyRelation
                {
                    LocalNavigationProperty = a.mp.a.property,
                    ForeignProperty = a.mp.foreignProperty,
                    LocalKeyProperty = type.GetProperty(a.attribute.ColumnName)
                })
                .ToList();

            // An empty list is cached as well, so types without relations skip the reflection on
            // later calls.
            lock (LazyLoadingPropertyCacheLock)
            {
                LazyLoadingPropertyCache[type] = list;
            }
            return list;
        }

        /// <summary>
        /// Builds a LazyLoader&lt;T&gt; for the collection's element type, with a SQL query
        /// filtered on the foreign key column and a provider that reads the parent's key when the
        /// query runs.
        /// </summary>
        private static LazyLoader GetLazyLoader(LazyRelation relation, IDomeSqliteConnection connection, IRecord record)
        {
            var foreignModelType = relation.LocalNavigationProperty.PropertyType.GetGenericArguments().First();
            var loaderType = typeof(LazyLoader<>).MakeGenericType(foreignModelType);

            // our foreign key is defined by an Attribute on the foreign property,
            // which looks something like this:
            // [ForeignKey(typeof(Project), "ProjectID")]
            // which means we are looking for a property that matches the other type's declaring type's name and our name
            // this write raw sql in the form of: SELECT * FROM "Project" WHERE "ProjectID" = ?;
            var sql = $"SELECT * FROM \"{relation.ForeignProperty.DeclaringType.Name}\" WHERE \"{relation.ForeignProperty.Name}\" = ?;";

            // value provider lambda returns foreign key of the parent object. The value gets fetched at a lazy manner
            // we use LocalKeyProperty.GetValue when parent needs the value (bound value may change any time - until collection gets lazy loaded)
            Func<int> valueProvider = () => (int)relation.LocalKeyProperty.GetValue(record);

            // The constructor is picked by argument types at runtime, so LazyLoader<T> must accept
            // (connection, sql, Func<int>) in that order or this throws.
            return (LazyLoader)Activator.CreateInstance(loaderType, connection, sql, valueProvider);
        }

        /// <summary>
        /// This will iterate through the lazy loading properties found on the passed in object and
        /// assign query objects to those properties, allowing future reads to go back against the DB.
        /// </summary>
        /// <param name="record"></param>
        /// <param name="connection"></param>
        public static void FillLazyLoaders(IRecord record, IDomeSqliteConnection connection)
        {
            // Replaces every relation collection on the record with a loader, overwriting whatever
            // the property held before.
            foreach (var relation in GetLazyLoadingProperties(record.GetType()))
            {
                var lazyLoader = GetLazyLoader(relation, connection, record);
                relation.LocalNavigationProperty.SetValue(record, lazyLoader);
            }
        }

        /// <summary>
        /// Resolves a single related record through the id returned by the selector; a null id
        /// gives null without touching the repository.
        /// </summary>
        public static TForeignModel Getter<TLocalModel, TForeignModel>(TLocalModel model, Func<TLocalModel, int?> selector)
            where TLocalModel : class, IRecord, new()
            where TForeignModel : class, IRecord, new()
        {
            var id = selector(model);
            if (id == null)
            {
                return null;
            }

            var repository = Mvx.Resolve<IRepository<TForeignModel>>();

            // The subsequent query need to be resolved against the repository directly
            // we don't want to go through any sync locked synced repositories.
            // We are riding on the readlock already allowing for the concurrent query. Resolving the sync repository will double lock and break.
            // At face value it looks like a bad idea to do that but it ultimately will cause a better user experience
            
            return repository.Get(id.Value);            
        }
        #endregion

        #region Methods
        /// <summary>
        /// Looks up one related record by the named property and value through the plain
        /// repository, the same way Getter does.
        /// </summary>
        public static TForeignModel PropertyGetter<TForeignModel>(string foreignPropertyName, int? value) where TForeignModel : class, IRecord, new()
        {
            var repository = Mvx.Resolve<IRepository<TForeignModel>>();

            // The subsequent query need to be resolved against the repository directly
            // we don't want to go through any sync locked synced repositories.
            // We are riding on the readlock already allowing for the concurrent query. Resolving the sync repository will double lock and break.
            // At face value it looks like a bad idea to do that but it ultimately will cause a better user experience
            return repository.Get(foreignPropertyName, value);            
        }
        #endregion
    }
}
