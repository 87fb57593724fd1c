/*
 * Checks that the dispatcher delivers an event to handlers registered for its static type, built
 * through the constructor function given at setup. A handler that implements the handlers for both
 * an event and its subclass is registered only for the base event. It is then raised as the base
 * type, as the subclass typed as the base, and as the subclass itself.
 */
using System;
using System.Collections.Generic;
using Gravity.DomainEvents;
using Xunit;

namespace zallaLia.Tests.Libraries
{
    public class DomainEventTests
    {
        /// <summary>
        /// A base event with a name that the handler records.
        /// </summary>
        private class UserLoggedIn : IDomainEvent
        {
            public string Name;
        }

        /// <summary>
        /// A subclass with no registration of its own, used to show that lookup goes by the static
        /// type.
        /// </summary>
        private class AdminLoggedIn : UserLoggedIn
        {
        }

        /// <summary>
        /// Implements both handler interfaces but is registered for UserLoggedIn only, and it
        /// prefixes each entry so the log shows which overload ran.
        /// </summary>
        private class Recorder : IDomainEventHandler<UserLoggedIn>, IDomainEventHandler<AdminLoggedIn>
        {
            /// <summary>
            /// The test's own list, shared with every Recorder the factory builds.
            /// </summary>
            private readonly List<string> _seen;

            public Recorder(List<string> seen)
            {
                _seen = seen;
            }

            public void HandleEvent(UserLoggedIn anEvent)
            {
                _seen.Add("user:" + anEvent.Name);
            }

            public void HandleEvent(AdminLoggedIn anEvent)
            {
                _seen.Add("admin:" + anEvent.Name);
            }
        }

        [Fact]
        public void ARegisteredHandlerBuiltByTheGivenConstructorReceivesTheEventByItsStaticType()
        {
            var seen = new List<string>();
            var built = new List<Type>();
            var dispatcher = new DomainEventDispatcher(registration =>
            {
                registration.ConstructHandlersUsing(type =>
                {
                    // Records each type it is asked for; two entries for two deliveries show that
                    // one handler is built for each raise that finds a registration.
                    built.Add(type);
                    return new Recorder(seen);
                });
                registration.Register<Recorder, UserLoggedIn>();
            });

            dispatcher.Raise(new UserLoggedIn { Name = "ann" });
            // Looked up by the static type: an AdminLoggedIn raised as UserLoggedIn reaches the
            // UserLoggedIn handler; raised as itself, it finds no registration.
            dispatcher.Raise<UserLoggedIn>(new AdminLoggedIn { Name = "bob" });
            // Raised as its own type, with no registration for it: nothing is built or recorded.
            dispatcher.Raise(new AdminLoggedIn { Name = "cid" });

            Assert.Equal(new[] { "user:ann", "user:bob" }, seen);
            Assert.Equal(new[] { typeof(Recorder), typeof(Recorder) }, built);
        }
    }
}
