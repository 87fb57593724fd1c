/*
 * Serves view models for a list by fetching them from a subclass in fixed-size blocks and caching
 * those blocks by block index. Counts and section headers pass straight through to the abstract
 * members. GetModelAtPosition maps a flat position to a block and an index within that block.
 * After each lookup the cache keeps only the requested block and its two neighbours, and Refresh
 * empties the cache so later lookups fetch again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Services
{
    internal abstract class ListDataSource<TViewModel> : IListDataSource<TViewModel>
    {
        private readonly Dictionary<int, TViewModel[]> _blockCache = new Dictionary<int, TViewModel[]>();

        public event EventHandler<BlockEventArgs> GetBlockFired;

        public virtual void OnGetBlock(bool processing, int blockSize)
        {
            if (GetBlockFired != null)
            {
                GetBlockFired(this, new BlockEventArgs { BlockSize = blockSize, Processing = processing });
            }
        }

        public int GetCount()
        {
            return GetCountInternal();
        }

        public int GetSectionCount()
        {
            return GetSectionCountInternal();
        }

        public int GetNumberOfItemsInSection(int sectionId)
        {
            return GetRowCountInternal(sectionId);
        }

        public string GetSectionHeader(int sectionId)
        {
            return GetSectionHeaderInternal(sectionId);
        }

        protected abstract int GetCountInternal();
        protected abstract int GetSectionCountInternal();
        protected abstract int GetRowCountInternal(int sectionId);
        protected abstract string GetSectionHeaderInternal(int sectionId);
        
        protected abstract TViewModel[] GetBlock(int limit, int offset);

        public int BlockSize
        {
            get;
            set;
        }

        public TViewModel GetModelAtPosition(int position)
        {
            // For example, with BlockSize 20, position 45 gives block 2 and index 5, and a missing
            // block 2 is fetched with offset 40.
            var blockStart = (int) Math.Floor((double) position/BlockSize);
            var blockPos = position - blockStart*BlockSize;
            var block = GetBlock(blockStart);
            ClearInvisibleBlocks(blockStart);
            // The last block can hold fewer than BlockSize items, so an index past its end throws
            // instead of reading out of range.
            if (blockPos >= block.Length)
            {
                throw new IndexOutOfRangeException($"Couldn't retrieve viewmodel at position {position}");
            }

            return block[blockPos];
        }

        private void ClearInvisibleBlocks(int blockStart)
        {
            foreach (var key in _blockCache.Keys.ToList())
            {
                // The keys are copied with ToList so entries can be removed while looping; with
                // blockStart 2, only keys 1, 2 and 3 remain.
                if (key > blockStart + 1 || key < blockStart - 1)
                {
                    _blockCache.Remove(key);
                }
            }
        }

        public void Refresh()
        {
            _blockCache.Clear();
        }

        private TViewModel[] GetBlock(int blockStart)
        {
            TViewModel[] block;
            if (!_blockCache.TryGetValue(blockStart, out block))
            {
                var offset = blockStart*BlockSize;
                _blockCache[blockStart] = GetBlock(BlockSize, offset);

                ClearInvisibleBlocks(blockStart);
            }

            return _blockCache[blockStart];
        }
    }
}
