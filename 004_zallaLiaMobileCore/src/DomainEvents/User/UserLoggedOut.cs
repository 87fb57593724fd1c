/*
 * Event with no payload; its type alone marks a logout.
 */
using Gravity.DomainEvents;

namespace zallaLia.Mobile.Core.DomainEvents.User
{
    public class UserLoggedOut : IDomainEvent
    {
    }
}
