/*
 * Base for OpenGL drawables holding a vertex buffer, a visibility flag and edge coordinates;
 * height and width come from the edges, e.g. Top 10 and Bottom 30 give Height 20.
 */
using Android.Graphics;
using Java.Nio;

using static Android.Opengl.GLES20;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public abstract class DrawBase : IDrawable
    {
        protected FloatBuffer VertexBuffer;

        public abstract void Draw(bool standardScale = true);

        public bool Visible { get; set; }

        public float Left { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float Top { get; set; }
        public float Height { get { return Bottom - Top; } }
        public float Width { get { return Right - Left; } }
        public abstract void SetVisible(float scaleRatio);
    }
}
