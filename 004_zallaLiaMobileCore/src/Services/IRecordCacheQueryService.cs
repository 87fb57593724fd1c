/*
 * Answers record queries for a given project: record counts, section headers and counts, overdue
 * checks, full or simple view models, record IDs and the size of the required download. Declared
 * without an access modifier, this interface is internal, so only its own assembly can use it.
 * Some members take RecordSearchOptions and others RecordServiceOptions.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Services
{
    interface IRecordCacheQueryService
    {
        int GetRecordCount(RecordSearchOptions options, Project project);
        string GetNonOverdueSectionHeader(RecordSearchOptions options, Project project);
        int GetNonOverdueSectionCount(RecordServiceOptions options, Project project);
        bool OverdueRecordsExist(RecordServiceOptions options, Project project);
        IEnumerable<DetailedRecordViewModel> GetRecordViewModels(RecordSearchOptions options, Project project);
        IEnumerable<ViewModels.RecordViewModel> GetSimpleRecordViewModels(RecordSearchOptions options, Project project);
        IEnumerable<int> GetRecordIds(RecordSearchOptions recordSearchOptions, Project currentProject);
        long GetSizeOfRequiredDownload(RecordSearchOptions recordSearchOptions, Project currentProject);
    }
}
