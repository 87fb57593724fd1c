/*
 * Handler that is called when an event of TEvent is raised.
 */
namespace Gravity.DomainEvents
{
    public interface IDomainEventHandler<in TEvent> where TEvent : IDomainEvent
    {
        void HandleEvent(TEvent anEvent);
    }
}
