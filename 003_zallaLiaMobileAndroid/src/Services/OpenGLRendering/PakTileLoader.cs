/*
 * Reads a plan's tile pack and turns it into tile view models. FactoryLoadTiles opens the pak file
 * stored under the plan's storage key. It then turns each entry name into a tile with zoom, X and
 * Y. LoadImage later decodes single entries into bitmaps. FactoryLoadTiles must run first, because
 * it sets the reader that LoadImage reads from.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Cirrious.MvvmCross.Plugins.File;
using NorteNix.Pak;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class PakTileLoader
    {
        /// <summary>
        /// Reader opened by the last FactoryLoadTiles call; LoadImage reads from it.
        /// </summary>
        private IPakReader _reader;
        private IMvxFileStore _fileStore;

        public List<PlanTileViewModel> FactoryLoadTiles(PlanViewModel viewModel, IPakReader reader, IMvxFileStore fileStore)
        {
            _reader = reader;
            _fileStore = fileStore;

            var path = _fileStore.NativePath(viewModel.StorageKey);

            _reader.Open(path);

            //Convert to array so Android doesn't lazy load the enumerator and always read the last pakReader instance.
            var pakItems = reader.GetFiles().ToArray();

            var tiles = new List<PlanTileViewModel>();

            foreach (var item in pakItems)
            {
                // Entry names are read as zoom-x-y before the first dot, e.g. "2-3-5.png" gives
                // zoom 2, X 3, Y 5. A non-numeric part makes int.Parse throw, and a name with
                // fewer than three parts throws when indexing.
                var zxy = item.Key.Split('.')[0].Split('-').Select(id => int.Parse(id)).ToArray();
                var tile = new PlanTileViewModel();

                tile.StorageKey = item.Key; 
                tile.ZoomLevel = zxy[0];
                tile.X = zxy[1];
                tile.Y = zxy[2];

                tiles.Add(tile);
            }

            return tiles;
        }
        
        /// <summary>
        /// Decodes one pak entry by key, passing options to the decoder only when they are given.
        /// </summary>
        public Bitmap LoadImage(string file, BitmapFactory.Options options = null)
        {
            return options == null ? BitmapFactory.DecodeStream(_reader.GetFile(file)) : BitmapFactory.DecodeStream(_reader.GetFile(file), null, options);
        }
    }
}
