using System;
using Android.Graphics;

namespace zallaLia.Mobile.Android.Services.Drawing
{
	/// <summary>
	/// Freehand stroke that follows the finger with quadratic curves through the midpoints.
	/// </summary>
	public class Line : DrawingTool
	{
		public override void TouchDown(float x, float y)
		{
			Path.Reset();
			Path.MoveTo(x, y);
			LastX = x;
			LastY = y;
		}

		/// <summary>
		/// Moves shorter than the touch tolerance on both axes are skipped, so jitter adds no points.
		/// </summary>
		public override void TouchMove(float x, float y)
		{
			if (Math.Abs(x - LastX) >= TouchTolerance || Math.Abs(y - LastY) >= TouchTolerance)
			{
				Path.QuadTo(LastX, LastY, (x + LastX) / 2, (y + LastY) / 2);
				LastX = x;
				LastY = y;
			}
		}

		/// <summary>
		/// Ends the stroke at the last point and keeps it with its paint; later strokes get new ones.
		/// </summary>
		public override void TouchUp()
		{
			Path.LineTo(LastX, LastY);
			Paths.Add(new Pathpaintpairing() { Path = Path, Paint = Paint });
			Path = new Path();
			Paint = new Paint(Paint);
		}
	}
}
