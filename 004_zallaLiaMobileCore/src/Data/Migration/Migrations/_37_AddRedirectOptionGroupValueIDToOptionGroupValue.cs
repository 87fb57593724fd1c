/*
 * Adds a nullable RedirectOptionGroupValueID integer column to OptionGroupValue if it is missing.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class _37_AddRedirectOptionGroupValueIDToOptionGroupValue : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "D340BCC7C57E963DB6C4E2D07FEFED68"; }
        }

        public override string Hash
        {
            get { return "0C9DED5D4A172AFE47E705EDE0922741"; }
        }

        public override void ApplyMigration()
        {
            // The check lets the migration pass when the column exists. Existing rows get NULL.
            if (!ColumnExists("OptionGroupValue", "RedirectOptionGroupValueID"))
            {
                Connection.Execute("ALTER TABLE OptionGroupValue ADD COLUMN RedirectOptionGroupValueID INTEGER DEFAULT NULL;");
            }
        }
    }
}
