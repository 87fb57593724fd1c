/*
 * Base for touch drawing tools, whose finished strokes, undo list, current path and current paint
 * are all static, so every tool instance shares them. Reset builds the default green, round-capped
 * stroke paint; until it runs Paint stays null, since the constructor only copies a paint that
 * already exists.
 */
using Android.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Android.Services.Drawing
{
    public abstract class DrawingTool
    {
        /// <summary>
        /// Finished strokes in drawing order; Undo takes from the end.
        /// </summary>
        public static List<Pathpaintpairing> Paths = new List<Pathpaintpairing>();
        /// <summary>
        /// Strokes removed by Undo, most recent last, for Redo to restore.
        /// </summary>
        public static List<Pathpaintpairing> UndonePaths = new List<Pathpaintpairing>();

        public class Pathpaintpairing
        {
            public Path Path { get; set; }

            public Paint Paint { get; set; }
        }

        protected float LastX;
        protected float LastY;

        public abstract void TouchUp();
        public abstract void TouchDown(float x, float y);
        public abstract void TouchMove(float x, float y);

        public static Path Path { get; protected set; }
        public static Paint Paint { get; set; }

        public DrawingTool()
        {
            Path = new Path();

            if ( Paint != null )
                Paint = new Paint(Paint) { StrokeWidth = 12f };
        }

        /// <summary>
        /// Moves the newest stroke to the undone list; returns false when nothing is drawn.
        /// </summary>
        public bool Undo()
        {
            if (Paths.Count > 0)
            {
                UndonePaths.Add(Paths.Last());
                Paths.RemoveAt(Paths.Count - 1);
                return true;
            }

            return false;
        }

        public bool Redo()
        {
            if (UndonePaths.Count > 0)
            {
                Paths.Add(UndonePaths.Last());
                UndonePaths.RemoveAt(UndonePaths.Count - 1);
                return true;
            }

            return false;
        }

        public void Reset()
        {
            ResetPath();

            Paint = new Paint
            {
                AntiAlias = true,
                Dither = true,
                Color = Color.Green
            };
            Paint.SetStyle(Paint.Style.Stroke);
            Paint.StrokeJoin = Paint.Join.Round;
            Paint.StrokeCap = Paint.Cap.Round;
            Paint.StrokeWidth = 12;
        }

        /// <summary>
        /// Clears finished strokes and the current path but keeps UndonePaths, so Redo can still
        /// restore strokes undone earlier.
        /// </summary>
        public void ResetPath()
        {
            Paths = new List<Pathpaintpairing>();
            Path = new Path();
        }

        protected const float TouchTolerance = 4;
    }
}
