/*
 * The SQL calls the migration code uses: run a statement with positional arguments, or map query
 * rows onto a model type.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Migration.Database.Connections
{
    public interface ISQLiteDatabaseConnection
    {
        int Execute(string query, params object[] args);

        IEnumerable<TModel> Query<TModel>(string query, params object[] args) where TModel : new();
    }
}
