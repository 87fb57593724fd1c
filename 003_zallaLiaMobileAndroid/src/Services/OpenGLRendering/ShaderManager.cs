/*
 * Owns the four shared shader objects and tracks which GL program is active. Reset replaces all of
 * them and clears the tracked id, so an id from before the reset is not taken as active. Draw code
 * calls UseShader before setting uniforms. UseShader skips GlUseProgram when the requested program
 * is already current.
 */
using Android.Opengl;
using Java.Nio;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public static class ShaderManager
    {
        public static SpriteShader SpriteShader { get; set; }
        public static SpriteBatchShader SpriteBatchShader { get; set; }
        public static PolygonBatchShader PolygonBatchShader { get; set; }
        public static PolygonOutlineBatchShader PolygonOutlineBatchShader { get; set; }
        private static int _currentShader;
 
        public static void Reset()
        {
            SpriteShader = new SpriteShader();
            SpriteBatchShader = new SpriteBatchShader();
            PolygonBatchShader = new PolygonBatchShader();
            PolygonOutlineBatchShader = new PolygonOutlineBatchShader();

            SpriteShader.Reset();
            SpriteBatchShader.Reset();
            PolygonBatchShader.Reset();
            PolygonOutlineBatchShader.Reset();

            _currentShader = 0;
        }
 
        /// <summary>
        /// Only the argument's type is checked; the program used comes from the matching static
        /// property, not from the passed instance. A shader of any other type does nothing.
        /// </summary>
        public static void UseShader(Shader shader)
        {
            if (shader is SpriteShader)
            {
                if (_currentShader != SpriteShader.ShaderProgram)
                {
                    EquipShader(SpriteShader.ShaderProgram);
                    // Attribute 0 is pointed at the texture coordinates only when this program is
                    // switched in, so it stays set while the program remains active.
                    GLES20.GlVertexAttribPointer(0, 2, GLES20.GlFloat, false, 0, SpriteShader.TextureCoordinates);
                }
                return;
            }


            var batchShader = shader as SpriteBatchShader;
            if (batchShader != null)
            {
                if (_currentShader != SpriteBatchShader.ShaderProgram)
                {
                    EquipShader(SpriteBatchShader.ShaderProgram);
                    SpriteBatchShader.TextureCoordinates.Position(0);
                    GLES20.GlVertexAttribPointer(0, 2, GLES20.GlFloat, false, 0, SpriteBatchShader.TextureCoordinates);
                }
                return;
            }
            var polygonBatchShader = shader as PolygonBatchShader;
            if (polygonBatchShader != null)
            {
                // Polygon programs set no attribute pointer here; PolygonBatcher sets the position
                // pointer on every draw.
                if (_currentShader != PolygonBatchShader.ShaderProgram)
                {
                    EquipShader(PolygonBatchShader.ShaderProgram);

                }
                return;
            }

            var polygonOutlineBatchShader = shader as PolygonOutlineBatchShader;
            if (polygonOutlineBatchShader != null)
            {
                if (_currentShader != PolygonOutlineBatchShader.ShaderProgram)
                {
                    EquipShader(PolygonOutlineBatchShader.ShaderProgram);

                }
            }
        }
 
        /// <summary>
        /// Keeping _currentShader in step with GlUseProgram is what lets UseShader skip redundant
        /// switches.
        /// </summary>
        private static void EquipShader(int shader)
        {
            GLES20.GlUseProgram(shader);
            _currentShader = shader;
        }
 
    }
}
