/*
 * Groups a record's ID with the record files and markup files waiting to sync, and reports their
 * combined size.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels
{
    public class RecordAttachmentSyncViewModel
    {
        public int ID { get; set; }

        public IEnumerable<RecordFile> FilesToSync { get; set; }

        public IEnumerable<MarkupFile> MarkupsToSync { get; set; }

        public long SyncFileSize
        {
            get
            {
                // Both sums are recomputed on every read; an empty sequence adds 0. For example,
                // files of 100 and 200 plus a markup of 50 give 350.
                var recordFileSize = FilesToSync.Sum(file => file.FileSize);
                var markupsSize = MarkupsToSync.Sum(markup => markup.FileSize);

                return recordFileSize + markupsSize;
            }
        }
    }
}
