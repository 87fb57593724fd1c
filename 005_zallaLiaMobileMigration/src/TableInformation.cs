/*
 * Maps the table-name column from the sqlite_master lookup.
 */
namespace zallaLia.Mobile.Migration
{
    public class TableInformation
    {
        public string TableName { get; set; }
    }
}
