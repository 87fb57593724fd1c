/*
 * Drops the RecordCompletionItem and StepDefinition tables.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class StepRemoval : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "E50C3EFDF3DE46D69D00F41ED0756617"; }
        }

        public override string Hash
        {
            get { return "3BCB72E65B365F762651F12C028F7BB1"; }
        }

        public override void ApplyMigration()
        {
            // No IF EXISTS, so both tables must be present; _28_ProgressScheduleViews later
            // creates a StepDefinition table again.
            Connection.Execute("DROP TABLE RecordCompletionItem");
            Connection.Execute("DROP TABLE StepDefinition");
        }
    }
}
