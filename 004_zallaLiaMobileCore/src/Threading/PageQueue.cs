using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Threading
{
    /// <summary>
    /// A simple queue implementation that's built on pages (array buckets). In other words, it is essentially the same as a List, but doesn't
    /// create a huge array of memory. This use 'paging' style, and will always be 1000 items in memory per 'page'.
    /// </summary>
    class PageQueue<T>
    {
        /// <summary>
        /// The number of items in each page. Pages are filled once and never reused, so memory is
        /// freed a page at a time as the front is consumed.
        /// </summary>
        public const int PageSize = 1000;

        public int Count { get; private set; }

        /// <summary>
        /// Add an item to the queue.
        /// </summary>
        public void Enqueue(T item)
        {
            lock(_lock)
            {
                Page page;
                // A new page is added when there is none or the last one is full.
                if (_pages.Count == 0)
                {
                    page = new Page();
                    _pages.Add(page);
                }
                else
                {
                    page = _pages[_pages.Count - 1];
                    if (page.IsFull)
                    {
                        page = new Page();
                        _pages.Add(page);
                    }
                }
                page.Enqueue(item);
                Count++;
            }
        }

        /// <summary>
        /// Remove an item from the queue.
        /// </summary>
        /// <returns>The item at the front of the queue.</returns>
        public T Dequeue()
        {
            lock(_lock)
            {
                if(_pages.Count == 0)
                {
                    throw new System.InvalidOperationException("There are no more items in the queue.");
                }

                var page = _pages[0];
                // An exhausted front page is dropped. Only one drop is needed, because only a page
                // that has been filled completely can sit ahead of another page.
                if(page.IsEmpty)
                {
                    _pages.RemoveAt(0);
                    if(_pages.Count == 0)
                    {
                        throw new System.InvalidOperationException("There are no more items in the queue.");
                    }
                    page = _pages[0];
                }

                Count--;
                return page.Dequeue();
            }
        }

        /// <summary>
        /// Clear all items from the queue that are currently in the queue.  Items added while this is running will NOT be cleared.
        /// </summary>
        public void Clear()
        {
            // Replaces the list rather than emptying it. This runs without taking the lock.
            _pages = new List<Page>();
            Count = 0;
        }

        // List of all of the pages. These are populated as new items are Enqueued. As Dequeue happens, old pages may be removed.
        List<Page> _pages = new List<Page>();
        readonly object _lock = new object();

        class Page
        {
            readonly T[] _contents = new T[PageSize];
            int _readPosition;
            int _writePosition;

            public void Enqueue(T action)
            {
                _contents[_writePosition] = action;
                _writePosition++;
            }

            /// <summary>
            /// True after PageSize writes, that is after 1000 items.
            /// </summary>
            public bool IsFull { get { return _writePosition > PageSize - 1; } }

            public bool IsEmpty { get { return _readPosition >= _writePosition; } }

            public T Dequeue()
            {
                var result = _contents[_readPosition];
                // The slot is cleared so a dequeued item is not kept alive by the page.
                _contents[_readPosition] = default(T);
                ++_readPosition;
                return result;
            }
        }
    }
}
