/*
 * Deletes MarkupFile and RecordFile entries from their repositories by ID. Each repository gets
 * one Delete call with the sequence of IDs taken from the given file objects, markup files first
 * and then record files.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;

namespace zallaLia.Mobile.Core.Network.Uploading
{
    internal class PlaceholderCleaner : IPlaceholderCleaner
    {
        private readonly IDeletingRepository<MarkupFile> _markupFileRepo;
        private readonly IDeletingRepository<RecordFile> _recordFileRepository;

        public PlaceholderCleaner(IDeletingRepository<MarkupFile> markupFileRepo, IDeletingRepository<RecordFile> recordFileRepository)
        {
            _markupFileRepo = markupFileRepo;
            _recordFileRepository = recordFileRepository;
        }

        /// <summary>
        /// A null markupFiles makes Select throw before anything is deleted. A null recordFiles
        /// throws only after the markup files have already been deleted.
        /// </summary>
        public void ClearPlaceholders(IEnumerable<MarkupFile> markupFiles, IEnumerable<RecordFile> recordFiles)
        {
            // The file sync service relies on file classes to be deleted outside the service.
            _markupFileRepo.Delete(markupFiles.Select(file => file.ID));
            _recordFileRepository.Delete(recordFiles.Select(file => file.ID));
        }
    }
}
