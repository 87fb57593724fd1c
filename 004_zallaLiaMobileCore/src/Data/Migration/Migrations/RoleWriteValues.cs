/*
 * Adds Write, OptionGroupValueID, UserID and RoleID integer columns to RoleValue and WriteAll to
 * RoleOptionGroup. It then zeroes SyncDelta for all projects.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class RoleWriteValues : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "44E5F4960954DF6E8E600B225E627E36"; }
        }

        public override string Hash
        {
            get { return "12C3F6F142243547F4A89841E6E4495C"; }
        }

        public override void ApplyMigration()
        {
            Connection.Execute("ALTER TABLE RoleValue ADD COLUMN Write INTEGER;");
            Connection.Execute("ALTER TABLE RoleValue ADD COLUMN OptionGroupValueID INTEGER;");
            Connection.Execute("ALTER TABLE RoleValue ADD COLUMN UserID INTEGER;");
            Connection.Execute("ALTER TABLE RoleValue ADD COLUMN RoleID INTEGER;");
            Connection.Execute("ALTER TABLE RoleOptionGroup ADD COLUMN WriteAll INTEGER;");
            // The ALTERs above have no column checks, so none of these columns may exist
            // beforehand; the SyncDelta update has no WHERE clause.
            Connection.Execute("UPDATE Project SET SyncDelta = 0 ");
        }
    }
}
