/*
 * Draws a plan as a pyramid of image tiles and turns zoom and fling gestures into tile level
 * changes, camera bounds and scrolling. The constructor sorts tiles by level and sets the camera's
 * minimum scale from the first tile's width against the screen width. It builds one sprite per
 * tile for a TileManager and precomputes the layer size per level. Scale picks the tile level from
 * the integer part of Camera.Scale, resizes the base, recomputes bounds and scrolls to keep the
 * zoom focus in place. CurrentZoomLevel and the loader are static and shared by every layer.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Util;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Android.Views._Utilities;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
	public class TileLayer : DrawBase, IScaleable, IScrollable, IOverlayParent, IFlingable
	{
	    private readonly int _fullWidth;
	    private readonly int _fullHeight;
		protected static PakTileLoader PakTileLoader;
		public TileManager TileManager;
		protected internal static int CurrentZoomLevel;
		/// <summary>
		/// Camera.Scale may go this far past the deepest tile level. The draw ratio Scale - level +
		/// 1 then reaches at most 4.
		/// </summary>
		private const float MaxAdditionalZoom = 3;
		/// <summary>
		/// Layer width and height in screen sizes per zoom level, filled by SetScaleSizes for
		/// levels 1 to NumberOfZ only.
		/// </summary>
		private ConcurrentDictionary<int, float> _scaleWidths;
		private ConcurrentDictionary<int, float> _scaleHeights;
		/// <summary>
		/// Fling tuning: a velocity under MinFlingSpeed stops, each tick moves and decays by
		/// velocity / FlingSpeedConstant, and the decay factor grows by FlingTickRatio per tick.
		/// </summary>
		private const float MinFlingSpeed = 0.2f;
		private const float FlingSpeedConstant = 500;
		private const float FlingTickRatio = 1.03f;
		private float _lastScale;
		private float _lastRatio;
		private float _newWidth;
		private float _newHeight;
		private float _heightDif;
		private float _widthDif;
		private TileSprite[] _currentTiles;
	    /// <summary>
	    /// Time of the last fling tick, used to space ticks at least 1/120 s apart.
	    /// </summary>
	    private DateTime _last = DateTime.Now;
		private PlanTileViewModel[] orderedTiles;

        public TileLayer(PlanTileViewModel[] tiles, int tileSize, int fullWidth, int fullHeight, PakTileLoader pakTileLoader)
		{
		    _fullWidth = fullWidth;
		    _fullHeight = fullHeight;
		    PakTileLoader = pakTileLoader;
			CurrentZoomLevel = 0;
			OverlayDrawables = new Collection<IFixedRelative>();
		    orderedTiles = tiles.OrderBy(t => t.ZoomLevel).ToArray();
			// After sorting, the first tile is at the lowest zoom level, so its pixel width over
			// the screen width sets how far the camera may zoom out.
			Camera.CalculateMinScale(PakTileLoader.LoadImage(orderedTiles.First().StorageKey).Width / (float) ImageHelper.DisplayMetrics.WidthPixels);
            var sprites = CalculateSprites(orderedTiles, tileSize);
			SetupTileManager(sprites);
			SetScaleSizes(fullWidth, fullHeight, ImageHelper.DisplayMetrics.WidthPixels, ImageHelper.DisplayMetrics.HeightPixels);
			// Sets the initial level, bounds and camera position from the current Camera.Scale.
			Scale(0, 0);
		}

        private static TileSprite[] CalculateSprites(PlanTileViewModel[] tiles, int tileSize)
        {
            //This is to resize the displayed image so that it is at the proper zoom and matches to the correct lines/points.
            var width = (float) tileSize/ImageHelper.DisplayMetrics.WidthPixels;
            var height = (float) tileSize/ImageHelper.DisplayMetrics.HeightPixels;
            var sprites = new TileSprite[tiles.Count()];

            // Screen size is stored on the shared Sprite statics before any sprite is built.
            Sprite.origionalWidth = ImageHelper.DisplayMetrics.WidthPixels;
            Sprite.origionalHeight = ImageHelper.DisplayMetrics.HeightPixels;

            // Each sprite is placed at its grid index times the tile fraction. For example, 256 px
            // tiles on a 1080 px wide screen give width 0.237, so the tile with X 3 starts at
            // 0.711.
            for (var index = 0; index < tiles.Count(); index++)
                sprites[index] = new TileSprite(tiles[index], tiles[index].StorageKey, tiles[index].X * width , tiles[index].Y * height, width, height, PakTileLoader);

			return sprites;
		}

        private void SetupTileManager(TileSprite[] sprites)
		{
			TileManager = new TileManager(sprites);
			// Covers levels 0 to NumberOfZ - 1. Copying zoom into level gives each background task
			// its own value rather than the shared loop variable.
			for (var zoom = 0; zoom < TileManager.NumberOfZ; zoom ++)
			{
				var level = zoom;
				Task.Factory.StartNew(() => TileManager.GetAtZoom(level));
			}
		}

		/// <summary>
		/// Level NumberOfZ gets the full ratio and each lower level half of the one above. For
		/// example, NumberOfZ 3, fullWidth 4320 and a 1080 px screen give 4, 2 and 1 for levels 3,
		/// 2 and 1. Level 0 gets no entry, and both tables are replaced rather than updated.
		/// </summary>
		public void SetScaleSizes(int fullWidth, int fullHeight, float currentWidth, float currentHeight)
		{
			_scaleHeights = new ConcurrentDictionary<int, float>();
			_scaleWidths = new ConcurrentDictionary<int, float>();
			var constant = 1;
            
			for (var i = TileManager.NumberOfZ; i > 0; i--)
			{
				_scaleWidths[i] = fullWidth / (currentWidth * constant);
				_scaleHeights[i] = fullHeight / (currentHeight * constant);
				constant *= 2;
			}
		}
		
		/// <summary>
		/// Sets the layer rectangle for the current level from the tables. A level with no entry,
		/// such as 0, makes it rebuild the tables and return with Right and Bottom unchanged. Other
		/// failures are rethrown with the level and edges in the message.
		/// </summary>
		public void ResizeBase()
		{
		    try
		    {
		        Left = 0.0f;
		        Top = 0.0f;

		        if (!_scaleWidths.ContainsKey(CurrentZoomLevel) || !_scaleHeights.ContainsKey(CurrentZoomLevel))
		        {
		            SetScaleSizes(_fullWidth, _fullHeight, ImageHelper.DisplayMetrics.WidthPixels,
		                ImageHelper.DisplayMetrics.HeightPixels);
		            return;
		        }

		        Right = _scaleWidths[CurrentZoomLevel];
		        Bottom = _scaleHeights[CurrentZoomLevel];
		    }
		    catch (Exception exception)
		    {
		        throw new Exception(GetType().Name + " : ResizeBase() : " +
		                            string.Format("Error resizing tile for CurrentZoomLevel={0} Right={1} Left={2} ",
		                                CurrentZoomLevel, Right, Left) + exception.Message, exception);
		    }
		}

		/// <summary>
		/// Draws only the current level's tiles that SetVisible marked visible; each TileSprite
		/// decides whether to draw, start loading or upload its texture.
		/// </summary>
		public override void Draw(bool standardScale = true)
		{
			var currentTiles = TileManager.GetAtZoom(CurrentZoomLevel);

			var tilesVisible = currentTiles.Where(tile => tile.Visible).ToList();

			foreach (var visTile in tilesVisible)
			{
				visTile.Draw();
			}
		}

		/// <summary>
		/// Each tile of the current level sets its own visibility from scaleRatio; tiles at other
		/// levels keep their previous flag.
		/// </summary>
		public override void SetVisible(float scaleRatio)
		{
			_currentTiles = TileManager.GetAtZoom(CurrentZoomLevel);

			foreach (var tile in _currentTiles)
			{
				tile.SetVisible(scaleRatio);
			}
		}

	    /// <summary>
	    /// Called after each fling tick with zero distances; it is empty here so subclasses can
	    /// react.
	    /// </summary>
	    public virtual void OnScroll(float xDistance, float yDistance)
	    {
	    }

	    /// <summary>
	    /// Runs on the thread started by OnFling and spins on the clock, acting at most every 1/120
	    /// s. It stops once view.ShouldFling turns false or both velocities are at or below
	    /// MinFlingSpeed in size. Each tick scrolls by velocity / 500 and subtracts that amount
	    /// times velocityChange, which grows 3% per tick. For example, xVelocity 1000 scrolls 2 and
	    /// drops to 998, then loses about 2.056 on the next tick.
	    /// </summary>
	    private void FlingLogic(float xVelocity, float yVelocity, PlanSurfaceView view)
		{ 
			var velocityChange = 1.0f;

			// Records the starting sign per axis. A positive start is zeroed once it falls to 0.2
			// or less, and a negative one once it rises to -0.2 or more.
			var xNegative = xVelocity > 0;
			var yNegative = yVelocity > 0;

			while (view.ShouldFling && (Math.Abs(xVelocity) > MinFlingSpeed || Math.Abs(yVelocity) > MinFlingSpeed))
			{
			    if (DateTime.Now > _last + TimeSpan.FromSeconds(1 / 120d))
			    {
                    Camera.Scroll(xVelocity / FlingSpeedConstant, yVelocity / FlingSpeedConstant);
                    OnScroll(0.0f, 0.0f);

                    if (xNegative)
                    {
                        if (xVelocity <= MinFlingSpeed)
                            xVelocity = 0;
                        else
                            xVelocity -= ((xVelocity / FlingSpeedConstant) * velocityChange);
                    }
                    else if (xVelocity >= -MinFlingSpeed)
                        xVelocity = 0;
                    else
                        xVelocity -= ((xVelocity / FlingSpeedConstant) * velocityChange);

                    if (yNegative)
                    {
                        if (yVelocity <= MinFlingSpeed)
                            yVelocity = 0;
                        else
                            yVelocity -= ((yVelocity / FlingSpeedConstant) * velocityChange);
                    }
                    else if (yVelocity >= -MinFlingSpeed)
                        yVelocity = 0;
                    else
                        yVelocity -= ((yVelocity / FlingSpeedConstant) * velocityChange);

                    velocityChange *= FlingTickRatio;

                    // Asks the view for a new frame after each camera move.
                    view.RequestRender();
			        _last = DateTime.Now;
			    }
			}
		}

        /// <summary>
        /// A change in the integer part of the scale, e.g. 1.9 to 2.1, counts as a level change.
        /// The order of steps matters. The level must be set before the bounds use it. The zoom
        /// location also reads _lastScale and the new sizes before _lastScale is updated.
        /// </summary>
        public virtual void Scale(float xLocation, float yLocation)
        {
            if (((int)Camera.Scale) != ((int)_lastScale))
                ZoomLevelHasChanged();
            else
                ZoomLevelHasNotChanged();

            CalculateNewCameraBounds();
            CalculateNewZoomLocation(xLocation, yLocation);
            
            _lastScale = Camera.Scale;
        }

        /// <summary>
        /// Scrolls by the growth in layer size times the focus point, so that point keeps its place
        /// on screen. When zooming in with the focus times the new size within 0.5 of the camera's
        /// offset, the focus first moves back by 0.5 layer units.
        /// </summary>
        private void CalculateNewZoomLocation(float xLocation, float yLocation)
        {
            if (xLocation * _newWidth < Math.Abs(Camera.XLocation) + 0.5f && _lastScale < Camera.Scale)
                xLocation -= 0.5f / _newWidth;
            if (yLocation * _newHeight < Math.Abs(Camera.YLocation) + 0.5f && _lastScale < Camera.Scale)
                yLocation -= 0.5f / _newHeight;

            Camera.Scroll(_widthDif * xLocation, _heightDif * yLocation);
        }

        /// <summary>
        /// The layer is drawn at ratio Scale - CurrentZoomLevel + 1 of the current level's size,
        /// e.g. scale 2.5 at level 2 gives 1.5. Both ratios use the current level. The size
        /// differences feed CalculateNewZoomLocation, and the camera may move from Left/Top to the
        /// scaled Right/Bottom.
        /// </summary>
        public void CalculateNewCameraBounds()
        {
            _lastRatio = _lastScale - CurrentZoomLevel + 1;
            var ratio = Camera.Scale - CurrentZoomLevel + 1;

            _newWidth = Width * ratio;
            _newHeight = Height * ratio;

            _heightDif = _newHeight - (Height * _lastRatio);
            _widthDif = _newWidth - (Width * _lastRatio);

            Camera.LeftBounds = Left;
            Camera.RightBounds = Right * ratio;
            Camera.TopBounds = Top;
            Camera.BottomBounds = Bottom * ratio;
        }

        /// <summary>
        /// Clamps to MinScale. Past the deepest level it caps the scale at NumberOfZ +
        /// MaxAdditionalZoom (NumberOfZ 4 caps 7.6 at 7); otherwise CurrentZoomLevel follows the
        /// integer scale.
        /// </summary>
        private void ZoomLevelHasNotChanged()
        {
            if (Camera.Scale <= Camera.MinScale)
            {
                Camera.Scale = Camera.MinScale;
            }

            if (((int)Camera.Scale) > TileManager.NumberOfZ)
            {
                if (Camera.Scale >= TileManager.NumberOfZ + MaxAdditionalZoom)
                {
                    Camera.Scale = TileManager.NumberOfZ + MaxAdditionalZoom;
                    return;
                }
            }
            else
                CurrentZoomLevel = (int)Camera.Scale;
        }

        /// <summary>
        /// Clamps to MinScale, then switches level and resizes the base only while the integer
        /// scale is within NumberOfZ. Overlays hear of the new level only while it is also at or
        /// above the integer MinScale.
        /// </summary>
        public void ZoomLevelHasChanged()
        {
            if (Camera.Scale <= Camera.MinScale)
            {
                Camera.Scale = Camera.MinScale;
            }

            if (((int)Camera.Scale) <= TileManager.NumberOfZ)
            {
                CurrentZoomLevel = (int)Camera.Scale;
                ResizeBase();
            }

            if (((int)Camera.Scale) <= TileManager.NumberOfZ && ((int)Camera.Scale) >= ((int)Camera.MinScale))
            {
                foreach (var overlayDrawable in OverlayDrawables)
                {
                    overlayDrawable.OnScale(CurrentZoomLevel);
                }
            }
        }

        /// <summary>
        /// Overlays kept in step with zoom; each gets OnScale when the level changes.
        /// </summary>
        public ICollection<IFixedRelative> OverlayDrawables { get; set; }

	    /// <summary>
	    /// Missing sizes default to the layer size at the current draw ratio, the same ratio
	    /// CalculateNewCameraBounds uses.
	    /// </summary>
	    public void AddToOverlay(IFixedRelative drawable, float? width = null, float? height = null)
	    {
			if (width == null)
                width = Width * (Camera.Scale - CurrentZoomLevel + 1);
			if (height == null)
                height = Height * (Camera.Scale - CurrentZoomLevel + 1);
            
            drawable.SetFixedLocation(Camera.Scale, (float)width, (float)height, TileManager.NumberOfZ, CurrentZoomLevel);

            OverlayDrawables.Add(drawable);
	    }

	    /// <summary>
	    /// Each call starts its own thread, which ends when its velocities die out or the view's
	    /// ShouldFling turns false.
	    /// </summary>
	    public void OnFling(float xVelocity, float yVelocity, PlanSurfaceView planSurfaceView)
	    {
	        var thread = new Thread(() => FlingLogic(xVelocity, yVelocity, planSurfaceView));
	        thread.Start();
	    }
	}
}
