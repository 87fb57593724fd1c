/*
 * One textured rectangle drawn as two triangles from four corners. There are three ways to build
 * it. A bitmap can be uploaded as a texture at once, an already loaded texture and vertex buffer
 * can be passed in, or a path can be stored and loaded later by Reload. SetVisible compares the
 * rectangle with the camera position. Draw binds the texture and draws six indices from
 * SpriteShader's shared index buffer.
 */
using System.Threading.Tasks;
using Android.Graphics;
using Android.Opengl;
using Java.IO;
using Java.Nio;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class Sprite : DrawBase
    {
        public int TextureDataHandle;

        protected Bitmap Bitmap;
        protected ByteBuffer ByteBuffer;
        protected FloatBuffer FloatBuffer;
        public bool Loaded { get; set; }
        private readonly string _bitmapPath = "";
        /// <summary>
        /// Divisors Reload uses to turn a bitmap's pixel size into sprite size. They must be set
        /// before Reload, since a zero would make Right and Bottom infinite.
        /// </summary>
        public static float origionalWidth;
        public static float origionalHeight;

        public Sprite(Bitmap bitmap
            , float xPosition = 0.0f, float yPosition = 0.0f,
            float? width = null, float? height = null)
        {
            Left = xPosition;
            Top = yPosition;

            // Without an explicit size, the rectangle is the bitmap size as a fraction of the
            // display. A 270-pixel-wide bitmap on a 1080-pixel display gives a width of 0.25.
            if (width != null)
                Right = xPosition + (float)width;
            else
                Right = xPosition + bitmap.Width / (float)ImageHelper.DisplayMetrics.WidthPixels;

            if (height != null)
                Bottom = yPosition + (float)height;
            else
                Bottom = yPosition + bitmap.Height / (float)ImageHelper.DisplayMetrics.HeightPixels;

            Bitmap = bitmap;
            // 36 bytes hold nine floats; LoadVertex writes eight, the x, y of four corners.
            ByteBuffer = Java.Nio.ByteBuffer.AllocateDirect(36);
            ByteBuffer.Order(ByteOrder.NativeOrder());
            FloatBuffer = ByteBuffer.AsFloatBuffer();
            LoadVertex();
            TextureDataHandle = LoadTexture(true);
        }

        /// <summary>
        /// Takes an existing texture handle and vertex buffer, so no upload or LoadVertex runs
        /// here. The caller's buffer must already hold the corner coordinates.
        /// </summary>
        public Sprite(Bitmap bitmap, int bitmapId, FloatBuffer floatBuffer, float xPosition = 0.0f, float yPosition = 0.0f,
            float width = 0.0f, float height = 0.0f)
        {
            Left = xPosition;
            Top = yPosition;

            Right = xPosition + width;
            Bottom = yPosition + height;

            FloatBuffer = floatBuffer;
            VertexBuffer = floatBuffer;
            TextureDataHandle = bitmapId;
            Bitmap = bitmap;
            Loaded = true;
        }

        /// <summary>
        /// Stores only the path and an estimated size; the bitmap, its real size and the vertices
        /// come from Reload.
        /// </summary>
        public Sprite(string path, float xPosition, float yPosition, float estTileSizeX, float estTileSizeY)
        {
            _bitmapPath = path;
            Left = xPosition;
            Top = yPosition;
            Right = Left + estTileSizeX;
            Bottom = Top + estTileSizeY;
        }

        /// <summary>
        /// Recomputes the size from the bitmap and rewrites the vertices but uploads no texture.
        /// TextureDataHandle stays as it was unless LoadTexture is called.
        /// </summary>
        public void Reload(PakTileLoader packTileLoader)
        {
            ByteBuffer = Java.Nio.ByteBuffer.AllocateDirect(36);
            ByteBuffer.Order(ByteOrder.NativeOrder());
            if (Bitmap == null)
            {
                Bitmap = packTileLoader.LoadImage(_bitmapPath, null);
            }

            Right = Left + Bitmap.Width / origionalWidth;
            Bottom = Top + Bitmap.Height / origionalHeight;

            LoadVertex();
        }

        /// <summary>
        /// standardScale picks Camera.MvpMatrix, otherwise Camera.DoubleScaleMvpMatrix. A stride of
        /// 8 bytes means two floats per vertex.
        /// </summary>
        public override void Draw(bool standardScale = true)
        {
            if (standardScale)
            {
                GLES20.GlUniformMatrix4fv(
                    ShaderManager.SpriteShader.MvpMatrixHandle,
                    1, false, Camera.MvpMatrix, 0);
            }
            else
            {
                GLES20.GlUniformMatrix4fv(
                    ShaderManager.SpriteShader.MvpMatrixHandle,
                    1, false, Camera.DoubleScaleMvpMatrix, 0);
            }
            GLES20.GlVertexAttribPointer(ShaderManager.SpriteShader.PositionHandle, 2, GLES20.GlFloat,
                false, 8, VertexBuffer);
            GLES20.GlBindTexture(GLES20.GlTexture2d, TextureDataHandle);
            GLES20.GlDrawElements(GLES20.GlTriangles, 6,
                GLES20.GlUnsignedShort,
                ShaderManager.SpriteShader.DrawListBuffer);
        }


        /// <summary>
        /// Visible requires overlap on both axes. Example with scaleRatio 2, Camera.XScaleRatio 0.5
        /// and Camera.XLocation -0.4: Left 0.1 gives -0.3 &lt; 0.4 and Right 0.3 gives 0.6 &gt;
        /// 0.4, so the x test passes.
        /// </summary>
        public override void SetVisible(float scaleRatio)
        {
            if ((Left * scaleRatio - Camera.XScaleRatio) < -Camera.XLocation &&
                (Right * scaleRatio ) > -Camera.XLocation )
            {
                if ((Top * scaleRatio - Camera.YScaleRatio) < -Camera.YLocation &&
                        (Bottom * scaleRatio) > -Camera.YLocation )
                {
                    Visible = true;
                }
                else
                {
                    Visible = false;
                }
            }
            else
            {
                Visible = false;
            }
        }

        /// <summary>
        /// Nearest filtering and edge clamping are set on the new texture before GLUtils.TexImage2D
        /// copies the bitmap into it. Once that copy has returned, recycling the bitmap on a
        /// background task leaves the texture intact.
        /// </summary>
        public int LoadTexture(bool recycle)
        {
            var textureHandle = new int[1];
            GLES20.GlGenTextures(1, textureHandle, 0);

            GLES20.GlBindTexture(GLES20.GlTexture2d, textureHandle[0]);
            GLES20.GlTexParameteri(GLES20.GlTexture2d, GLES20.GlTextureMinFilter, GLES20.GlNearest);
            GLES20.GlTexParameteri(GLES20.GlTexture2d, GLES20.GlTextureMagFilter, GLES20.GlNearest);
            GLES20.GlTexParameteri(GLES20.GlTexture2d, GLES20.GlTextureWrapS, GLES20.GlClampToEdge);
            GLES20.GlTexParameteri(GLES20.GlTexture2d, GLES20.GlTextureWrapT, GLES20.GlClampToEdge);

            GLUtils.TexImage2D(GLES20.GlTexture2d, 0, Bitmap, 0);

            Task.Factory.StartNew(() =>
            {
                if (recycle)
                {
                    Bitmap.Recycle();
                }
            });
            Loaded = true;
            return textureHandle[0];

        }

        /// <summary>
        /// Corner order is Left-Top, Left-Bottom, Right-Bottom, Right-Top; the shared index
        /// buffer's six indices refer to these four positions.
        /// </summary>
        protected virtual void LoadVertex()
        {
            #region Sprite Vertex Coordinates

            var vertextCoordinates = new float[]{
                Left,       Top,        
                Left,       Bottom,
                Right,       Bottom,
                Right,        Top
            };

            #endregion

            // The float view shares the byte buffer's memory, and rewinding to 0 lets GL read from
            // the first corner.
            VertexBuffer = ByteBuffer.AsFloatBuffer();
            VertexBuffer.Put(vertextCoordinates);
            VertexBuffer.Position(0);
        }
    }
}
