using System;
using Android.Graphics;

namespace zallaLia.Mobile.Android.Services.Drawing
{
	/// <summary>
	/// Rectangle from the touch-down point to the finger, drawn like the circle tool.
	/// </summary>
	public class Square : DrawingTool
	{
		public override void TouchUp()
		{
			Paths.Add(new Pathpaintpairing() { Path = Path, Paint = Paint });
			Path = new Path();
			Paint = new Paint(Paint);
		}

		public override void TouchDown(float x, float y)
		{
			Path.Reset();
			LastX = x;
			LastY = y;
		}

		public override void TouchMove(float x, float y)
		{
			Path.Reset();
			Path.AddRect(Math.Min(x, LastX), Math.Min(y, LastY), Math.Max(x, LastX), Math.Max(y, LastY), Path.Direction.Cw);
		}
	}
}
