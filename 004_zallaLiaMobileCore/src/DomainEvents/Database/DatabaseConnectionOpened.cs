/*
 * Event payload for an opened connection, carrying its database key and type.
 */
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Database;

namespace zallaLia.Mobile.Core.DomainEvents.Database
{
    public class DatabaseConnectionOpened : IDomainEvent
    {
        public string DatabaseKey { get; set; }
        public DatabaseType DatabaseType { get; set; }
    }
}
