/*
 * Draws all hotspots each frame in two batched calls, a fill pass and an outline pass. Each pass
 * flattens every hotspot's points, in array order, into a static float array of x, y pairs. It
 * then copies that array into the shared FloatBuffer and draws with indices prepared by the
 * matching shader. The caller must size BorderCoordinates, InternalCoordinates and FloatBuffer
 * beforehand. The shaders' index buffers must have been built from the same hotspots in the same
 * order.
 */
#pragma warning disable 109
using System.Collections.Generic;
using Android.Opengl;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class PolygonBatcher
    {
        static Java.Nio.FloatBuffer _vertexBuffer;

        public static float[] BorderCoordinates { get; set; }
        public static float[] InternalCoordinates { get; set; }
        public static Java.Nio.FloatBuffer FloatBuffer;

        private static int _totalLinesToDraw;
        private static int _totalPolys;
        private static int _positionOffset;
        private static int _xyoffset;

        public void Draw(Hotspot[] hotspots)
        {
          // Uses standard alpha blending for the translucent colors. The fill is drawn first so
          // the outlines sit on top, and blending is set to GlOne, GlOneMinusSrcAlpha afterwards.
          GLES20.GlBlendFunc(GLES20.GlSrcAlpha, GLES20.GlOneMinusSrcAlpha);

            DrawInternal(hotspots);
            DrawOutLine(hotspots);


            GLES20.GlBlendFunc(GLES20.GlOne, GLES20.GlOneMinusSrcAlpha);
        }

        private void DrawOutLine(IList<Hotspot> hotspots)
        {
            _totalLinesToDraw = 0;
            _positionOffset = 0;

            for (var i = 0; i < hotspots.Count; i++)
            {
                _xyoffset = 0;
                for (var j = 0; j < hotspots[i].BorderPoints.Length; j++)
                {
                    BorderCoordinates[_xyoffset + _positionOffset] = hotspots[i].BorderPoints[j].X;
                    BorderCoordinates[_xyoffset + 1 + _positionOffset] = hotspots[i].BorderPoints[j].Y;
                    _xyoffset += 2;
                }
                // Example: hotspots with 4 and 3 border points fill floats 0-7 and 8-13 and give 7
                // lines. That is 14 indices, matching the 2 * (4 + 3) entries
                // CaculateBorderDrawOrder builds.
                _positionOffset += hotspots[i].BorderPoints.Length * 2;
                _totalLinesToDraw += hotspots[i].TotalEdges;
            }


            FloatBuffer.Position(0);
            _vertexBuffer = FloatBuffer;
            // Put copies the whole array, so FloatBuffer's capacity must be at least its length.
            // GlDrawElements reads client-side arrays during the call, which lets one buffer be
            // refilled for the second pass.
            _vertexBuffer.Put(BorderCoordinates);
            _vertexBuffer.Position(0);

            ShaderManager.UseShader(ShaderManager.PolygonOutlineBatchShader);

            GLES20.GlUniformMatrix4fv(ShaderManager.PolygonOutlineBatchShader.MvpMatrixHandle, 1, false, Camera.MvpMatrix, 0);
            // A stride of 2 * 4 bytes means two tightly packed floats per vertex.
            GLES20.GlVertexAttribPointer(ShaderManager.PolygonOutlineBatchShader.PositionHandle, 2, GLES20.GlFloat,
                false, 2 * 4, _vertexBuffer);

            GLES20.GlDrawElements(GLES20.GlLines, _totalLinesToDraw * 2,
                GLES20.GlUnsignedShort,ShaderManager.PolygonOutlineBatchShader.DrawOutLineBuffer);
        }

        private void DrawInternal(IList<Hotspot> hotspots)
        {
            _totalPolys = 0;
            _positionOffset = 0;

            for (var i = 0; i < hotspots.Count; i++)
            {
                _xyoffset = 0;
                for (var j = 0; j < hotspots[i].InternalPoints.Length; j++)
                {
                    InternalCoordinates[_xyoffset + _positionOffset] = hotspots[i].InternalPoints[j].X;
                    InternalCoordinates[_xyoffset + 1 + _positionOffset] = hotspots[i].InternalPoints[j].Y;
                    _xyoffset += 2;
                }
                _positionOffset += hotspots[i].InternalPoints.Length * 2;
                _totalPolys += hotspots[i].TotalPolygons;
            }
            FloatBuffer.Position(0);
            _vertexBuffer = FloatBuffer;
            _vertexBuffer.Put(InternalCoordinates);
            _vertexBuffer.Position(0);

            ShaderManager.UseShader(ShaderManager.PolygonBatchShader);

            GLES20.GlUniformMatrix4fv(ShaderManager.PolygonBatchShader.MvpMatrixHandle, 1, false, Camera.MvpMatrix, 0);

            GLES20.GlVertexAttribPointer(ShaderManager.PolygonBatchShader.PositionHandle, 2, GLES20.GlFloat,
                false, 8, _vertexBuffer);

            // Needs DrawListBuffer built for at least _totalPolys triangles through
            // PolygonBatchShader.RecaculateBuffers.
            GLES20.GlDrawElements(GLES20.GlTriangles, 3 * _totalPolys,
                GLES20.GlUnsignedShort,
                ShaderManager.PolygonBatchShader.DrawListBuffer);
        }
    }
}
