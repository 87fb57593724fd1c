using Android.Opengl;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    /// <summary>
    /// A GL program made from a vertex and a fragment shader; subclasses give the code and link
    /// the program in AttachShaders, which Reset runs (a GL context must be current).
    /// </summary>
    public abstract class Shader
    {
        public int ShaderProgram { get; protected set; }
        public int PositionHandle { get; protected set; }
        public int MvpMatrixHandle { get; protected set; }
        protected int VertexS;
        protected int FragmentS;

        protected abstract string VertexShaderCode { get; }
        protected abstract string FragmentShaderCode { get; }
        protected abstract void AttachShaders();

        public virtual void Reset()
        {
            AttachShaders();
        }

        /// <summary>
        /// Compiles the code as a shader of the given type (GlVertexShader or GlFragmentShader).
        /// </summary>
        protected int LoadShader(int type, string shaderCode)
        {
            var shader = GLES20.GlCreateShader(type);
            GLES20.GlShaderSource(shader, shaderCode);
            GLES20.GlCompileShader(shader);
            return shader;
        }
    }

    /// <summary>
    /// Shader that draws many items from one set of buffers, rebuilt through RecaculateBuffers.
    /// </summary>
    public abstract class BatchShader : Shader
    {
    }
}
