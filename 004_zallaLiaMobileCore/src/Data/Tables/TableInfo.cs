/*
 * Holds a query that yields a TableName row only if a table of that name exists.
 */
using SQLite;

namespace zallaLia.Mobile.Core.Data.Tables
{
    public class TableInfo
    {
        public static readonly string TableExistsQuery = "SELECT tbl_name AS TableName FROM sqlite_master WHERE type='table' AND name='{0}'";

        public string TableName { get; set; }
    }
}
