/*
 * Clears downloaded plan files from the file store, then reshapes how plans are stored. It adds
 * ZoomLevelCount to Plan, drops PlanTile, marks every plan as not downloaded, resets each
 * project's SyncDelta and adds a composite RecordField index. The file store comes in through the
 * constructor and is used only while ApplyMigration runs. In the chain it sits after
 * MobileDashboardsMigration and before FrameRevisionNumberMigration.
 */
using System;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class PakPlanMigration : DatabaseMigration
    {
        private readonly IMvxFileStore _store;

        public PakPlanMigration(IMvxFileStore store)
        {
            _store = store;
        }

        public override string ParentMigration
        {
            get { return "CE1CAA08DABA548E4C03FE45E5E0D2C7"; }
        }

        public override string Hash
        {
            get { return "FE67135D9EEF2AABCF59869955035EB8"; }
        }

        public override void ApplyMigration()
        {
            // This must run before IsDownloaded is reset below, because it finds its plans by
            // IsDownloaded = 1; after the reset it would find none.
            DeleteOldPlansAndTiles();

            Connection.Execute("ALTER TABLE Plan ADD COLUMN ZoomLevelCount INT;");

            Connection.Execute("DROP TABLE PlanTile;");

            Connection.Execute("UPDATE Plan SET IsDownloaded = 0;");

            Connection.Execute("UPDATE Project SET SyncDelta = 0 ");

            // RecordID is the leading column, so this index also serves lookups by RecordID alone.
            Connection.Execute("CREATE INDEX RecordField_RecordID_FieldDefinitionID ON RecordField (RecordID, RecordFieldDefinitionID);");
        }

        private void DeleteOldPlansAndTiles()
        {
            var plans = Connection.Query<Plan>("SELECT * FROM Plan WHERE IsDownloaded = 1;");

            foreach (var plan in plans)
            {
                // A plan whose Url ends in .pak keeps its file at StorageKey; any other plan's
                // file is deleted if it exists.
                if (_store.Exists(plan.StorageKey) && !plan.Url.EndsWith(".pak"))
                {
                    _store.DeleteFile(plan.StorageKey);
                }

                // The folder key is the StorageKey up to its first dot, so 'plan42.png' gives
                // 'plan42', and a key with no dot is used whole. The folder is deleted
                // recursively, even for .pak plans.
                var folderKey = plan.StorageKey.Split('.')[0];

                if (_store.FolderExists(folderKey))
                {
                    _store.DeleteFolder(folderKey, true);
                }
            }
        }
    }
}
