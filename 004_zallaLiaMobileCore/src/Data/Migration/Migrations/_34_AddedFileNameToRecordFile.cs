/*
 * Adds a nullable Filename column, VARCHAR(140), to RecordFile if it is missing.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class _34_AddedFileNameToRecordFile : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "82A40A113B4CA4CEE8C3DF83A180521A"; }
        }

        public override string Hash
        {
            get { return "4F5792A07E9A67469EDA44A1E6B3B8EE"; }
        }

        public override void ApplyMigration()
        {
            // Existing RecordFile rows get NULL as their Filename.
            if (!ColumnExists("RecordFile", "Filename"))
                this.Connection.Execute("ALTER TABLE RecordFile ADD COLUMN Filename VARCHAR(140) DEFAULT NULL;");
        }
    }
}
