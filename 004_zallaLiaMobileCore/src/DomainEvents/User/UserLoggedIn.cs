/*
 * Event payload carrying the profile of the user who logged in.
 */
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.DomainEvents.User
{
    public class UserLoggedIn : IDomainEvent
    {
        public UserProfile User { get; set; }
    }
}
