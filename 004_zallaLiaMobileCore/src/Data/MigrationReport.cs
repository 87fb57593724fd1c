/*
 * Holds a migration's error message as a single string.
 */
namespace zallaLia.Mobile.Core.Data
{
    public class MigrationReport
    {
        public string Error { get; set; }
    }
}
