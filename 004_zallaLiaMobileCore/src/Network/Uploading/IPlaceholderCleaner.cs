/*
 * Clears placeholders for the given markup files and record files in one call.
 */
using zallaLia.Mobile.Core.Data.Records;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    public interface IPlaceholderCleaner
    {
        void ClearPlaceholders(IEnumerable<MarkupFile> markupFiles, IEnumerable<RecordFile> recordFiles);
    }
}
