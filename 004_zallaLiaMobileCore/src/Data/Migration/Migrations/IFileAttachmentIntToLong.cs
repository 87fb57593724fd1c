/*
 * Migration step whose ApplyMigration runs no statements. Its ParentMigration equals
 * StepMigration's Hash, which places it directly after that step.
 */
using zallaLia.Mobile.Migration.Migrations;

namespace zallaLia.Mobile.Core.Data.Migration.Migrations
{
    class IFileAttachmentIntToLong : DatabaseMigration
    {
        public override string ParentMigration
        {
            get { return "C46BEB1C27ECD0E0F9905A61D87D0073"; }
        }

        public override string Hash
        {
            get { return "44E5F4960954DF6E8E600B225E627E36"; }
        }

        public override void ApplyMigration()
        {
        }
    }
}
