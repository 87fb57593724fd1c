/*
 * Adds hyperlink storage in two places: a UrlState column on RecordField, and a
 * RecordFrameHyperlinkValue table that holds a value and its display text for each form field and
 * record frame. Both ID columns of the new table are indexed. In the hash chain it comes after
 * RecordLinkMigration and before CalendarsMigration.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class HyperlinksMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "37712B26C28B080F0596816AEB36F4A6"; }
        }

        public override string Hash
        {
            get { return "97B9685F366BA851FB5342EEAB4938DB"; }
        }


        public override void ApplyMigration()
        {
            // Existing RecordField rows read NULL for UrlState until something writes it.
            Connection.Execute("ALTER TABLE RecordField ADD UrlState varchar(140);");

            // Unlike most tables created in this chain, this one has no SyncID or SyncGuid
            // columns.
            Connection.Execute(
                @"CREATE TABLE 'RecordFrameHyperlinkValue'
                            (
                                'ID' integer primary key autoincrement not null ,
                                'FormFieldID' integer,
                                'RecordFrameID' integer,
                                'Value' varchar(140),
                                'HyperlinkText' varchar(140)
                            );");

            Connection.Execute(
                @"CREATE INDEX 'RecordFrameHyperlinkValue_FormFieldID' on 'RecordFrameHyperlinkValue'('FormFieldID');");
            Connection.Execute(
                @"CREATE INDEX 'RecordFrameHyperlinkValue_RecordFrameID' on 'RecordFrameHyperlinkValue'('RecordFrameID');");
        }
    }
}
