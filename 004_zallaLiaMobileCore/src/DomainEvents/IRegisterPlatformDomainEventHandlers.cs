/*
 * Lets each platform add its own domain event handlers to a shared IEventRegistration in a single
 * call.
 */
using Gravity.DomainEvents;

namespace zallaLia.Mobile.Core.DomainEvents
{
    public interface IRegisterPlatformDomainEventHandlers
    {
        void RegisterAllPlatformDomainEventHandlers(IEventRegistration register);
    }
}
