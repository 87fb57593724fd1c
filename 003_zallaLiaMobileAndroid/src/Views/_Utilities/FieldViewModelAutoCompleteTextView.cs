/*
 * Provides an MvvmCross auto-complete text view that layouts reference by its registered Java
 * name. It keeps the base constructors and empties OnItemClick, so tapping a suggestion runs none
 * of the base class's item-click handling.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    [Register("zallaLia.Mobile.Android.Views._Utilities.MvxAutoCompleteTextView")]
    public class FieldViewModelAutoCompleteTextView : MvxAutoCompleteTextView
    {
        public FieldViewModelAutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public FieldViewModelAutoCompleteTextView(Context context, IAttributeSet attrs, MvxFilteringAdapter adapter) : base(context, attrs, adapter)
        {
        }

        /// <summary>
        /// Lets the runtime wrap an existing Java-side instance.
        /// </summary>
        protected FieldViewModelAutoCompleteTextView(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnItemClick(int position)
        {
        }
    }
}
