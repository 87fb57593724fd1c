/*
 * Hosts MvvmCross screens and forwards the create, destroy, resume and pause steps to a
 * BaseActivitiy helper built in OnCreate. Whenever its window gains focus, it asks the view model
 * to refresh if that model implements IRefresh. OnPromptDisplayed turns a Prompt into a dialog on
 * the main thread. The dialog's input box and buttons depend on the prompt type. OK and Cancel
 * report back through the prompt's SubmittedAction or CancelledAction with a PromptResult.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using DK.Ostebaronen.Droid.ViewPagerIndicator;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Core.UI;
using zallaLia.Mobile.Core.ViewModels;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using ZXing.Common;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    /// <summary>
    /// Handling orientation and screen-size changes here keeps the activity, and any open prompt, from being
    /// recreated on rotation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class BaseMvxActivity : MvxActivity
    {
        /// <summary>
        /// Created in OnCreate; OnDestroy, OnResume and OnPause dereference it, so they rely on
        /// OnCreate having run first.
        /// </summary>
        private BaseActivitiy _baseActivity;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _baseActivity = new BaseActivitiy(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _baseActivity.OnDestroy();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _baseActivity.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            _baseActivity.OnPause();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            // Runs on each focus gain, such as when a dialog closes or the user returns from
            // another activity, so refreshes can repeat; view models without IRefresh are skipped.
            if (hasFocus && DataContext is IRefresh)
            {
                ((IRefresh)DataContext).RefreshData();
            }
            base.OnWindowFocusChanged(hasFocus);
        }

        #region Prompt
        public void OnPromptDisplayed(Prompt prompt)
        {
            // The dialog is built through the main-thread dispatcher, so prompts can be raised
            // from any thread.
            Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() =>
            {
                var alertBuilder = new DialogBuilder(this);
                // A null message is shown as empty text rather than passed on as null.
                alertBuilder.SetMessage(prompt.Message ?? "");

                EditText textInput = null;
                // Alert and Confirm prompts have no input box, so textInput stays null and OK
                // reports a null result.
                if (prompt.Type != PromptType.Alert &&
                    prompt.Type != PromptType.Confirm)
                {
                    textInput = new EditText(this);
                    // PinInput gets a numeric keypad with masked digits and PasswordInput gets
                    // masked text; any other input type keeps the EditText's default plain text.
                    if (prompt.Type == PromptType.PinInput)
                        textInput.InputType = InputTypes.NumberVariationPassword | InputTypes.ClassNumber;
                    if (prompt.Type == PromptType.PasswordInput)
                        textInput.InputType = InputTypes.TextVariationPassword | InputTypes.ClassText;
                    alertBuilder.SetView(textInput);
                }

                alertBuilder.SetPositiveButton("OK", (sender, args) =>
                {
                    // The callback is optional; with no SubmittedAction, OK only closes the dialog
                    // and hides the keyboard.
                    if (prompt.SubmittedAction != null)
                    {
                        // Text is read before the keyboard is hidden; Alert and Confirm prompts
                        // pass null.
                        string result = textInput != null ? textInput.Text : null;
                        prompt.SubmittedAction(new PromptResult(prompt, result, false));
                    }
                    if (textInput != null)
                    {
                        // The keyboard was forced open below, so it is hidden explicitly when the
                        // dialog closes.
                        var r = (InputMethodManager)GetSystemService(InputMethodService);
                        r.HideSoftInputFromWindow(textInput.WindowToken, 0);
                    }
                });
                // Alert prompts get only OK; every other type, Confirm included, also gets Cancel.
                if (prompt.Type != PromptType.Alert)
                {
                    alertBuilder.SetNegativeButton("Cancel", (sender, args) =>
                    {
                        // Cancel passes a null result with the cancelled flag set to true.
                        if (prompt.CancelledAction != null)
                            prompt.CancelledAction(new PromptResult(prompt, null, true));
                        if (textInput != null)
                        {
                            var r = (InputMethodManager)GetSystemService(InputMethodService);
                            r.HideSoftInputFromWindow(textInput.WindowToken, 0);
                        }
                    });
                }

                AlertDialog dialog = alertBuilder.Create();
                dialog.Show();

                dialog.SetCustomTheme();

                // Ninety percent of the display width; for example, a 1080-pixel-wide screen gives
                // a 972-pixel dialog, and the height wraps its content.
                var width = (int)(ImageHelper.DisplayMetrics.WidthPixels * .9);
                // Applied after Show, since layout set on a dialog window before it is shown can
                // be overridden.
                dialog.Window.SetLayout(width, LinearLayout.LayoutParams.WrapContent);

                if (textInput != null)
                {
                    // Focus goes to the input box before the keyboard is requested, so typing
                    // lands in it.
                    textInput.RequestFocus();
                    dialog.Window.SetSoftInputMode(SoftInput.StateVisible);
                    //Forcing the soft keyboard to appear only worked reliably this way
                    var m = (InputMethodManager)GetSystemService(InputMethodService);
                    m.ToggleSoftInput(ShowFlags.Forced, 0);
                }
            });
        }
        #endregion
    }
}
