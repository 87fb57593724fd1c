/*
 * Sprite for one plan tile that loads its bitmap and GL texture lazily as it is drawn. Draw first
 * starts a background bitmap load, then uploads the texture once the bitmap exists, and after that
 * draws. Texture uploads are limited by the static counter TilesLoadedThisFrame against
 * MaxTilesToLoad unless forced.
 */
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Graphics;
using Android.Opengl;
using Cirrious.MvvmCross.Plugins.File;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class TileSprite: Sprite
    {
        public readonly PlanTileViewModel Tile;
        private readonly PakTileLoader _pakTileLoader;
        public bool Drawn { get; set; }
        public bool Loading { get; set; }
        public static int TilesLoadedThisFrame;
        private const int MaxTilesToLoad = 1;
        public bool BeginPreloading { get; set; }

        public TileSprite(PlanTileViewModel tile, string path, float xPosition, float yPosition, float width, float height, PakTileLoader pakTileLoader) : base(path, xPosition, yPosition, width, height)
        {
            Tile = tile;
            _pakTileLoader = pakTileLoader;
            // Starts hidden until SetVisible marks it.
            Visible = false;
        }

        public override void Draw(bool standardScale = true)
        {
            if (Bitmap != null && Loaded)
            {
                base.Draw(standardScale);
                Drawn = true;
                return;
            }
            if (Bitmap == null && !Loaded && !BeginPreloading)
            {
                UploadTexture();
                return;
            }
            // A non-standard scale forces the upload past the cap.
            if (Bitmap != null && !Loaded && !Loading)
                PreLoadTexture(true, standardScale == false);
        }

        /// <summary>
        /// Loads the bitmap and texture synchronously, bypassing the cap.
        /// </summary>
        public void InitialTextureLoad()
        {
            Reload(_pakTileLoader);
            PreLoadTexture(false, true);
        }

        private void UploadTexture()
        {
            BeginPreloading = true;
            // BeginPreloading is set before the task starts so later frames do not start a second
            // load.
            Task.Factory.StartNew(() => Reload(_pakTileLoader));
        }

        private void PreLoadTexture(bool reloadtexture, bool forceLoad)
        {
            if (TilesLoadedThisFrame >= MaxTilesToLoad && !forceLoad)
                return;

            Loading = true;
            TextureDataHandle = LoadTexture(reloadtexture);
            TilesLoadedThisFrame++;
        }
    }
}
