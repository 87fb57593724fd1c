/*
 * Publishes a domain event by asking a lookup function for the objects registered against
 * IDomainEventHandler<TEvent>, then calling each one synchronously. The lookup is either supplied
 * directly or built from an EventRegistration that a callback configures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gravity.DomainEvents
{
    public class DomainEventDispatcher : IEventDispatcher
    {
        private readonly Func<Type, IEnumerable<object>> _getAllFunction;

        public DomainEventDispatcher(Func<Type, IEnumerable<object>> getAllFunction)
        {
            _getAllFunction = getAllFunction;
        }

        public DomainEventDispatcher(Action<IEventRegistration> registration)
        {
            var eventRegistration = new EventRegistration();

            registration(eventRegistration);

            _getAllFunction = eventRegistration.GetInstances;
        }

        public void Raise<TEvent>(TEvent domainEvent) where TEvent : IDomainEvent
        {
            var resolver = _getAllFunction(typeof(IDomainEventHandler<TEvent>));
            // Materializing first means every handler is created before any runs, rather than
            // creation being interleaved with handling by a lazy lookup.
            var handlers = resolver.ToArray();

            foreach (var handler in handlers)
            {
                var handleEvent = (IDomainEventHandler<TEvent>)handler;
                handleEvent.HandleEvent(domainEvent);
            }
        }
    }
}
