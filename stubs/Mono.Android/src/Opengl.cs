// Stand-in for Xamarin.Android's Android.Opengl: GLES 2 calls draw nothing (they hand out names and keep no state), GLSurfaceView drives its renderer on the calling thread, and Matrix does the real 4x4 column-major math.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;

namespace Android.Opengl
{
    public class GLException : Java.Lang.RuntimeException
    {
    }

    public enum Rendermode
    {
        WhenDirty = 0,
        Continuously = 1
    }

    public static class GLES20
    {
        public const int GlBlend = 3042;
        public const int GlClampToEdge = 33071;
        public const int GlColorBufferBit = 16384;
        public const int GlDepthTest = 2929;
        public const int GlFloat = 5126;
        public const int GlFragmentShader = 35632;
        public const int GlLines = 1;
        public const int GlNearest = 9728;
        public const int GlOne = 1;
        public const int GlOneMinusSrcAlpha = 771;
        public const int GlSrcAlpha = 770;
        public const int GlTexture0 = 33984;
        public const int GlTexture2d = 3553;
        public const int GlTextureMagFilter = 10240;
        public const int GlTextureMinFilter = 10241;
        public const int GlTextureWrapS = 10242;
        public const int GlTextureWrapT = 10243;
        public const int GlTriangles = 4;
        public const int GlUnsignedShort = 5123;
        public const int GlVertexShader = 35633;

        static int _lastName;
        static int NextName() => System.Threading.Interlocked.Increment(ref _lastName);

        public static int GlCreateProgram() => NextName();
        public static int GlCreateShader(int type) => NextName();
        public static void GlShaderSource(int shader, string source) { }
        public static void GlCompileShader(int shader) { }
        public static void GlAttachShader(int program, int shader) { }
        public static void GlLinkProgram(int program) { }
        public static void GlUseProgram(int program) { }
        public static void GlBindAttribLocation(int program, int index, string name) { }
        /// <summary>
        /// Every name gives location 0 in this stub, unlike GLES, which gives -1 for an attribute
        /// the linked program does not have.
        /// </summary>
        public static int GlGetAttribLocation(int program, string name) => 0;
        /// <summary>
        /// Every name gives location 0 here, where GLES gives -1 for a uniform the program does not
        /// have.
        /// </summary>
        public static int GlGetUniformLocation(int program, string name) => 0;
        public static void GlEnableVertexAttribArray(int index) { }
        public static void GlVertexAttribPointer(int indx, int size, int type, bool normalized, int stride, Java.Nio.Buffer ptr) { }
        public static void GlUniform1f(int location, float x) { }
        public static void GlUniformMatrix4fv(int location, int count, bool transpose, float[] value, int offset) { }
        public static void GlDrawElements(int mode, int count, int type, Java.Nio.Buffer indices) { }
        public static void GlActiveTexture(int texture) { }
        public static void GlBindTexture(int target, int texture) { }
        public static void GlTexParameteri(int target, int pname, int param) { }

        public static void GlGenTextures(int n, int[] textures, int offset)
        {
            for (var i = 0; i < n; i++) textures[offset + i] = NextName();
        }

        public static void GlBlendFunc(int sfactor, int dfactor) { }
        public static void GlEnable(int cap) { }
        public static void GlDisable(int cap) { }
        public static void GlLineWidth(float width) { }
        public static void GlClear(int mask) { }
        public static void GlClearColor(float red, float green, float blue, float alpha) { }
        public static void GlViewport(int x, int y, int width, int height) { }
    }

    public static class GLUtils
    {
        public static void TexImage2D(int target, int level, Bitmap bitmap, int border) { }
    }

    /// <summary>
    /// Calls its renderer as a GL thread would, but on the calling thread and one call at a time: OnSurfaceCreated and
    /// OnSurfaceChanged when it is laid out, OnDrawFrame on RequestRender, and queued events before the next frame.
    /// </summary>
    public class GLSurfaceView : View
    {
        public interface IRenderer
        {
            void OnDrawFrame(IGL10 gl);
            void OnSurfaceChanged(IGL10 gl, int width, int height);
            void OnSurfaceCreated(IGL10 gl, EGLConfig config);
        }

        readonly object _gl = new object();
        IRenderer _renderer;
        bool _created, _drawing, _dirty;

        public GLSurfaceView(Context context) : base(context) { }
        public GLSurfaceView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool PreserveEGLContextOnPause { get; set; }
        public Rendermode RenderMode { get; set; } = Rendermode.Continuously;

        public void SetEGLContextClientVersion(int version) { }
        public void SetEGLConfigChooser(int redSize, int greenSize, int blueSize, int alphaSize, int depthSize, int stencilSize) { }
        public void SetRenderer(IRenderer renderer) => _renderer = renderer;

