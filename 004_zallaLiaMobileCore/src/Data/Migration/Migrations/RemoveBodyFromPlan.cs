/*
 * Rebuilds Plan without the Body and Processed columns that NewMigration, its parent, added. The
 * listed columns are copied into a temporary table, Plan is dropped and recreated from the same
 * list, and the rows are copied back.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class RemoveBodyFromPlan : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "F3F743D08EF09D832C4C9E34CF71FCEE"; }
        }

        public override string Hash
        {
            get { return "29CF840C8265D3088E0DB9BFF6244460"; }
        }

        public override void ApplyMigration()
        {
            // This one list drives all four column-bearing statements, so any Plan column left out
            // of it is discarded by the rebuild.
            var columnNames = "ID, Name, WidthInPixels, HeightInPixels, ProjectID, SyncGUID, Url, StorageKey, TileSourceKey, ThumbnailUrl, LargeThumbnailUrl, FileSize, IsDownloaded, ZoomLevelCount";
            var backupTableName = "plan_backup";

            // The backup table is TEMPORARY, so it is visible only on this connection; it is
            // dropped again as the last step.
            Connection.Execute(
                $@"   
                                                    CREATE TEMPORARY TABLE {backupTableName}({columnNames});
                                                    INSERT INTO {backupTableName} SELECT {columnNames} FROM Plan;
                                                    DROP TABLE Plan;
                                                    CREATE TABLE Plan({columnNames});
                                                    INSERT INTO Plan SELECT {columnNames} FROM {backupTableName};
                                                    DROP TABLE {backupTableName};
                                                
                                            ");
        }
    }
}
