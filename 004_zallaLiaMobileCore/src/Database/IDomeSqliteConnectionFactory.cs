/*
 * Opens SQLite connections by database key, optionally from the side-load folder, and resolves a
 * database name to its full path for either location.
 */
namespace zallaLia.Mobile.Core.Database
{
    public interface IDomeSqliteConnectionFactory
    {
        IDomeSqliteConnection Create(string databaseKey);
        IDomeSqliteConnection Create(string databaseKey, bool useSideLoadFolder);
        string GetFullDatabasePath(string databaseName, bool useSideLoadFolder);
    }
}