        public void QueueEvent(Action r)
        {
            // Once the surface exists, the event runs at once on the calling thread, unlike
            // Android, which always queues it for the GL thread.
            lock (_gl)
            {
                if (_created) r();
                else Pending += r;
            }
        }

        public void RequestRender()
        {
            lock (_gl)
            {
                if (!_created) return;
                if (_drawing) { _dirty = true; return; }
                _drawing = true;
                try
                {
                    do
                    {
                        _dirty = false;
                        _renderer?.OnDrawFrame(null);
                    } while (_dirty);
                }
                finally
                {
                    _drawing = false;
                }
            }
        }

        event Action Pending;
        bool _surfaceLost;

        /// <summary>As on a device, a stopped activity's surface goes; when it is back (laid out again) OnSurfaceChanged runs anew.</summary>
        protected override void OnWindowVisibilityChanged(ViewStates visibility) => _surfaceLost |= visibility == ViewStates.Gone && _created;

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            if (!_surfaceLost || Width <= 0 || Height <= 0) return;
            _surfaceLost = false;
            lock (_gl) _renderer?.OnSurfaceChanged(null, Width, Height);
            RequestRender();
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            if (w <= 0 || h <= 0) return;
            lock (_gl)
            {
                if (!_created) _renderer?.OnSurfaceCreated(null, new EGLConfig());
                _renderer?.OnSurfaceChanged(null, w, h);
                _created = true;
                var pending = Pending;
                Pending = null;
                pending?.Invoke();
            }
            RequestRender();
        }
    }

    /// <summary>OpenGL matrix math on float[16] arrays in column-major order, as android.opengl.Matrix does it.</summary>
    public static class Matrix
    {
        public static void SetIdentityM(float[] sm, int smOffset)
        {
            for (var i = 0; i < 16; i++) sm[smOffset + i] = i % 5 == 0 ? 1 : 0;
        }

        public static void MultiplyMM(float[] result, int resultOffset, float[] lhs, int lhsOffset, float[] rhs, int rhsOffset)
        {
            var r = new float[16];
            for (var i = 0; i < 4; i++)
                for (var j = 0; j < 4; j++)
                {
                    float sum = 0;
                    for (var k = 0; k < 4; k++) sum += lhs[lhsOffset + k * 4 + i] * rhs[rhsOffset + j * 4 + k];
                    r[j * 4 + i] = sum;
                }
            Array.Copy(r, 0, result, resultOffset, 16);
        }

        public static void OrthoM(float[] m, int mOffset, float left, float right, float bottom, float top, float near, float far)
        {
            // Equal bounds give infinities here, unlike Android's orthoM, which throws
            // IllegalArgumentException when left equals right, bottom equals top or near equals
            // far.
            float rw = 1 / (right - left), rh = 1 / (top - bottom), rd = 1 / (far - near);
            SetIdentityM(m, mOffset);
            m[mOffset + 0] = 2 * rw;
            m[mOffset + 5] = 2 * rh;
            m[mOffset + 10] = -2 * rd;
            m[mOffset + 12] = -(right + left) * rw;
            m[mOffset + 13] = -(top + bottom) * rh;
            m[mOffset + 14] = -(far + near) * rd;
        }

        public static void ScaleM(float[] m, int mOffset, float x, float y, float z)
        {
            for (var i = 0; i < 4; i++)
            {
                m[mOffset + i] *= x;
                m[mOffset + 4 + i] *= y;
                m[mOffset + 8 + i] *= z;
            }
        }

        public static void TranslateM(float[] m, int mOffset, float x, float y, float z)
        {
            for (var i = 0; i < 4; i++)
                m[mOffset + 12 + i] += m[mOffset + i] * x + m[mOffset + 4 + i] * y + m[mOffset + 8 + i] * z;
        }

        public static void SetLookAtM(float[] rm, int rmOffset, float eyeX, float eyeY, float eyeZ, float centerX, float centerY, float centerZ, float upX, float upY, float upZ)
        {
            float fx = centerX - eyeX, fy = centerY - eyeY, fz = centerZ - eyeZ;
            var rlf = 1 / (float)Math.Sqrt(fx * fx + fy * fy + fz * fz);
            fx *= rlf; fy *= rlf; fz *= rlf;
            float sx = fy * upZ - fz * upY, sy = fz * upX - fx * upZ, sz = fx * upY - fy * upX;
            var rls = 1 / (float)Math.Sqrt(sx * sx + sy * sy + sz * sz);
            sx *= rls; sy *= rls; sz *= rls;
            float ux = sy * fz - sz * fy, uy = sz * fx - sx * fz, uz = sx * fy - sy * fx;
            var m = new float[] { sx, ux, -fx, 0, sy, uy, -fy, 0, sz, uz, -fz, 0, 0, 0, 0, 1 };
            Array.Copy(m, 0, rm, rmOffset, 16);
            TranslateM(rm, rmOffset, -eyeX, -eyeY, -eyeZ);
        }
    }
}
