/*
 * Gives a model a string SyncGuid that can be read and set.
 */
namespace zallaLia.Mobile.Core.Data.Records
{
    public interface ISyncObject
    {
        string SyncGuid { get; set; }
    }
}
