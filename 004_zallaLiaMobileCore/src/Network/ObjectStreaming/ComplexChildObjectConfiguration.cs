/*
 * Configures one level of child objects below a parent and writes them when the parent's writer
 * hands them over. The constructor records the property that links a child to its parent.
 * HasForeignKey names a guid property whose value is looked up in another table to fill an integer
 * key. WriteToDb stores the children as this level's only batch and reruns the base write loop
 * over them. Grandchildren are read from each child's property instead of being parsed from JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Network.ObjectStreaming
{
    internal class ComplexChildObjectConfiguration<TObject> : BaseComplexObjectConfigurator<TObject>,
                                                              IComplexChildObjectConfiguration
        where TObject : class, IRecord, ISyncObject, IComplexObjectChild, new()
    {
        public PropertyInfo PrimaryKeyPropertyInfo { get; private set; }
        public PropertyInfo ForeignKeyPropertyInfo { get; private set; }
        public PropertyInfo ForeignKeyGuidPropertyInfo { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Caches type names per type argument; Name holds the name from the latest HasForeignKey
        /// call, which is the table the base loop searches by SyncGuid.
        /// </summary>
        private readonly Dictionary<System.Type, string> _typeNames = new Dictionary<System.Type, string>();

        public ComplexChildObjectConfiguration(Expression<Func<TObject, int>> func, IDataContext dataContext) : base(dataContext)
        {
            PrimaryKeyPropertyInfo = ReflectionHelper.GetPropertyFromExpression(func);
        }

        public void HasForeignKey<TType>(Expression<Func<TObject, int?>> foreignKeyLookup,Expression<Func<TObject, string>> foriegnKeyGuidLookup)
        {
            ForeignKeyPropertyInfo = ReflectionHelper.GetPropertyFromExpression(foreignKeyLookup);
            ForeignKeyGuidPropertyInfo = ReflectionHelper.GetPropertyFromExpression(foriegnKeyGuidLookup);
            var type = typeof(TType);
            if (!_typeNames.ContainsKey(type))
            {
                _typeNames.Add(type, type.Name);}
            Name = _typeNames[type];
        }

        private IEnumerable<TObject> _subCollection;

        protected override IEnumerable<IEnumerable<TObject>> GetRootObjects()
        {
            var list = new List<IEnumerable<TObject>>();
            // Wraps the stored children as one batch, so WriteToDb must set them before the base
            // loop calls this.
            list.Add(_subCollection);
              
            return list;
        }

        protected override IList GetSubTypes(TObject rootObject, IComplexChildObjectConfiguration childObjectConfig)
        {
            if (!SubConfigurations.ContainsKey(childObjectConfig))
                return null;

            // The value is cast to IList, so the configured property's collection type must
            // implement it; a null property value is skipped by the base loop.
            return (IList) SubConfigurations[childObjectConfig].GetValue(rootObject);
        }

        public void WriteToDb(IList subCollection, ComplexObjectWrittenEvent onObjectWritten)
        {
            _subCollection = (IEnumerable<TObject>)subCollection;
            WriteToDatabase(onObjectWritten);
        }
    }
}
