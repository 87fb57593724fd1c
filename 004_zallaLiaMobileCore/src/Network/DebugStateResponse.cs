/*
 * Debug state reply: whether the service menu is on and which patch files are available.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Network
{
    public class DebugStateResponse
    {
        public bool ServiceMenuEnabled { get; set; }
        public List<DebugPatchFile> AvailableFiles { get; set; }
    }
}
