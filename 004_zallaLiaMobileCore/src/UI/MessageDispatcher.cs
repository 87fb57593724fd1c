/*
 * Forwards alert and prompt requests to the handlers subscribed to PromptDisplayed. Both text-only
 * overloads wrap their text in a new Prompt of type Alert, while DisplayPrompt passes the caller's
 * Prompt through unchanged.
 */
using System;

namespace zallaLia.Mobile.Core.UI
{
    internal class MessageDispatcher : IAlertDispatcher
    {
        public event PromptDisplayDelegate PromptDisplayed;

        public void DisplayAlert(string message)
        {
            // With no subscriber the request is dropped silently, so no null-reference exception
            // is thrown.
            if (PromptDisplayed != null)
            {
                PromptDisplayed(new Prompt() { Message = message, Type = PromptType.Alert });
            }
        }

        public void DisplayAlert(string message, string title)
        {
            if (PromptDisplayed != null)
            {
                PromptDisplayed(new Prompt() { Message = message, Title = title, Type = PromptType.Alert });
            }
        }

        public void DisplayPrompt(Prompt prompt)
        {
            if (PromptDisplayed != null)
            {
                PromptDisplayed(prompt);
            }
        }
    }
}
