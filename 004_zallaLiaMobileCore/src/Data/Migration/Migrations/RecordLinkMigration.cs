/*
 * Adds a RecordLink table that records a link from one record to another, together with its sync
 * keys. Both ends are indexed, so links can be found starting from either record. It follows
 * FrameRevisionNumberMigration and comes before HyperlinksMigration.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class RecordLinkMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "316641010D07C3822800B3A96B22E934"; }
        }

        public override string Hash
        {
            get { return "37712B26C28B080F0596816AEB36F4A6"; }
        }


        public override void ApplyMigration()
        {
            Connection.Execute(@"CREATE TABLE 'RecordLink'(
                            'ID' integer primary key autoincrement not null ,
                            'LinkedFromRecordID' integer ,
                            'LinkedToRecordID' integer ,
                            'SyncGuid' varchar(36) ,
                            'SyncID' integer );");

            // Neither index is unique, so one record can have many outgoing links and many
            // incoming links.
            Connection.Execute(@"CREATE INDEX 'RecordLink_LinkedFromRecordID' on 'RecordLink'('LinkedFromRecordID');");
            Connection.Execute(@"CREATE INDEX 'RecordLink_LinkedToRecordID' on 'RecordLink'('LinkedToRecordID');");
        }
    }
}
