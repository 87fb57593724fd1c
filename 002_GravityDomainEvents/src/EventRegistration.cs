/*
 * Maps each handler interface type to the concrete handler types registered for it. It creates new
 * handler objects on request through a replaceable factory, which defaults to
 * Activator.CreateInstance.
 */
using System;
using System.Collections.Generic;

namespace Gravity.DomainEvents
{
    public class EventRegistration : IEventRegistration
    {
        private readonly Dictionary<Type, List<Type>> _registrations = new Dictionary<Type, List<Type>>();

        private Func<Type, object> _constructor = (type => Activator.CreateInstance(type));

        public IEnumerable<object> GetInstances(Type type)
        {
            // An unregistered type yields nothing. A handler registered twice is listed twice, so
            // it is created and called twice.
            if (_registrations.ContainsKey(type))
            {
                foreach (var eventType in _registrations[type])
                {
                    // The factory is read during enumeration, so a later ConstructHandlersUsing
                    // call also applies to earlier registrations.
                    yield return _constructor(eventType);
                }
            }
        }

        public void ConstructHandlersUsing(Func<Type, object> resolver)
        {
            _constructor = resolver;
        }

        public void Register<THandler, TEvent>()
            where THandler : IDomainEventHandler<TEvent>
            where TEvent : IDomainEvent
        {
            List<Type> value;
            if (_registrations.TryGetValue(typeof(IDomainEventHandler<TEvent>), out value))
            {
                value.Add(typeof(THandler));
            }
            else
            {
                _registrations.Add(typeof(IDomainEventHandler<TEvent>), new List<Type> { typeof(THandler) });
            }
        }
    }
}
