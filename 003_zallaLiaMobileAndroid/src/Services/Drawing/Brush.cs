/*
 * Copies the shared static paint at stroke width 12 when one is set.
 */
using Android.Graphics;

namespace zallaLia.Mobile.Android.Services.Drawing
{
	public class Brush : Line
	{
		public Brush()
		{
            if( Paint != null )
                Paint = new Paint(Paint) { StrokeWidth = 12f };
        }
    }
}
