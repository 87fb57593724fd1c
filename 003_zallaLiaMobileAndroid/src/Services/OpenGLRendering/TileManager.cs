/*
 * Groups tile sprites by zoom level and caches each level's array in a concurrent dictionary, so
 * render and background threads can ask for a level at once. The sprite array is static, and so is
 * the deepest level, read from the last sprite. That level is only right when sprites are sorted
 * by ascending zoom. A new manager replaces the sprites for every user.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using zallaLia.Mobile.Core.Extensions;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
	public class TileManager
	{
	    public TileManager(TileSprite[] sprites)
		{
			Tiles = sprites;
			_currentZSprites = new ConcurrentDictionary<int, TileSprite[]>();
			NumberOfZ = Tiles.Last().Tile.ZoomLevel;
			// Warms the cache for levels 0 to NumberOfZ - 1.
			for(var i = 0; i < NumberOfZ; i++)
				GetAtZoom(i);
		}

        public static TileSprite[] Tiles { get; private set; }
	    /// <summary>
	    /// Setting it rewrites the zoom level of the last sprite's tile.
	    /// </summary>
	    public static int NumberOfZ { get { return Tiles.Last().Tile.ZoomLevel; } set { Tiles.Last().Tile.ZoomLevel = value; } }
        private readonly ConcurrentDictionary<int, TileSprite[]> _currentZSprites;

        public TileSprite[] GetAtZoom(int zoomLevel)
        {
            // Concurrent callers may both filter, but TryAdd keeps only the first array stored.
            if (!_currentZSprites.ContainsKey(zoomLevel))
            {
                try
                {
                    if (!_currentZSprites.ContainsKey(zoomLevel))
                    {
                        _currentZSprites.TryAdd(zoomLevel,
                            Tiles.Where(tile => tile.Tile.ZoomLevel == zoomLevel).ToArray());
                    }
                }
                catch (Exception exception)
                {
                    throw new Exception(GetType().Name + " : GetAtZoom() : " +
                                        string.Format("Error adding Z sprite for zoomLevel={0} ", zoomLevel) +
                                        exception.Message, exception);
                }
            }

            // An empty cached array, as for a level with no tiles, is filtered again on each call.
            if (_currentZSprites[zoomLevel].None())
                _currentZSprites[zoomLevel] = Tiles.Where(tile => tile.Tile.ZoomLevel == zoomLevel)
                    .ToArray();

            return _currentZSprites[zoomLevel];
        }
    }
}
