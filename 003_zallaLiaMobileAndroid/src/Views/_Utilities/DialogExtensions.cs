using Android.App;
using Android.Graphics;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    /// <summary>
    /// The app's dialog look: black button text on the light dialog (the title is made black by
    /// DialogBuilder). Call after Show, when the buttons exist.
    /// </summary>
    public static class DialogExtensions
    {
        public static void SetCustomTheme(this Dialog dialog)
        {
            var alertDialog = dialog as AlertDialog;
            if (alertDialog == null)
                return;

            foreach (var which in new[] { DialogButtonType.Positive, DialogButtonType.Negative, DialogButtonType.Neutral })
            {
                alertDialog.GetButton((int)which)?.SetTextColor(Color.Black);
            }
        }
    }
}
