using Android.Graphics;

namespace zallaLia.Mobile.Android.Services.Drawing
{
	public class Pencil : Line
	{
		/// <summary>
		/// Like the brush, but with its own fine 5 px stroke.
		/// </summary>
		public Pencil()
		{
			if (Paint != null)
				Paint = new Paint(Paint) { StrokeWidth = 5f };
		}
	}
}
