/*
 * Compiles the outline shader for hotspot borders and builds the GL_LINES index buffer that
 * PolygonBatcher.DrawOutLine uses. The shader source matches the fill shader except for its color,
 * which has alpha 0.4. Each index is an absolute position in the packed vertex array.
 * RecaculateBuffers must therefore run again whenever the hotspots or their border point counts
 * change.
 */
#pragma warning disable 109
using System;
using System.Collections.Generic;
using Android.Opengl;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class PolygonOutlineBatchShader : Shader
    {
        internal Java.Nio.ShortBuffer DrawOutLineBuffer;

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
                 "  gl_FragColor = vec4 (0.29,0.63,0.29, 0.4); \n" +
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

            GLES20.GlEnableVertexAttribArray(PositionHandle);
        }

        public void RecaculateBuffers(Hotspot[] hotspots)
        {
            SetupOutlineBuffers(hotspots);
        }

        /// <summary>
        /// A border of n points gives n line pairs: consecutive neighbours, then one pair closing
        /// the loop from n - 1 back to 0. For n = 4 at offset 0 that is 0-1, 1-2, 2-3, 3-0, and the
        /// next hotspot starts at 4.
        /// </summary>
        private List<short> CaculateBorderDrawOrder(Hotspot[] hotspots)
        {
            var drawOrder = new List<short>();

            var offset = 0;
            foreach (var hotspot in hotspots)
            {
                for (var j = 0; j < hotspot.BorderPoints.Length - 1; j++)
                {
                    drawOrder.Add((short)((short)j + offset));
                    drawOrder.Add((short)((short)j + 1 + offset));
                }

                drawOrder.Add((short)((short)hotspot.BorderPoints.Length - 1 + offset));
                drawOrder.Add((short)(+offset));
                // The offset advances by TotalBorderPoints while local indices use
                // BorderPoints.Length. The two must agree for the indices to line up with the
                // vertices PolygonBatcher packs.
                offset += hotspot.TotalBorderPoints;
            }
            return drawOrder;
        }

        private void SetupOutlineBuffers(Hotspot[] hotspots)
        {
            var border = CaculateBorderDrawOrder(hotspots);
            // Two bytes per short index, in native order so GL reads them correctly, rewound so
            // drawing starts at index 0.
            var dlb3 = Java.Nio.ByteBuffer.AllocateDirect(2 * border.Count);
            dlb3.Order(Java.Nio.ByteOrder.NativeOrder());
            DrawOutLineBuffer = dlb3.AsShortBuffer();
            DrawOutLineBuffer.Put(border.ToArray());
            DrawOutLineBuffer.Position(0);
        }
    }
}
