/*
 * Collects deferred actions on a RecordQuery under build stage keys and runs them in one pass.
 * This lets the fluent methods be called in any order while the SQL fragments still come out in
 * clause order. Build sorts the stages by their enum value and runs each stage's actions in
 * insertion order. The BaseFilter and LimitDataset stages exist from the constructor, while
 * OrderBy, LimitOffset and AditionalFilter are added on first use. Build returns the same
 * RecordQuery each time, so a second call appends every fragment again.
 */
using zallaLia.Mobile.Core.Data.Local;
using System;
using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Services
{
    public class RecordQueryBuilder
    {
        private readonly RecordQuery _query;

        /// <summary>
        /// Maps each stage to its actions. The declared order of RecordQueryBuilderBuildOrder, not
        /// the call order, fixes where each fragment lands in the SQL.
        /// </summary>
        private readonly Dictionary<RecordQueryBuilderBuildOrder, List<Action>> _queryOrder;

        public RecordQueryBuilder(RecordServiceOptions options, Project project, SelectionType type)
        {
            // The RecordQuery constructor already writes SELECT through WHERE and the display ID
            // match. The start and end dates are captured now but applied only at Build.
            _query = new RecordQuery(type, project, options.Filter, options.RecordDisplayID);

            _queryOrder = new Dictionary<RecordQueryBuilderBuildOrder, List<Action>>
            {
                { RecordQueryBuilderBuildOrder.BaseFilter, new List<Action> { AddQueryFilter() } },
                { RecordQueryBuilderBuildOrder.LimitDataset, new List<Action> { AddDateRange(options.StartDate, options.EndDate) } }
            };
        }

        internal RecordQuery Build()
        {
            // Sorting by key orders the stages by enum value.
            foreach (var group in _queryOrder.OrderBy(q => q.Key))
            {
                foreach (var func in group.Value)
                {
                    func();
                }
            }

            return _query;
        }

        public RecordQueryBuilder AddAditionalFilter(AditionalFilter type)
        {

            // Either branch leaves exactly one action in the stage, so a later call replaces the
            // earlier filter type rather than adding a second one.
            if (_queryOrder.ContainsKey(RecordQueryBuilderBuildOrder.AditionalFilter))
            {
                _queryOrder[RecordQueryBuilderBuildOrder.AditionalFilter] = new List<Action>
                {
                    () => _query.AddAditionalFilter(type)
                };
            }
            else
            {
                _queryOrder.Add(RecordQueryBuilderBuildOrder.AditionalFilter, new List<Action>
                {
                     () => _query.AddAditionalFilter(type)
                });
            }


            return this;
        }

        public RecordQueryBuilder OrderBy(OrderByField orderBy)
        {
            // As with the additional filter, the last OrderBy call wins.
            if (_queryOrder.ContainsKey(RecordQueryBuilderBuildOrder.OrderBy))
            {
                _queryOrder[RecordQueryBuilderBuildOrder.OrderBy] = new List<Action>
                {
                    () => _query.AddOrderBy(orderBy)
                };
            }
            else
            {
                _queryOrder.Add(RecordQueryBuilderBuildOrder.OrderBy, new List<Action>
                {
                    () => _query.AddOrderBy(orderBy)
                });
            }

            return this;
        }

        public RecordQueryBuilder AddLimits(int? limit, int? offset)
        {
            // The last AddLimits call wins, so only one LIMIT clause can be queued.
            if (_queryOrder.ContainsKey(RecordQueryBuilderBuildOrder.LimitOffset))
            {
                _queryOrder[RecordQueryBuilderBuildOrder.LimitOffset] = new List<Action>
                {
                    () => _query.AddLimitBy(limit, offset)
                };
            }
            else
            {
                _queryOrder.Add(RecordQueryBuilderBuildOrder.LimitOffset, new List<Action>
                {
                    () => _query.AddLimitBy(limit, offset)
                });
            }
            

            return this;
        }

        public RecordQueryBuilder AddLimitByIds(IEnumerable<int> ds)
        {
            // Unlike the single-action stages, LimitDataset accumulates actions. The IDs sequence
            // is enumerated only when Build runs.
            _queryOrder[RecordQueryBuilderBuildOrder.LimitDataset].Add(() => _query.AddLimitByIds(ds));

            return this;
        }

        /// <summary>
        /// Wraps the call so the definition filter is written at Build time, within its own stage.
        /// </summary>
        private Action AddQueryFilter()
        {
            return () => _query.AddBaseFilter();
        }

        private Action AddDateRange(DateTime? startDate, DateTime? endDate)
        {
            return () => _query.AddDateRange(startDate, endDate);
        }

        public RecordQueryBuilder AddLimitByOnlyNeedingDownload(bool onlyThatNeedAttachmentDownload)
        {
            // Appended after the date range and after any earlier AddLimitByIds call in the same
            // stage.
            _queryOrder[RecordQueryBuilderBuildOrder.LimitDataset].Add(() => _query.AddOnlyAttachmentsThatNeedDownload(onlyThatNeedAttachmentDownload));

            return this;
        }
    }
}
