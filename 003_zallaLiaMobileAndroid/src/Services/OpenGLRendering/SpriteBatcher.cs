/*
 * Draws every pin in one call. Each Pin recomputes its corners from offsets shared across the
 * batch, and its 8 floats are packed into Coords and copied into Fb. All pins are drawn as 6
 * indices each, using the first pin's texture. Coords must hold at least 8 floats per pin, and
 * SpriteBatchShader.DrawListBuffer must cover 6 indices per pin.
 */
using Android.Opengl;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class SpriteBatcher
    {
        static Java.Nio.FloatBuffer _vertexBuffer;

        internal static Java.Nio.FloatBuffer Fb;
        internal static float[] Coords;
        static float _lo;
        static float _ro;
        static float _height;
        static float _to;

        private static int _countOffset;
        private static int _i;
        private static int _j;
        private static float _percentage;


        public static void Draw(Pin[] sprites, float alpha, int currentTileZoom, float pinWidth, float pinHeight)
        {
            _percentage = Camera.Scale - currentTileZoom;
            var fullScale = (int)Camera.Scale - currentTileZoom;
            // Past one level the growth is damped. Camera.Scale 5.5 with tile zoom 3 gives 2.5 and
            // fullScale 2, so 1 + 1.5 / 7.5 = 1.2. _to uses the raw difference instead, giving
            // pinHeight / 3.5 here.
            _percentage = _percentage > 1 ? 1 + ((_percentage - 1) / (Camera.Scale + fullScale)) : _percentage;
            // With pinWidth 40 and _percentage 0.5, _lo is -20 + 5 = -15 and _ro is -20 - 5 = -25.
            _lo = -(pinWidth / 2) + ((pinWidth / 4) * _percentage);
            _ro = -(pinWidth / 2) - ((pinWidth / 4) * _percentage);
            _to = ((pinHeight * 1) / (Camera.Scale - currentTileZoom + 1));
            _height = pinHeight;
            _countOffset = 0;

            for (_i = 0; _i < sprites.Length; _i++)
            {
                sprites[_i].ReDoComplex(_lo, _ro, _to, _height);
                for (_j = 0; _j < 8; _j++)
                {
                    Coords[_countOffset + _j] = sprites[_i].ComplexPoints[_j];
                }
                _countOffset += 8;
            }

            // PinManager sizes Fb for its pins off the calling thread; until then the frame leaves the pins out.
            if (Fb == null || Fb.Capacity() < Coords.Length)
                return;
            Fb.Position(0);
            _vertexBuffer = Fb;
            _vertexBuffer.Put(Coords);
            _vertexBuffer.Position(0);


            ShaderManager.UseShader(ShaderManager.SpriteBatchShader);
           
            GLES20.GlUniformMatrix4fv(
                 ShaderManager.SpriteBatchShader.MvpMatrixHandle,
                 1, false, Camera.MvpMatrix, 0);
            GLES20.GlUniform1f(ShaderManager.SpriteBatchShader.AlphaHandle, alpha);


            GLES20.GlVertexAttribPointer(ShaderManager.SpriteBatchShader.PositionHandle, 2, GLES20.GlFloat,
                false, 8, _vertexBuffer);
            // Every pin is drawn with the texture of sprites[0], so the call expects at least one
            // pin and one shared texture.
            GLES20.GlBindTexture(GLES20.GlTexture2d, sprites[0].TextureDataHandle);

            GLES20.GlDrawElements(GLES20.GlTriangles, 6 * sprites.Length,
                GLES20.GlUnsignedShort,
                ShaderManager.SpriteBatchShader.DrawListBuffer);


        }
    }
}
