/*
 * ApplyMigration is empty, so this step links its ParentMigration hash to its own Hash without
 * changing the schema.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class _33_ChangeIntStateToBeNullable : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "0C2792C9F9BAA634C440A00B72315C28"; }
        }

        public override string Hash
        {
            get { return "82A40A113B4CA4CEE8C3DF83A180521A"; }
        }

        public override void ApplyMigration()
        {
        }
    }
}
