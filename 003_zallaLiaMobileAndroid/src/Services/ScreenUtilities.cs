/*
 * Extension helpers that measure the status bar and action bar and classify devices by their
 * physical screen diagonal.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Java.Lang;

namespace zallaLia.Mobile.Android.Services
{
	public static class ScreenUtilities
	{
		public static int GetStatusBarHeight(this Activity activity)
		{
			var result = 0;

			// When the platform has no such dimension, the ID is 0 and the method returns 0.
			var resourceId = activity.Resources.GetIdentifier("status_bar_height", "dimen", "android");
			if (resourceId > 0)
			{
				result = activity.Resources.GetDimensionPixelSize(resourceId);
			}

			return result;
		}

		public static bool IsTabletDeviceAndLandscape(this Context context)
		{
			return IsTabletDevice(context) && context.Resources.Configuration.Orientation == Orientation.Landscape;
		}

		public static bool IsTabletDevice(this Context context)
		{
			var displayMetrics = context.Resources.DisplayMetrics;
			// Pixels over dpi give inches: 1600x2560 at 320 dpi is 5 by 8 inches, a diagonal of
			// about 9.43, so a tablet.
			var widthInInches = displayMetrics.WidthPixels / displayMetrics.Xdpi;
			var heightInInches = displayMetrics.HeightPixels / displayMetrics.Ydpi;
			return Math.Sqrt(Math.Pow(widthInInches, 2) + Math.Pow(heightInInches, 2)) >= 9;
		}

		public static bool IsPhoneDevice(Context context)
		{
			var displayMetrics = context.Resources.DisplayMetrics;
			var widthInInches = displayMetrics.WidthPixels/displayMetrics.Xdpi;
			var heightInInches = displayMetrics.HeightPixels/displayMetrics.Ydpi;

			// Diagonals between 6 and 9 inches count as neither phone nor tablet.
			return Math.Sqrt(Math.Pow(widthInInches, 2) + Math.Pow(heightInInches, 2)) <= 6d;
		}

		public static int GetActionBarHeight(this Context context)
		{
		    var tv =
		        context.Theme.ObtainStyledAttributes(
		            new[] {global::Android.Resource.Attribute.ActionBarSize});
			// Gives the theme's action bar size in pixels with the fraction dropped, or 0 if it is
			// unset.
			var actionBarHeight = (int)tv.GetDimension(0, 0);
			return actionBarHeight;
		}
	}
}
