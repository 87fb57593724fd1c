using System;

namespace zallaLia.Mobile.Core.UI
{
    /// <summary>
    /// Describes a dialog for the UI; Type picks its style and the two actions handle the outcome.
    /// </summary>
    public class Prompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public PromptType Type { get; set; }

        /// <summary>
        /// Set the text that will be displayed on the positive action button for the prompt
        /// </summary>
        public string SubmitActionButtonText { get; set; }

        /// <summary>
        /// Called with the result when the positive button is used; may be left null.
        /// </summary>
        public Action<PromptResult> SubmittedAction { get; set; }

        /// <summary>
        /// Set the text that will be displayed on the negative action button for the prompt
        /// </summary>
        public string CancelActionButtonText { get; set; }

        /// <summary>
        /// Called with the result when the negative button is used; may be left null.
        /// </summary>
        public Action<PromptResult> CancelledAction { get; set; }

    }

    /// <summary>
    /// Outcome of a prompt, fixed once built: which prompt, whether it was cancelled, and any
    /// entered text in StringState.
    /// </summary>
    public class PromptResult
    {
        public PromptResult(Prompt prompt, string stringState, bool cancelled)
        {
            Cancelled = cancelled;
            Prompt = prompt;
            StringState = stringState;
        }
        public Prompt Prompt { get; private set; }

        public bool Cancelled { get; private set; }

        public string StringState { get; private set; }
    }
}
