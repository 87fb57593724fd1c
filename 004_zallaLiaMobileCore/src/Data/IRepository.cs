/*
 * Generic contract: save, fetch by ID or by a property given as a selector or a name, enumerate
 * all, delete by ID, and check that the table exists.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data
{
    public interface IRepository<TModel> where TModel : class, new()
    {
        void Save(TModel model);

        TModel Get(int id);

        TModel Get(Expression<Func<TModel, object>> selector, object value);

        TModel Get(string propertyName, object value);

        IEnumerable<TModel> All { get; }

        void Delete(int id);

        bool TableExists { get; }
    }
}
