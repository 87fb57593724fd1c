/*
 * Handles UserLoggedIn events by passing the event's UserProfile to the injected error handler
 * through SetUserLoggedInForRaygun. Nothing else is read from the event.
 */
using Gravity.DomainEvents;
using zallaLia.Mobile.Core.DomainEvents.User;
using zallaLia.Mobile.Core.Errors;

namespace zallaLia.Mobile.Core.DomainEvents.Handlers
{
    public class UserLoginHandler : IDomainEventHandler<UserLoggedIn>
    {
        private readonly IErrorHandler _errorHandler;

        public UserLoginHandler(IErrorHandler errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public void HandleEvent(UserLoggedIn userInfo)
        {
            _errorHandler.SetUserLoggedInForRaygun(userInfo.User);
        }
    }
}
