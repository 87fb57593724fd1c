/*
 * AlertDialog.Builder subclass whose one change is that titles passed as ICharSequence are wrapped
 * in an HTML font tag with colour #000000; the title text is inserted unescaped, so any markup
 * inside it is interpreted too.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class DialogBuilder : AlertDialog.Builder
    {
        protected DialogBuilder(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public DialogBuilder(Context context)
            : base(context)
        {
        }

        public DialogBuilder(Context context, int theme)
            : base(context, theme)
        {
        }

        public override AlertDialog.Builder SetTitle(Java.Lang.ICharSequence title)
        {
            return base.SetTitle(global::Android.Text.Html.FromHtml($"<font color='#000000'>{title}</font>"));
        }
    }
}
