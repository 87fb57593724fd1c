/*
 * Handles UserLoggedOut events by calling SetNoUserForRaygun on the injected error handler. The
 * event carries no data, so every logout is handled the same way.
 */
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.DomainEvents.User;
using zallaLia.Mobile.Core.Errors;

namespace zallaLia.Mobile.Core.DomainEvents.Handlers
{
    public class UserLogoutHandler : IDomainEventHandler<UserLoggedOut>
    {
        private readonly IErrorHandler _errorHandler;

        public UserLogoutHandler(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public void HandleEvent(UserLoggedOut @event)
        {
            _errorHandler.SetNoUserForRaygun();
        }
    }
}
