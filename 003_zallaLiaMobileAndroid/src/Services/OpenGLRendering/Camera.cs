using System;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    /// <summary>
    /// The one view onto the plan, shared by the renderer and every layer. The visible area runs
    /// from -XLocation to -XLocation + XScaleRatio across and from -YLocation to
    /// -YLocation + YScaleRatio down, in screen widths and heights. The whole part of Scale is the
    /// tile zoom level; the fraction enlarges that level by Scale - level + 1.
    /// </summary>
    public static class Camera
    {
        public static readonly float[] ViewMatrix = new float[16];
        public static readonly float[] ProjectionMatrix = new float[16];
        public static readonly float[] MvpMatrix = new float[16];
        public static readonly float[] DoubleScaleMvpMatrix = new float[16];

        public static float Scale { get; set; }
        public static float MinScale { get; private set; }
        public static float XLocation { get; private set; }
        public static float YLocation { get; private set; }
        public static float XScaleRatio { get; set; } = 1;
        public static float YScaleRatio { get; set; } = 1;

        /// <summary>
        /// While locked, Scroll leaves the camera where it is (a pin is being dragged instead).
        /// </summary>
        public static bool Lock { get; set; }

        public static bool UseBounds { get; set; }
        public static float LeftBounds { get; set; }
        public static float RightBounds { get; set; }
        public static float TopBounds { get; set; }
        public static float BottomBounds { get; set; }

        public static void Reset()
        {
            Scale = 0;
            MinScale = 0;
            XLocation = 0;
            YLocation = 0;
            XScaleRatio = 1;
            YScaleRatio = 1;
            Lock = false;
            UseBounds = false;
            LeftBounds = RightBounds = TopBounds = BottomBounds = 0;
        }

        /// <summary>
        /// Moves the view by the given distance (positive moves it right and down over the plan),
        /// kept inside the bounds when UseBounds is set.
        /// </summary>
        public static void Scroll(float xDistance, float yDistance)
        {
            // A layer not sized yet (zero width, as TileLayer's first Scale has it) gives no distance to move by.
            if (Lock || !float.IsFinite(xDistance) || !float.IsFinite(yDistance))
                return;

            XLocation -= xDistance;
            YLocation -= yDistance;

            if (UseBounds)
            {
                XLocation = Math.Max(Math.Min(XLocation, -LeftBounds), -Math.Max(LeftBounds, RightBounds - XScaleRatio));
                YLocation = Math.Max(Math.Min(YLocation, -TopBounds), -Math.Max(TopBounds, BottomBounds - YScaleRatio));
            }
        }

        /// <summary>
        /// Sets MinScale to the scale at which the plan fills the screen width, given the plan's
        /// width at the lowest zoom level as a fraction of the screen width. For example 0.3 gives
        /// level 1 (0.6 wide) enlarged by 1/0.6, so MinScale is 1.67.
        /// </summary>
        public static void CalculateMinScale(float widthRatio)
        {
            var level = 0;
            var width = widthRatio;
            while (width > 0 && width * 2 <= 1)
            {
                width *= 2;
                level++;
            }
            MinScale = width >= 1 || width <= 0 ? level : level + 1 / width - 1;
        }
    }
}
