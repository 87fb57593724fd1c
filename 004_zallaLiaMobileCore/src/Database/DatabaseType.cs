/*
 * Identifies which local database is meant; only Old is numbered explicitly, so Configuration,
 * User and Project follow as 1, 2 and 3.
 */
namespace zallaLia.Mobile.Core.Database
{
    public enum DatabaseType
    {
        Old = 0,
        Configuration,
        User,
        Project
    }
}
