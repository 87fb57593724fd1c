/*
 * Shared helper that activity base classes create and forward lifecycle calls to. Its constructor
 * turns on the action bar's up arrow and writes the display metrics into
 * ImageHelper.DisplayMetrics. OnResume subscribes to IAlertDispatcher.PromptDisplayed and OnPause
 * unsubscribes, so only activities between resume and pause show prompts. For each prompt,
 * OnPromptDisplayed builds an AlertDialog on the main thread and picks its text field and buttons
 * by prompt type. Submissions go through SubmitPrompt and cancellations through the prompt's
 * CancelledAction, and both hide the soft keyboard.
 */
using System;
using Android.App;
using Android.Content;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using zallaLia.Mobile.Android.Extensions;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Core.UI;
using AlertDialog = Android.App.AlertDialog;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class BaseActivitiy
    {
        readonly Activity _activity;

        public BaseActivitiy(Activity activity)
        {
            _activity = activity;
            // ActionBar is read directly, so the activity must have an action bar when this helper
            // is created.
            _activity.ActionBar.SetDisplayHomeAsUpEnabled(true);
            // Fills the shared metrics object that the dialog width in OnPromptDisplayed is
            // computed from.
            _activity.WindowManager.DefaultDisplay.GetMetrics(ImageHelper.DisplayMetrics);
        }

        public void OnDestroy()
        {
            ImageHelper.RecycleImages(_activity);
        }

        public void OnResume()
        {
            // Paired with the removal in OnPause; the pairing keeps a paused activity from showing
            // dialogs and stops the handler being added twice on repeated resumes.
            Mvx.Resolve<IAlertDispatcher>().PromptDisplayed += OnPromptDisplayed;
        }

        public void OnPause()
        {
            Mvx.Resolve<IAlertDispatcher>().PromptDisplayed -= OnPromptDisplayed;
        }

        public void OnPromptDisplayed(Prompt prompt)
        {
            // All view work is posted to the main thread, since Android views must be created and
            // shown there.
            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
                {
                    var builder = new DialogBuilder(_activity);

                    builder.SetMessage(prompt.Message ?? "");

                    global::Android.Widget.EditText textInput = null;
                    // Declared before the Done handler so that lambda can dismiss the dialog once
                    // it is assigned after Create.
                    AlertDialog dialog = null;
                    // Alert, Confirm and AccountManagment prompts show only the message, and
                    // textInput stays null for them.
                    if (prompt.Type != PromptType.Alert && prompt.Type != PromptType.Confirm && prompt.Type != PromptType.AccountManagment)
                    {
                        textInput = new global::Android.Widget.EditText(_activity);
                        textInput.EditorAction += (sender, args) =>
                        {
                            // Pressing Done on the keyboard submits and closes the dialog, the
                            // same as the positive button.
                            if (args.ActionId == global::Android.Views.InputMethods.ImeAction.Done)
                            {
                                SubmitPrompt(prompt, textInput);
                                dialog?.Dismiss();
                            }
                        };
                        // Input-bearing types other than password and PIN keep the EditText's
                        // default input type.
                        if (prompt.Type == PromptType.PasswordInput)
                        {
                            textInput.InputType = global::Android.Text.InputTypes.TextVariationPassword |
                                                  global::Android.Text.InputTypes.ClassText;
                        }
                        if (prompt.Type == PromptType.PinInput)
                        {
                            textInput.InputType = global::Android.Text.InputTypes.ClassNumber |
                                                  global::Android.Text.InputTypes.NumberVariationPassword;
                        }
                        builder.SetView(textInput);
                    }

                    DialogBuilder dialogBuilder = builder;
                    // For AccountManagment, "Reset Pin" is reported through CancelledAction with
                    // cancelled set to true, not as a submission.
                    if (prompt.Type == PromptType.AccountManagment)
                    {
                        // textInput is always null for this type, so the submitted result carries
                        // null text.
                        dialogBuilder.SetPositiveButton("Delete Profile", (sender, args) => SubmitPrompt(prompt, textInput));
                        dialogBuilder.SetNegativeButton("Reset Pin", (sender, args) =>
                        {
                            if (prompt.CancelledAction != null)
                            {
                                prompt.CancelledAction(new PromptResult(prompt, (string)null, true));
                            }

                            if (textInput != null)
                            {
                                var imm = (global::Android.Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
                                imm.HideSoftInputFromWindow(textInput.WindowToken, 0);
                            }
                        });
                    }
                    else
                    {
                        var text = "OK";
                        // Falls back to "OK" when the prompt gives no submit label or an empty
                        // one.
                        if (!string.IsNullOrEmpty(prompt?.SubmitActionButtonText))
                        {
                            text = prompt.SubmitActionButtonText;
                        }
                        dialogBuilder.SetPositiveButton(text, (sender, args) => SubmitPrompt(prompt, textInput));
                    }
                    
                    // Confirm prompts also get a Cancel button here. Alert prompts have only the
                    // positive button, and AccountManagment already has its own negative one.
                    if (prompt.Type != PromptType.Alert && prompt.Type != PromptType.AccountManagment)
                    {
                        var text = "Cancel";
                        // Same fallback for the cancel label, defaulting to "Cancel".
                        if (!string.IsNullOrEmpty(prompt?.CancelActionButtonText))
                        {
                            text = prompt.CancelActionButtonText;
                        }

                        dialogBuilder.SetNegativeButton(text, (sender, args) =>
                            {
                                if (prompt.CancelledAction != null)
                                {
                                    prompt.CancelledAction(new PromptResult(prompt, (string)null, true));
                                }

                                if (textInput != null)
                                {
                                    var imm = (global::Android.Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
                                    imm.HideSoftInputFromWindow(textInput.WindowToken, 0);
                                }
                            });
                    }

                    dialog = dialogBuilder.Create();
                    dialog.Show();
                    dialog.SetCustomTheme();
                    // 90% of the display width recorded in the constructor; for example 1080 px
                    // gives 972 px, and the height wraps the content.
                    int width = (int)(ImageHelper.DisplayMetrics.WidthPixels * 0.90);
                    dialog.Window.SetLayout(width, global::Android.Views.ViewGroup.LayoutParams.WrapContent);

                    if (textInput != null)
                    {
                        textInput.RequestFocus();
                        dialog.Window.SetSoftInputMode(global::Android.Views.SoftInput.StateVisible);
                        var imm = (global::Android.Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
                        // Forces the soft keyboard open so typing can start at once.
                        imm.ToggleSoftInput(global::Android.Views.InputMethods.ShowFlags.Forced, 0);
                    }
                });
        }

        /// <summary>
        /// Passes the typed text, or null when there is no field, with cancelled set to false; the
        /// keyboard is hidden even when the prompt has no SubmittedAction.
        /// </summary>
        private void SubmitPrompt(Prompt prompt, global::Android.Widget.EditText textInput)
        {
            if (prompt.SubmittedAction != null)
            {
                var input = textInput?.Text;
                prompt.SubmittedAction(new PromptResult(prompt, input, false));
            }

            if (textInput != null)
            {
                var imm = (global::Android.Views.InputMethods.InputMethodManager)_activity.GetSystemService(Context.InputMethodService);
                imm.HideSoftInputFromWindow(textInput.WindowToken, 0);
            }
        }
    }
}
