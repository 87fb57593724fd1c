/*
 * Adds a Revision integer column to RecordFrame, which is NULL for rows that already exist. Its
 * parent is PakPlanMigration's Hash, and its own Hash is RecordLinkMigration's parent.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class FrameRevisionNumberMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "FE67135D9EEF2AABCF59869955035EB8"; }
        }

        public override string Hash
        {
            get { return "316641010D07C3822800B3A96B22E934"; }
        }


        public override void ApplyMigration()
        {
            Connection.Execute("ALTER TABLE RecordFrame ADD COLUMN Revision INT;");
        }
    }
}
