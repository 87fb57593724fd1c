/*
 * Turns the exception messages collected while building a view model into dialog text, with a
 * fixed dialog title. The messages are joined one per line, and the session's current user decides
 * whether a support note is appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Errors
{
    public interface IErrorMessageBuilder
    {
        string ErrorDialogTitle { get; }

        string ErrorMessageForViewModelConstruction(List<string> exceptionMessages);
    }

    public class ErrorMessageBuilder : IErrorMessageBuilder
    {
        readonly ISessionContext _context;

        public ErrorMessageBuilder(ISessionContext context)
        {
            this._context = context;
        }

        public string ErrorDialogTitle => "zallaLia - Error";

        public string ErrorMessageForViewModelConstruction(List<string> exceptionMessages)
        {
            // For example, ["a", "b"] becomes "a\nb". An empty list gives an empty string, and a
            // null list makes String.Join throw.
            var exceptionMessage = String.Join("\n", exceptionMessages);
            // A null CurrentUser is checked first and leads to the plain message.
            if (this._context.CurrentUser != null && this._context.CurrentUser.IsSystemAdministrator)
            {
                return exceptionMessage + "\n\n" + "Please contact support.";
            }
            else
            {
                return exceptionMessage ?? "";
            }
        }
    }
}
