/*
 * Draws a plan as tiles from two zoom levels, with hotspot and pin overlays and, last, any pin
 * being dragged. A long press creates a dragged pin and locks the camera. While DraggingPin is
 * set, scroll and down events move that pin instead of panning. Touch-up ends the drag, finds the
 * hotspot under the pin's top-left corner in 0..1 plan fractions and shows the workflow popup on
 * the UI thread. Tap-up hit-tests the visible pins. TapEventUp and UpdateVisiblePins use
 * PinManager without a null check, so AddManagers has to run first.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Opengl;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class PlanLayer : TileLayer, IRespondToLongTouch, IRespondToTap, IRespondToUp
    {
        private readonly PlanViewModel _viewModel;
        private readonly PlanSurfaceView _glSurfaceView;
        


        public bool DraggingPin = false;

        public Pin CurrentPin { get; set; }
        public HotspotManager HotspotManager { get; set; }
        public PinManager PinManager { get; set; }

        /// <summary>
        /// Per-frame scratch arrays, sized to the total tile count and refilled by
        /// GetVisibleSprites. Only the first _lowerVisible and _upperVisble entries are valid.
        /// </summary>
        private readonly TileSprite[] _lowerLayer;
        private readonly TileSprite[] _visibleSprite;

        private int _lowerVisible;
        private int _upperVisble;

        private float _alpha = 1f;
        public PlanLayer(PlanViewModel viewModel, PlanTileViewModel[] tiles, int tileSize, PlanSurfaceView glSurfaceView, int fullWidth, int fullHeight, PakTileLoader pakTileLoader)
            : base (tiles, tileSize, fullWidth, fullHeight, pakTileLoader)
        {
            _viewModel = viewModel;
            _glSurfaceView = glSurfaceView;
            _lowerLayer = new TileSprite[tiles.Length];
            _visibleSprite = new TileSprite[tiles.Length];
            ResizeBase();
            LoadInitialLayer();
        }

        /// <summary>
        /// The movement is divided by the zoom depth within the current level, so the pin keeps
        /// pace with the finger. With Camera.Scale 2.5 at level 2 the divisor is 1.5, so a scroll
        /// of 30 with XScaleRatio 1 moves the pin by -20. The sign is flipped because scroll
        /// distances run opposite to finger motion.
        /// </summary>
        public override void OnScroll(float xDistance, float yDistance)
        {
            if (!DraggingPin)
            {
                base.OnScroll(xDistance, yDistance);
                return;
            }

            CurrentPin.MoveBy(-xDistance * Camera.XScaleRatio / (Camera.Scale - CurrentZoomLevel + 1), -yDistance *  Camera.YScaleRatio / (Camera.Scale - CurrentZoomLevel + 1));
        }

        /// <summary>
        /// The new pin has no view model, so its visibility follows only the base rule. The initial
        /// MoveBy also builds its vertices. The camera stays locked until TouchEventUp.
        /// </summary>
        public void LongPressEvent(float xPosition, float yPosition)
        {
            var newPinBitmap = PinManager.RequestNewPinBitmap();
            var currentPin = new Pin(null, newPinBitmap, CurrentZoomLevel, PinManager, xPosition, yPosition);
            CurrentPin = currentPin;

            AddToOverlay(currentPin);

            currentPin.MoveBy(0f,-0.1f);
            Camera.Lock = true;
            DraggingPin = true;
            currentPin.Visible = true;
        }

        /// <summary>
        /// Returns the first hotspot that contains the point, or null if none does.
        /// </summary>
        public Hotspot IsInHotspot(float x, float y)
        {
            foreach (var hotspot in HotspotManager.All)
            {
                if (hotspot.PointWithin(x, y))
                {
                    return hotspot;
                }
            }
            return null;
        }

        /// <summary>
        /// Visibility is refreshed first. The dragged pin is drawn last so it sits on top.
        /// </summary>
        public override void Draw(bool standardScale = true)
        {
            GetVisibleSprites();
            ShaderManager.UseShader(ShaderManager.SpriteShader);
            DrawTileLayers();
            DrawBatchHotspots();
            DrawBatchPins();
            DrawAdditionalPin();
        }

        private void DrawAdditionalPin()
        {
            if (CurrentPin != null)
            {
                ShaderManager.UseShader(ShaderManager.SpriteShader);
                CurrentPin.Draw(true);
            }
        }

        private void DrawBatchHotspots()
        {
            if (HotspotManager != null)
            {
                HotspotManager.Draw();
            }
        }

        /// <summary>
        /// While a pin is being dragged, the other pins are drawn at 0.4 alpha with standard alpha
        /// blending.
        /// </summary>
        private void DrawBatchPins()
        {
            if (CurrentPin != null)
            {
                _alpha = 0.4f;
            }
            else
            {
                _alpha = 1f;
            }


            if (PinManager != null)
            {
                
                
                if(CurrentPin != null)
                    GLES20.GlBlendFunc(GLES20.GlSrcAlpha, GLES20.GlOneMinusSrcAlpha);
                PinManager.Draw(_alpha);
            }
        }

        private void DrawTileLayers()
        {
            // The lower level is drawn only when some upper tile is not yet Drawn, so it fills the
            // gaps under tiles that are still loading.
            if (IsLowerLayerVisible())
            {
                for (int i = 0; i < _lowerVisible; i++)
                    _lowerLayer[i].Draw(false);
            }

            TileSprite.TilesLoadedThisFrame = 0;

            for (int i = 0; i < _upperVisble; i++)
                _visibleSprite[i].Draw(true);
        }

        private bool IsLowerLayerVisible()
        {
            bool returnBool = false;

            for (int i = 0; i < _upperVisble; i++)
            {
                if (!_visibleSprite[i].Drawn)
                {
                    returnBool = true;
                    break;
                }
            }
            return returnBool;
        }

        /// <summary>
        /// Fills _lowerLayer from the level below CurrentZoomLevel and _visibleSprite from the
        /// current level, keeping only visible tiles. The counts are reset here, so entries left
        /// over from earlier frames are ignored.
        /// </summary>
        private void GetVisibleSprites()
        {
            SetVisible(Camera.Scale - CurrentZoomLevel + 1);

            _upperVisble = 0;
            _lowerVisible = 0;

            TileSprite[] visibleTiles = TileManager.GetAtZoom(CurrentZoomLevel - 1);

            TileSprite[] visibleTiles1 = TileManager.GetAtZoom(CurrentZoomLevel);

            for (int i = 0; i < visibleTiles.Length; i++)
            {
                if (visibleTiles[i].Visible)
                {
                    _lowerLayer[_lowerVisible] = visibleTiles[i];
                    _lowerVisible++;
                }
            }

            for (int i = 0; i < visibleTiles1.Length; i++)
            {
                if (visibleTiles1[i].Visible)
                {
                    _visibleSprite[_upperVisble] = visibleTiles1[i];
                    _upperVisble++;
                }
            }
        }

        /// <summary>
        /// Tiles from both levels go into _visibleSprite here only so that InitialTextureLoad runs
        /// on them. GetVisibleSprites rebuilds the array on the next draw.
        /// </summary>
        public void LoadInitialLayer()
        {

            SetVisible(Camera.Scale - CurrentZoomLevel + 1);

            int visibleCount = 0;

            var currentLevelTiles = TileManager.GetAtZoom(CurrentZoomLevel);
            var nextLevelTiles = TileManager.GetAtZoom(CurrentZoomLevel - 1);

            foreach (var tile in currentLevelTiles)
            {
                if (tile.Visible)
                {
                    _visibleSprite[visibleCount] = tile;
                    visibleCount++;
                }
            }

            foreach (var tile in nextLevelTiles)
            {
                if (tile.Visible)
                {
                    _visibleSprite[visibleCount] = tile;
                    visibleCount++;
                }
            }

            for (int i = 0; i < visibleCount; i++)
                _visibleSprite[i].InitialTextureLoad();
        }

        /// <summary>
        /// Every visible pin whose box contains the tap is collected, so overlapping pins can open
        /// one dialog together. The dialog is shown through RunOnUiThread. Any exception is
        /// rethrown with the tap coordinates added.
        /// </summary>
        public void TapEventUp(float xPosition, float yPosition)
        {
            try
            {
                if (!DraggingPin && _viewModel.PinsVisible)
                {
                    var pinsTapped = new List<Pin>();
                    PinManager.Drawable.ForEach(group => group.ForEach(pin => pinsTapped.AddRange(pin.Contains(xPosition, yPosition, Width, Height))));
                    if (pinsTapped != null && pinsTapped.Any())
                    {
                        (_glSurfaceView?.Context as global::Android.App.Activity)?.RunOnUiThread(() =>
                        {
                            var viewModels = pinsTapped.Select(p => p?.ViewModel);
                            if(viewModels != null) _glSurfaceView?.ShowGoToRecordDialog(viewModels);
                        });
                    }
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(GetType().Name + " : TapEventUp() : " + $"Error tapping pin at x={xPosition} y={yPosition} " + ex.Message, ex);
            }
        }

        /// <summary>
        /// The pin's Left and Top are divided by the layer size to get fractions. For example, a
        /// Left of 300 with a Width of 1200 gives 0.25. The hotspot id is 0 when no hotspot
        /// contains the point.
        /// </summary>
        public void TouchEventUp(float xPosition, float yPosition)
        {
            if (CurrentPin != null && DraggingPin)
            {

                DraggingPin = false;
                Camera.Lock = false;
                var xScaled = CurrentPin.Left/Width;
                var yScaled = CurrentPin.Top/Height;
                var poly = IsInHotspot(xScaled, yScaled);
                (_glSurfaceView.Context as global::Android.App.Activity)?.RunOnUiThread(() =>
                    {
                        _glSurfaceView.ShowWorkFlowPopup(poly?.Id ?? 0, xScaled,yScaled);
                    }
                );
               
            }
        }

        public void UpdateVisiblePins(IEnumerable<int> visblePinIds)
        {
            PinManager.UpdateVisible(visblePinIds);
            // After pin visibility changes, the surface is asked to render again.
            _glSurfaceView.RequestRender();
        }

        public void AddManagers(PinManager pinManager, HotspotManager hotspotManager)
        {
            PinManager = pinManager;
            HotspotManager = hotspotManager;
            
            var managers = new IManageOverlayItems[] { PinManager, hotspotManager };
            // Overlay items are placed against the layer size times the zoom depth within the
            // current level. With a Width of 1000, Camera.Scale 3.2 and level 3, newScale is 1200.
            var newScale = Width*(Camera.Scale - CurrentZoomLevel + 1);
            var newScaleHieight = Height*(Camera.Scale - CurrentZoomLevel + 1);

            foreach (var manager in managers)
            {
                foreach (var fixedRelative in manager.GetAll())
                {
                    AddToOverlay(fixedRelative, newScale, newScaleHieight);
                }
            }
        }

        /// <summary>
        /// rawX and rawY are compared with the pin's Left/Top fractions, so they must be 0..1
        /// fractions too. For example, a pin at Left 200 with Width 1000 sits at 0.2, and a rawX of
        /// 0.5 moves it by 300. The y move is shifted by a further 0.1.
        /// </summary>
        public void OnDown(float rawX, float rawY)
        {
            if (DraggingPin)
            {
                if (CurrentPin != null)
                {
                    var lastXScaled = CurrentPin.Left / Width;
                    var lastYScaled = CurrentPin.Top / Height;
                    var moveX = rawX - lastXScaled;
                    var moveY = rawY - lastYScaled;

                    CurrentPin.MoveBy(moveX * Width, moveY * Height - 0.1f);
                }
            }
        }

        /// <summary>
        /// The minimum scale comes from the first tile's image width divided by width, and that
        /// image is loaded synchronously. Camera.Scale is then shifted by beforeScale minus the new
        /// MinScale before the zoom level is recomputed and the layer is redrawn.
        /// </summary>
        public void Rescale(float beforeScale, float width)
        {
            Camera.CalculateMinScale(TileLayer.PakTileLoader.LoadImage(TileManager.Tiles.First().Tile.StorageKey, null).Width / width);
            Camera.Scale += beforeScale - Camera.MinScale;
            ZoomLevelHasChanged();

            Scale(0f,0f);
            Draw();
        }

    }
}
