// Stand-in for DK.Ostebaronen.Droid.ViewPagerIndicator's CirclePageIndicator: a view that follows its pager's current page.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace DK.Ostebaronen.Droid.ViewPagerIndicator
{
    public class CirclePageIndicator : View
    {
        ViewPager _pager;

        public CirclePageIndicator(Context context) : base(context) { }
        public CirclePageIndicator(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// Only stored; this stub draws nothing, unlike the real indicator, which paints one circle
        /// per page.
        /// </summary>
        public Color FillColor { get; set; }
        public Color StrokeColor { get; set; }
        public float StrokeWidth { get; set; }

        /// <summary>The page shown, from 0.</summary>
        public int CurrentPage { get; private set; }

        public void SetViewPager(ViewPager view)
        {
            if (_pager != null) _pager.PageSelected -= OnPageSelected;
            _pager = view;
            CurrentPage = view?.CurrentItem ?? 0;
            if (view != null) view.PageSelected += OnPageSelected;
        }

        void OnPageSelected(object sender, ViewPager.PageSelectedEventArgs e) => CurrentPage = e.Position;
    }
}
