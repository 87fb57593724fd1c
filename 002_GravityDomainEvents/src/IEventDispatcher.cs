/*
 * Publishes a domain event to its registered handlers.
 */
namespace Gravity.DomainEvents
{
    public interface IEventDispatcher
    {
        void Raise<TEvent>(TEvent domainEvent) where TEvent : IDomainEvent;
    }
}
