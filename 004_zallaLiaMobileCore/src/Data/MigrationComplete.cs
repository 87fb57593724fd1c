/*
 * Handler signature for a finished migration; it takes no arguments.
 */
namespace zallaLia.Mobile.Core.Data
{
    public delegate void MigrationComplete();
}
