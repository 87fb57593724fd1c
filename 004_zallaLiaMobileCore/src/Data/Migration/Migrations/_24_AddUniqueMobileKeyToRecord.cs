using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    /// <summary>
    /// Recreates RecordRoles from Record and gives both tables a UniqueMobileKey column.
    /// </summary>
    public class _24_AddUniqueMobileKeyToRecord : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "B5A06133D3763BAF6B801076F4CD05FA"; }
        }

        public override string Hash
        {
            get { return "3C139400CA6ED0FA27F5E7B2E05FD951"; }
        }

        public override void ApplyMigration()
        {

            // RecordRoles is thrown away on every run; the record cache fills it again.
            Connection.Execute("DROP TABLE IF EXISTS RecordRoles;");
            // "LIMIT 1" followed by DELETE copies Record's column layout into an empty RecordRoles,
            // as the record cache does; the table has no constraints or primary key.
            Connection.Execute("CREATE TABLE RecordRoles AS SELECT Record.* FROM Record LIMIT 1");
            Connection.Execute("DELETE FROM RecordRoles");

            if (!ColumnExists("Record", "UniqueMobileKey"))
            {
                Connection.Execute("ALTER TABLE Record ADD COLUMN UniqueMobileKey varchar(36);");
            }
            // The check is needed if Record already had UniqueMobileKey before the copy was made.
            if (!ColumnExists("RecordRoles", "UniqueMobileKey"))
            {
                Connection.Execute("ALTER TABLE RecordRoles ADD COLUMN UniqueMobileKey varchar(36);");
            }
        }
    }
}
