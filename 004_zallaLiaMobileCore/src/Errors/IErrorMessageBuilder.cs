/*
 * Supplies the error dialog title and turns view-model construction exception messages into one
 * display string.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Errors
{
    public interface IErrorMessageBuilder
    {
        string ErrorDialogTitle { get; }
        string ErrorMessageForViewModelConstruction(List<string> exceptionMessages);
    }
}
