/*
 * Holds a single record ID and has no other state or behaviour.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Extensions;

namespace zallaLia.Mobile.Core.Services
{
    internal class RecordIDs
    {
        public int ID { get; set; }
    }
}
