/*
 * Shader program and buffers for drawing one textured quad at full opacity. Reset rebuilds the
 * six-index draw order for the quad's two triangles. AttachShaders compiles and links the GLSL
 * code, looks up the position and MVP handles and fills the texture-coordinate buffer. The byte
 * buffer behind the indices and the texture-coordinate buffer are static, so each Reset or
 * AttachShaders call replaces them for every instance.
 */
using Android.Graphics;
using Android.Opengl;
using Java.Nio;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class SpriteShader:Shader
    {
        /// <summary>
        /// Per-instance view over the static byte buffer _dlb.
        /// </summary>
        internal ShortBuffer DrawListBuffer;
		private static ByteBuffer _dlb;
        internal static FloatBuffer TextureCoordinates;

        //Triangle 1
        // 0 , 1 , 2
        //Triangle 2
        // 0 , 2 , 3
        private static readonly short[] DrawOrder = new short[] { 0, 1, 2, 0, 2, 3 };

	    /// <summary>
	    /// Runs the base reset first, then reallocates the index buffer; 12 bytes hold the six
	    /// 2-byte indices of DrawOrder.
	    /// </summary>
	    public override void Reset()
	    {
	        base.Reset();

            _dlb = ByteBuffer.AllocateDirect(12)
									 .Order(ByteOrder.NativeOrder());
            DrawListBuffer = _dlb.AsShortBuffer();
            DrawListBuffer.Put(DrawOrder);
            // Rewinds so OpenGL reads from the first index.
            DrawListBuffer.Position(0);
	    }

	    /// <summary>
	    /// Same mapping as the batch shader: texture x and y are shifted by 0.5 and y is flipped,
	    /// so corner (-0.5, 0.5) samples UV (0, 0).
	    /// </summary>
	    protected override string VertexShaderCode
        {
            get
            {
			    return
                    "attribute vec2 vPosition;    \n" +
                    "uniform mat4 uMVPMatrix; \n" +
                    "varying vec2 v_TexCoordinate; \n"+
                    "attribute vec2 a_TexCoordinate; \n" +
                    "void main() \n" +
                    "{ \n" +
                    "  v_TexCoordinate = vec2(a_TexCoordinate.x + 0.5 , 1.0 - (a_TexCoordinate.y + 0.5 )); \n" +
                    "  gl_Position = uMVPMatrix * vec4(vPosition.x,vPosition.y, 1.0, 1.0);  \n" +
                    "} \n";
		    }
	    }

        /// <summary>
        /// Alpha is multiplied by the constant 1.0, so the texture's own alpha is kept.
        /// </summary>
        protected override string FragmentShaderCode
        {
            get
            {
                return "precision mediump float;\n" +
                       "uniform sampler2D u_Texture; \n" +
                       "varying vec2 v_TexCoordinate; \n" +
                       "void main() \n" +
                       "{ \n" +
                       "  gl_FragColor = vec4 (texture2D(u_Texture, v_TexCoordinate).x, \n" + 
                       "                       texture2D(u_Texture, v_TexCoordinate).y, \n" +
                       "                       texture2D(u_Texture, v_TexCoordinate).z, \n" +
                       "                       texture2D(u_Texture, v_TexCoordinate).w * 1.0); \n" + 
                       "} \n";
            }
        }

        protected sealed override void AttachShaders()
        {
            VertexS = LoadShader(GLES20.GlVertexShader, VertexShaderCode);
            FragmentS = LoadShader(GLES20.GlFragmentShader, FragmentShaderCode);

            ShaderProgram = GLES20.GlCreateProgram();
            GLES20.GlAttachShader(ShaderProgram, VertexS);
            GLES20.GlAttachShader(ShaderProgram, FragmentS);
            // Attribute locations are bound before GlLinkProgram because bindings only apply at
            // link time.
            GLES20.GlBindAttribLocation(ShaderProgram, 0, "u_Texture");
            GLES20.GlBindAttribLocation(ShaderProgram, 0, "a_TexCoordinate");

            GLES20.GlLinkProgram(ShaderProgram);

            PositionHandle = GLES20.GlGetAttribLocation(ShaderProgram, "vPosition");
            GLES20.GlGetUniformLocation(ShaderProgram, "alpha");
            MvpMatrixHandle = GLES20.GlGetUniformLocation(ShaderProgram, "uMVPMatrix");
            GLES20.GlActiveTexture(GLES20.GlTexture0);
            GLES20.GlEnableVertexAttribArray(PositionHandle);
            GLES20.GlEnableVertexAttribArray(0);

            // One quad's corners, in the same order as the vertices indexed by DrawOrder.
            float[] cubeTextureCoordinateData =
			                                 {
				                                   // Default 
				                                   -0.5f, 0.5f,  		// top left
				                                   -0.5f, -0.5f, 	// bottom left
				                                   0.5f, -0.5f,		// bottom right
				                                   0.5f,  0.5f		// top right
			                                 };

            // Four bytes per float, in a direct buffer with native byte order as OpenGL requires
            // for client-side arrays.
            TextureCoordinates = ByteBuffer.AllocateDirect(
                cubeTextureCoordinateData.Length * 4).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
            TextureCoordinates.Put(cubeTextureCoordinateData);
            TextureCoordinates.Position(0);
        }
    }
}
