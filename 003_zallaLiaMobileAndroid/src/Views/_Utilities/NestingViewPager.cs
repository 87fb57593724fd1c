using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class NestingViewPager : ViewPager
    {
        protected NestingViewPager(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public NestingViewPager(Context context) : base(context) { }
        public NestingViewPager(Context context, IAttributeSet attrs) : base(context, attrs){ }

        /// <summary>
        /// Returning true for nested pagers and horizontal scroll views makes this pager leave horizontal
        /// swipes that start over them to those children instead of changing page.
        /// </summary>
        protected override bool CanScroll(View v, bool checkV, int dx, int x, int y)
        {
            if(v != this)
            {
                if (v is ViewPager || v is HorizontalScrollView)
                    return true;
            }
            return base.CanScroll(v, checkV, dx, x, y);
        }
    }
}
