using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class LockedScrollView : ScrollView
    {
        #region Properties

        public bool ScrollEnabled { get; set; }

        #endregion

        #region Constructors

        public LockedScrollView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        #endregion

        #region Methods

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // While scrolling is on, drags are taken from the children as usual; while it is off,
            // children keep all touches.
            return ScrollEnabled && base.OnInterceptTouchEvent(ev);
        }


        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                // Down is never consumed, so later events in the gesture reach this view only
                // through interception.
                case MotionEventActions.Down:
                    // do nothing
                    return false;
                default:
                    return base.OnTouchEvent(e);
            }
        }


        #endregion
    }
}
