/*
 * Event data holding a processing flag and a block size.
 */
using System;

namespace zallaLia.Mobile.Core.Services
{
    public class BlockEventArgs : EventArgs
    {
        public bool Processing { get; set; }
        public int BlockSize { get; set; }
    }
}
