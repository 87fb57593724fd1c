/*
 * Creates a PlanUser table that pairs a PlanID with a UserID under an autoincrement ID.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    public class _19_AddPlanUserTable : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "827869055280A105F73A0A6D4AECDA72"; }
        }

        public override string Hash
        {
            get { return "74EAB36F8218B961336767A7ED7E2284"; }
        }

        public override void ApplyMigration()
        {
            // IF NOT EXISTS lets an existing PlanUser pass. Unlike most tables created in these
            // migrations, it has no SyncGuid or SyncID and no index.
            Connection.Execute(@"CREATE TABLE IF NOT EXISTS 'PlanUser'(
                            'ID' integer primary key autoincrement not null,
                            'PlanID' integer,
                            'UserID' integer);
                            ");
        }
    }
}
