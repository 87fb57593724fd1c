/*
 * Shader program and vertex-side buffers for drawing many textured quads in one batch, with an
 * alpha uniform that fades the whole batch. AttachShaders compiles and links the GLSL code and
 * looks up the attribute and uniform handles. RecaculateBuffers then fills an index buffer and a
 * texture-coordinate buffer sized for a given number of quads. Both buffers are direct and in
 * native byte order so OpenGL can read them.
 */
using System.IO;
using Android.Opengl;
using Java.Lang;
using Java.Nio;
using Exception = System.Exception;
using IOException = Android.Opengl.GLException;
using Math = System.Math;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class SpriteBatchShader:BatchShader
    {
        /// <summary>
        /// Texture corners for one quad in the order top left, bottom left, bottom right, top
        /// right. The vertex shader adds 0.5 and flips y, so top left (-0.5, 0.5) becomes UV (0, 0)
        /// and bottom right (0.5, -0.5) becomes UV (1, 1).
        /// </summary>
        private readonly float[] _cubeTextureTemplate = {
			                                                 -0.5f, 0.5f,  		// top left
			                                                 -0.5f, -0.5f, 	// bottom left
			                                                 0.5f, -0.5f,		// bottom right
			                                                 0.5f,  0.5f		// top right
		                                                };

	    /// <summary>
	    /// Index buffer with six shorts per quad, rebuilt by RecaculateBuffers.
	    /// </summary>
	    internal ShortBuffer DrawListBuffer;
        public FloatBuffer TextureCoordinates;

	    /// <summary>
	    /// Positions are 2D; z and w are fixed at 1 before the MVP matrix is applied.
	    /// </summary>
	    protected override  string VertexShaderCode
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
        /// Samples the texture and scales only its alpha channel by the alpha uniform.
        /// </summary>
        protected override string FragmentShaderCode
        {
            get
            {
                return "precision mediump float;\n" +
                       "uniform sampler2D u_Texture; \n" +
                       "varying vec2 v_TexCoordinate; \n" +
                       "uniform float alpha; \n" +
                       "void main() \n" +
                       "{ \n" +
                       "  gl_FragColor = vec4 (texture2D(u_Texture, v_TexCoordinate).x, \n" + 
                       "                       texture2D(u_Texture, v_TexCoordinate).y, \n" +
                       "                       texture2D(u_Texture, v_TexCoordinate).z, \n" +
                       "                       texture2D(u_Texture, v_TexCoordinate).w * alpha); \n" + 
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
            // Attribute location bindings only take effect at link time, so they must come before
            // GlLinkProgram.
            GLES20.GlBindAttribLocation(ShaderProgram, 0, "u_Texture");
            GLES20.GlBindAttribLocation(ShaderProgram, 0, "a_TexCoordinate");

            GLES20.GlLinkProgram(ShaderProgram);

            // Handles can only be queried once the program is linked.
            PositionHandle = GLES20.GlGetAttribLocation(ShaderProgram, "vPosition");
            MvpMatrixHandle = GLES20.GlGetUniformLocation(ShaderProgram, "uMVPMatrix");
            AlphaHandle = GLES20.GlGetUniformLocation(ShaderProgram, "alpha");
            GLES20.GlActiveTexture(GLES20.GlTexture0);
            GLES20.GlEnableVertexAttribArray(PositionHandle);
            GLES20.GlEnableVertexAttribArray(0);
        }

        /// <summary>
        /// Location of the alpha uniform, used to set the fade of the batch.
        /// </summary>
        public int AlphaHandle{ get; set; }

        /// <summary>
        /// Call with the current number of quads before drawing. Both buffers are replaced, so
        /// earlier references keep the old sizes.
        /// </summary>
        public void RecaculateBuffers(int pinCount)
        { 
            SetupPolygonBuffers(pinCount);
            SetupTextureBuffers(pinCount);
        }

        private void SetupPolygonBuffers(int pinCount)
        {
            var list = new System.Collections.Generic.List<short>();
            
            var count = 0;
            // Quad i uses vertices 4i to 4i+3, split into triangles (0,1,2) and (0,2,3). For
            // pinCount 2 this gives 0,1,2,0,2,3,4,5,6,4,6,7. The short casts keep indices in range
            // only up to pinCount 8192.
            for (var index = 0; index < pinCount; index++)
            {
                list.AddRange(new[] { (short)(0 + count), (short)(1 + count), (short)(2 + count), (short)(0 + count), (short)(2 + count), (short)(3 + count) });
                count += 4;
            }
            

            // Two bytes per short index.
            var dlb = ByteBuffer.AllocateDirect(2 * list.Count)
                .Order(ByteOrder.NativeOrder());
            DrawListBuffer = dlb.AsShortBuffer();
            DrawListBuffer.Put(list.ToArray());
            // Rewinds so OpenGL reads from the first index.
            DrawListBuffer.Position(0);
        }

        private void SetupTextureBuffers(int pinCount)
        {
            var temp = new System.Collections.Generic.List<float>();

            for (var index = 0; index < pinCount; index++)
            {
                temp.AddRange(_cubeTextureTemplate);
            }

            var cb = temp.ToArray();
            // Four bytes per float. The template is repeated once per quad, so every quad maps the
            // full texture.
            TextureCoordinates = ByteBuffer.AllocateDirect(
                cb.Length * 4).Order(ByteOrder.NativeOrder()).AsFloatBuffer();
            TextureCoordinates.Put(cb);
            TextureCoordinates.Position(0);
        }
    }
}
