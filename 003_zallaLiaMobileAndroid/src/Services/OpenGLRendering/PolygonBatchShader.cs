/*
 * Compiles the fill shader for hotspot polygons and builds the index buffer that
 * PolygonBatcher.DrawInternal passes to GlDrawElements. The vertex shader places each 2D point,
 * with z and w set to 1, under uMVPMatrix. The fragment shader paints one fixed color at alpha
 * 0.3. RecaculateBuffers has to be called again whenever the total triangle count changes.
 */
#pragma warning disable 109
using System.Collections.Generic;
using Android.Opengl;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class PolygonBatchShader : BatchShader 
    {
        internal Java.Nio.ShortBuffer DrawListBuffer;

        protected override string VertexShaderCode =>
                 "attribute vec2 vPosition;    \n" +
                 "uniform mat4 uMVPMatrix; \n" +
                 "void main() \n" +
                 "{ \n" +
                 "  gl_Position = uMVPMatrix * vec4(vPosition.x,vPosition.y, 1.0, 1.0);  \n" +
                 "} \n";

        protected override string FragmentShaderCode =>
                 "precision mediump float;\n" +
                 "void main() \n" +
                 "{ \n" +
                 "  gl_FragColor = vec4 (0.76,0.86,0.65,0.3); \n" +
                 "} \n";

        protected override void AttachShaders()
        {
            VertexS = LoadShader(GLES20.GlVertexShader, VertexShaderCode);  
            FragmentS = LoadShader(GLES20.GlFragmentShader, FragmentShaderCode);    

            ShaderProgram = GLES20.GlCreateProgram();             
            GLES20.GlAttachShader(ShaderProgram, VertexS);   
            GLES20.GlAttachShader(ShaderProgram, FragmentS); 
            GLES20.GlLinkProgram(ShaderProgram);                
      
            PositionHandle = GLES20.GlGetAttribLocation(ShaderProgram, "vPosition");
            var alphaHandle = GLES20.GlGetUniformLocation(ShaderProgram, "alpha");
            MvpMatrixHandle = GLES20.GlGetUniformLocation(ShaderProgram, "uMVPMatrix");
    
            // The position array is enabled once here; draw code only repoints it with
            // GlVertexAttribPointer.
            GLES20.GlEnableVertexAttribArray(PositionHandle);
        }

        public void RecaculateBuffers(int totalPolys)
        {
            SetupPolygonBuffers(totalPolys);
        }

        /// <summary>
        /// Indices run consecutively, so two triangles give 0, 1, 2, 3, 4, 5 in a 12-byte direct
        /// buffer. The short cast keeps the low 16 bits, which GL reads as unsigned, so indices up
        /// to 65535 come out right.
        /// </summary>
        private void SetupPolygonBuffers(int totalPolys)
        {
            var drawOrder = new List<short>();
            var offset = 0;
            for (int i = 0; i < totalPolys; i++)
            {
                drawOrder.AddRange(new short[]{(short) offset,
                    (short) (1 + offset), (short) (2+ offset)});
                offset += 3;
            }

            var orderArray = drawOrder.ToArray();
            var dlb = Java.Nio.ByteBuffer.AllocateDirect(2 * drawOrder.Count);
            // Native byte order lets GL read the shorts correctly, and Position(0) rewinds so
            // drawing starts at the first index.
            dlb.Order(Java.Nio.ByteOrder.NativeOrder());
            DrawListBuffer = dlb.AsShortBuffer();  
            DrawListBuffer.Put(orderArray);
            DrawListBuffer.Position(0);
        }
    }
}
