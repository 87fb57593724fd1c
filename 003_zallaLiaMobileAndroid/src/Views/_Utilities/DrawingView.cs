/*
 * Image view for drawing strokes over an optional markup bitmap. Touches feed the DrawingTool, a
 * Brush by default, and OnDraw paints its finished Paths plus the stroke in progress on top of the
 * view's image. A separate backing bitmap holds the markup scaled to the view size; it is created
 * in OnSizeChanged and rebuilt by Clear. Save draws the finished paths into that bitmap and writes
 * it out as PNG.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.IO;
using zallaLia.Mobile.Android.Extensions;
using zallaLia.Mobile.Android.Services.Drawing;
using Environment = Android.OS.Environment;
using File = System.IO.File;
using Path = Android.Graphics.Path;
using Bitmap = Android.Graphics.Bitmap;
using Canvas = Android.Graphics.Canvas;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using AndroidImageView = Android.Widget.ImageView;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public class DrawingView : AndroidImageView
    {
        private readonly Context _context;

        private Bitmap _bitmap;

        private Bitmap _markup;

        private Canvas _canvas;

        public DrawingTool DrawingTool { get; set; }

        public DrawingView(Context c, IAttributeSet attribute)
            : base(c, attribute)
        {
            _context = c;
            DrawingTool = new Brush();
            DrawingTool.Reset();
        }

        public void SetImageToDrawOn(Bitmap markup)
        {
            // Markup set after the first size change is shown by the view but is not copied into
            // the backing bitmap until the next size change or Clear.
            _markup = markup;
            SetImageBitmap(_markup);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (_markup != null)
            {
                // The markup is scaled to exactly the view's size, ignoring its aspect ratio.
                _bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb4444);
                _canvas = new Canvas(_bitmap);
                _canvas.DrawBitmap(Bitmap.CreateScaledBitmap(_markup, w, h, false), 0, 0, new Paint());
            }
            else
            {
                if (h == 0)
                {
                    // A zero height falls back to half the width; for example, 800 px wide gives
                    // 400 px.
                    h = (w / 2);
                }
                _bitmap = Bitmap.CreateBitmap(w, h, Bitmap.Config.Argb4444);
                _canvas = new Canvas(_bitmap);
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            foreach (var pair in DrawingTool.Paths)
            {

                canvas.DrawPath(pair.Path, pair.Paint);
            }

            // The unfinished path is drawn last so it sits above the finished strokes.
            canvas.DrawPath(DrawingTool.Path, DrawingTool.Paint);
        }

        /// <summary>
        /// Only finished paths are drawn into the backing bitmap, and a stroke in progress is left
        /// out; each call draws them onto the same bitmap again.
        /// </summary>
        public byte[] Save(System.IO.Stream fileStream)
        {
            foreach (var pair in DrawingTool.Paths)
            {
                _canvas.DrawPath(pair.Path, pair.Paint);
            }


            byte[] bitmapdata;
            using (System.IO.MemoryStream bytes = new System.IO.MemoryStream())
            {
                // PNG is lossless, so the quality value 90 has no effect.
                _bitmap.Compress(Bitmap.CompressFormat.Png, 90, bytes);
                bitmapdata = bytes.ToArray();
            }

            fileStream.Write(bitmapdata, 0, bitmapdata.Length);
            // The caller's stream is closed here; the same PNG bytes are also returned.
            fileStream.Close();

            return bitmapdata;

        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            float eventX = e.GetX();
            float eventY = e.GetY();

            switch (e.Action)
            {
                case MotionEventActions.Down:

                    DrawingTool.TouchDown(eventX, eventY);
                    Invalidate();
                    break;
                case MotionEventActions.Move:

                    DrawingTool.TouchMove(eventX, eventY);
                    Invalidate();
                    break;
                case MotionEventActions.Up:


                    DrawingTool.TouchUp();
                    Invalidate();
                    break;
            }
            // Returning true consumes every touch, so Move and Up events keep arriving after Down;
            // other actions are consumed without effect.
            return true;
        }

        public void Undo()
        {
            // Nothing is redrawn when the tool reports nothing to undo.
            if (!DrawingTool.Undo())
            {
                return;
            }

            Invalidate();
            // Also draws the view's image onto the backing canvas.
            base.OnDraw(_canvas);
        }

        public void Redo()
        {
            if (!DrawingTool.Redo())
            {
                return;
            }
            Invalidate();
            base.OnDraw(_canvas);
        }

        public void Clear()
        {
            
            DrawingTool.ResetPath();
            // Keeps the current backing size; _bitmap must already exist, so Clear needs a prior
            // size change.
            var height = _bitmap.Height;
            var width = _bitmap.Width;

            _bitmap.CleanUpMemory(_context);

            _bitmap = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb4444);

            _canvas = new Canvas(_bitmap);
            if (_markup != null)
            {
                _canvas.DrawBitmap(Bitmap.CreateScaledBitmap(_markup, width, height, false), 0, 0, new Paint());
            }

            Invalidate();
            
        }
    }
}
