/*
 * Registers handler types per event type and can swap in a custom factory for building handlers.
 */
using System;

namespace Gravity.DomainEvents
{
    public interface IEventRegistration
    {
        void ConstructHandlersUsing(Func<Type, object> resolver);

        void Register<THandler, TEvent>()
            where THandler : IDomainEventHandler<TEvent>
            where TEvent : IDomainEvent;        
    }
}
