/*
 * Handler signature for a failed migration, given its MigrationReport.
 */
namespace zallaLia.Mobile.Core.Data
{
    public delegate void MigrationError(MigrationReport report);
}
