/*
 * Turns search options into RecordQuery objects for the cache query service. Each method creates a
 * RecordQueryBuilder for a particular SelectionType, such as count, ids, file size, overdue flags
 * or full rows. It then adds the paging, ordering, ID and download restrictions that query needs,
 * and calls Build. The overdue-section and any-overdue queries take RecordServiceOptions and add
 * no extra restrictions.
 */
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.Data.Records
{
	public class RecordQueryBuilderService
	{

		internal RecordQuery CountQuery(RecordSearchOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.Count);

			// The count applies the same download-only and ID restrictions as the id and row
			// queries, so that it agrees with them.
			recordQueryBuilder.AddLimitByOnlyNeedingDownload(options.OnlyThatNeedAttachmentDownload);

			recordQueryBuilder.AddLimitByIds(options.IDs);
			return recordQueryBuilder.Build();
		}

		internal RecordQuery CountOverdueSectionsQuery(RecordServiceOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.OverdueDateSectionCount);
			return recordQueryBuilder.Build();
		}

		internal RecordQuery AnyOverdueRecordsQuery(RecordServiceOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.AnyOverdueFlag);
			return recordQueryBuilder.Build();
		}

		internal RecordQuery GetAllViewModelsQuery(RecordSearchOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.All);

			// limit to given number of rows
			recordQueryBuilder.AddLimits(options.Limit, options.Offset);

			// order by the requested field
			recordQueryBuilder.OrderBy(options.OrderByField)
							.AddLimitByIds(options.IDs)
							.AddLimitByOnlyNeedingDownload(options.OnlyThatNeedAttachmentDownload);

			return recordQueryBuilder.Build();
		}

		internal RecordQuery NonOverdueSectionHeadersQuery(RecordSearchOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.AllDateStates);

			// limit to given number of rows
			recordQueryBuilder.AddLimits(options.Limit, options.Offset);

			// order by DateSection
			recordQueryBuilder.OrderBy(OrderByField.OverDueDate)
				.AddLimitByIds(options.IDs)
				.AddAditionalFilter(AditionalFilter.AfterTodaysDate);

			return recordQueryBuilder.Build();
		}

		internal RecordQuery GetAllIdsQuery(RecordSearchOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.Ids);
			recordQueryBuilder.AddLimitByOnlyNeedingDownload(options.OnlyThatNeedAttachmentDownload)
				.AddLimitByIds(options.IDs);
			return recordQueryBuilder.Build();
		}

		internal RecordQuery GetUnDownloadedFileSize(RecordSearchOptions options, Project project)
		{
			var recordQueryBuilder = new RecordQueryBuilder(options, project, SelectionType.FileSize);
			recordQueryBuilder
				.AddLimitByOnlyNeedingDownload(true)	
				.AddLimitByIds(options.IDs);

			return recordQueryBuilder.Build();
		}
	}
}
