/*
 * Draws an ellipse in the shared static path, bounded by the touch-down point and the current
 * finger point; release stores the path and paint and starts fresh ones.
 */
using System;
using Android.Graphics;

namespace zallaLia.Mobile.Android.Services.Drawing
{
	public class Circle : DrawingTool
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
            // Sorting the corners lets a drag in any direction work: (50,80) back to (10,20) gives
            // left 10, top 20, right 50, bottom 80.
            float top = Math.Min(y, LastY);
            float bottom = Math.Max(y, LastY);
            float left = Math.Min(x, LastX);
            float right = Math.Max(x, LastX);

            if ( x >= TouchTolerance || y >= TouchTolerance )
            {
                Path.Reset();
                Path.AddOval(new RectF(left, top, right, bottom), Path.Direction.Cw);
            }
        }
    }
}
