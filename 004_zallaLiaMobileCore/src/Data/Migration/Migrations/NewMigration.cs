/*
 * Gives Record, PlanHotspot and Plan new Body and Processed columns and gives Record CreationDate
 * and LastUpdated. It fills the Record dates from RecordModification and then drops that table.
 * The order is required: the columns must exist before the UPDATEs, and the history must be read
 * before the DROP deletes it.
 */
using System.Linq;
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class NewMigration : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "8E7A5C2CE6C9B62699B1D00348BA1AE9"; }
        }

        public override string Hash
        {
            get { return "F3F743D08EF09D832C4C9E34CF71FCEE"; }
        }

        public override void ApplyMigration()
        {
            Connection.Execute("ALTER TABLE Record ADD COLUMN Body TEXT;");
            Connection.Execute("ALTER TABLE Record ADD COLUMN Processed INTEGER;");
            Connection.Execute("ALTER TABLE Record ADD COLUMN CreationDate DATETIME;");
            Connection.Execute("ALTER TABLE Record ADD COLUMN LastUpdated DATETIME;");
            Connection.Execute("ALTER TABLE PlanHotspot ADD COLUMN Body TEXT;");
            Connection.Execute("ALTER TABLE PlanHotspot ADD COLUMN Processed INTEGER;");
            Connection.Execute("ALTER TABLE Plan ADD COLUMN Body TEXT;");
            Connection.Execute("ALTER TABLE Plan ADD COLUMN Processed INTEGER;");

            // Every row already stored is marked Processed = 1; the new columns have no default,
            // so later rows hold NULL unless a value is written.
            Connection.Execute("UPDATE Record SET Processed = 1");
            Connection.Execute("UPDATE PlanHotspot SET Processed = 1");
            Connection.Execute("UPDATE Plan SET Processed = 1");

            // The correlated subquery takes each record's earliest DateOfChange. For example,
            // changes at t5 and t2 give CreationDate t2; a record with no RecordModification rows
            // gets NULL.
            Connection.Execute(@"UPDATE Record 
                                 SET CreationDate = (
                                    SELECT RecordModification.DateOfChange
                                    from RecordModification
                                    where RecordModification.RecordID = Record.ID
                                    order by DateOfChange
                                    limit 1 )
                                ");

            // Same lookup ordered descending, so LastUpdated is the latest change; with one change
            // row both dates are equal.
            Connection.Execute(@"UPDATE Record 
                                 SET LastUpdated = (
                                    SELECT RecordModification.DateOfChange
                                    from RecordModification
                                    where RecordModification.RecordID = Record.ID
                                    order by DateOfChange desc
                                    limit 1 )
                                ");

            // IF EXISTS keeps this from failing when the table is absent; afterwards the history
            // is gone, so both UPDATEs must stay above it.
            Connection.Execute("DROP TABLE if exists 'RecordModification'");
        }
    }
}
