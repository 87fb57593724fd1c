/*
 * Event payload carrying the storage key of a written file.
 */
using Gravity.DomainEvents;

namespace zallaLia.Mobile.Core.DomainEvents.FileSystem
{
    public class FileWritten : IDomainEvent
    {
        public string StorageKey { get; set; }
    }
}
