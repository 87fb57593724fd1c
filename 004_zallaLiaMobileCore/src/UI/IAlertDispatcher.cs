/*
 * Declares alert display for message-only or titled alerts and for prompts, and raises
 * PromptDisplayed with the prompt. It also lists the prompt kinds, from a plain alert to account
 * management.
 */
namespace zallaLia.Mobile.Core.UI
{
	public delegate void PromptDisplayDelegate(Prompt prompt);
	public delegate void MessageDisplayDelegate(MessageEventArgs args);

    public interface IAlertDispatcher
    {
		event PromptDisplayDelegate PromptDisplayed;

		void DisplayAlert(string message);
		void DisplayAlert(string message, string title);
		void DisplayPrompt(Prompt prompt);
    }

	public enum PromptType
	{
		Alert,
		Confirm,
		TextInput,
		PasswordInput,
        PinInput,
        AccountManagment
	}
}
