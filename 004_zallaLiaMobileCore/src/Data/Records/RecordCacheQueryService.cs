/*
 * Runs record queries against the user database. Each method first asks RecordQueryBuilderService
 * for a RecordQuery that holds SQL text plus parameters, then executes it on
 * IDataContext.UserDatabaseConnection. Scalar results are read with ExecuteScalar, and row results
 * with Query. The builder is created here and is not injected. The data context is supplied by the
 * caller and is shared with whatever else uses that connection.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Records
{
    internal class RecordCacheQueryService : IRecordCacheQueryService
    {
	    private readonly RecordQueryBuilderService _recordQueryBuilderService;
	    private readonly IDataContext _dataContext;

		public RecordCacheQueryService(IDataContext dataContext)
        {
			_recordQueryBuilderService = new RecordQueryBuilderService();
	        _dataContext = dataContext;
        }

		public int GetRecordCount(RecordSearchOptions options, Project project)
	    {
		    var query = _recordQueryBuilderService.CountQuery(options, project);
		    // ExecuteScalar reads the first column of the first row, so the count query must
		    // return a single number.
		    return _dataContext.UserDatabaseConnection.ExecuteScalar<int>(query.Query, query.Parameters);
	    }

	    public string GetNonOverdueSectionHeader(RecordSearchOptions options, Project project)
		{
			var query = _recordQueryBuilderService.NonOverdueSectionHeadersQuery(options, project);
			// Returns the first header value only. Limit and Offset from the options decide which
			// row that is.
			return _dataContext.UserDatabaseConnection.ExecuteScalar<string>(query.Query, query.Parameters);
		}

		public int GetNonOverdueSectionCount(RecordServiceOptions options, Project project)
		{
			// The result comes from the builder's overdue-sections count query, whatever this
			// method's name says.
			var query = _recordQueryBuilderService.CountOverdueSectionsQuery(options, project);
			// gets SectionCount
			return _dataContext.UserDatabaseConnection.ExecuteScalar<int>(query.Query, query.Parameters);
		}

		public bool OverdueRecordsExist(RecordServiceOptions options, Project project)
		{
			var query = _recordQueryBuilderService.AnyOverdueRecordsQuery(options, project);
			// returns whether any records are overdue
		    return _dataContext.UserDatabaseConnection.ExecuteScalar<bool>(query.Query, query.Parameters);
		}

	    public IEnumerable<DetailedRecordViewModel> GetRecordViewModels(RecordSearchOptions options, Project project)
	    {
			var query = _recordQueryBuilderService.GetAllViewModelsQuery(options, project);
		    // The same all-view-models query feeds both this method and GetSimpleRecordViewModels.
		    // Only the row type the columns are mapped into differs.
		    return _dataContext.UserDatabaseConnection.Query<DetailedRecordViewModel>(query.Query, query.Parameters);
	    }

	    public IEnumerable<RecordViewModel> GetSimpleRecordViewModels(RecordSearchOptions options, Project project)
	    {
		    var query = _recordQueryBuilderService.GetAllViewModelsQuery(options, project);
		    return _dataContext.UserDatabaseConnection.Query<RecordViewModel>(query.Query, query.Parameters);
		}

	    public IEnumerable<int> GetRecordIds(RecordSearchOptions recordSearchOptions, Project currentProject)
	    {
		    var query = _recordQueryBuilderService.GetAllIdsQuery(recordSearchOptions, currentProject);
			// Each row is read into SqlintWrapper and reduced to its integer Value. The Select
			// runs only when the caller enumerates the result.
			return _dataContext.UserDatabaseConnection.Query<SqlintWrapper>(query.Query, query.Parameters).Select(x => x.Value);
	    }

	    public long GetSizeOfRequiredDownload(RecordSearchOptions recordSearchOptions, Project currentProject)
	    {
		    var query = _recordQueryBuilderService.GetUnDownloadedFileSize(recordSearchOptions, currentProject);
		    // Each value is widened to long before summing, so large totals do not overflow int.
		    // For example, two sizes of 1,500,000,000 add up to 3,000,000,000.
		    return _dataContext.UserDatabaseConnection.Query<SqlintWrapper>(query.Query, query.Parameters).Sum(x => (long)x.Value);
	    }
    }
}
