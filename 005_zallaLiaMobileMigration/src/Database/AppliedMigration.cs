/*
 * Row of the AppliedMigrations table: an assigned ID and a migration hash.
 */
namespace zallaLia.Mobile.Migration.Database
{
    public class AppliedMigration
    {
        public int ID { get; set; }

        public string Hash { get; set; }
    }
}
