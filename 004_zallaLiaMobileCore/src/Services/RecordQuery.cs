/*
 * Assembles one SQLite query over RecordData as text in a StringBuilder, together with a parallel
 * list of values for its ? placeholders. The constructor writes the SELECT part chosen by
 * SelectionType, the filter JOINs, a WHERE on the project and an optional display ID match. Each
 * public Add method then appends one more fragment at the end. Because fragments are only ever
 * appended, callers must add them in SQL clause order: conditions, then grouping and ordering,
 * then LIMIT. RecordQueryBuilder arranges this. Query and Parameters are read after the last
 * append and must be passed to the database together.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace zallaLia.Mobile.Core.Services
{
    /// <summary>
    /// Select 
    ///     Type
    /// 
    /// From
    ///     Record
    ///     Joins
    /// 
    /// Where
    ///     
    /// 
    /// GroupBy
    /// 
    /// OrderBy
    /// 
    /// Limit
    /// </summary>
    internal class RecordQuery
    {
        #region Fields

        /// <summary>
        /// Kept from the constructor so AddBaseFilter can write the definition filter later. A null
        /// or invalid filter means no filter JOINs and no definition clause.
        /// </summary>
        private RecordFilter _filter;
        private readonly StringBuilder _modelQuery;
        /// <summary>
        /// Values for the ? placeholders, in the exact order the placeholders appear in the text.
        /// Any append that adds placeholders must add its values at the same time.
        /// </summary>
        private readonly List<object> _parameters;

        /// <summary>
        /// Each map sends an enum value to the method that appends its SQL. A value with no entry
        /// makes the lookup throw KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<SelectionType, Action> _selectStatements;
        private readonly Dictionary<OrderByField, Action> _orderStatements;

        private readonly Dictionary<AditionalFilter, Action> _aditionalFilterStatements;

        #endregion

        #region Constructors

        public RecordQuery(SelectionType type, Project project, RecordFilter filter = null, string recordDisplayID = null)
        {
            _modelQuery = new StringBuilder();
            _parameters = new List<object>();

            _selectStatements = new Dictionary<SelectionType, Action>
            {
                { SelectionType.All, Select_All },
                { SelectionType.Count, Select_Count },
                { SelectionType.OverdueDateSectionCount, Select_OverdueDateSection },
                { SelectionType.DateGroupingSectionCount, Select_DateGroupingSection },
                { SelectionType.AnyOverdueFlag, Select_AnyOverdueFlag },
                { SelectionType.AllDateStates, Select_DateState },
                { SelectionType.Ids, Select_Ids },
                { SelectionType.FileSize, Select_FileSize },
            };

            _orderStatements = new Dictionary<OrderByField, Action>
            {
                { OrderByField.LastModifiedDate, OrderBy_LastModified },
                { OrderByField.OverDueDate, OrderBy_OverdueDate },
            };

            _aditionalFilterStatements = new Dictionary<AditionalFilter, Action>
            {
                {AditionalFilter.AfterTodaysDate, AditionalFilter_DateAfterToday }
            };

            // Must run before AddFindByName, because that method's AND clause attaches to the
            // WHERE written here.
            AddSelect(type, project, filter);

            if (!string.IsNullOrWhiteSpace(recordDisplayID))
            {
                AddFindByName(recordDisplayID);
            }
        }

        #endregion

        #region Methods

        private void AddFindByName(string recordDisplayID)
        {
            // COLLATE NOCASE makes the display ID match ignore ASCII letter case.
            _modelQuery.Append("AND RecordData.RecordDisplayID = ? COLLATE NOCASE ");
            _parameters.Add(recordDisplayID);
        }

        private void AddSelect(SelectionType type, Project project, RecordFilter filter)
        {
            _filter = filter;

            _modelQuery.Append("SELECT ");
            _selectStatements[type]();
            _modelQuery.AppendLine();
            _modelQuery.AppendLine("FROM RecordData ");
            _modelQuery.AppendLine();

            // The filter JOINs come before WHERE in the text, so their values are added to
            // _parameters before the project ID.
            if (_filter != null && _filter.IsValid())
            {
                AddFilterJoins(_modelQuery, _parameters);
            }

            _modelQuery.AppendLine("WHERE RecordData.ProjectID = ? ");
            _parameters.Add(project.ID);
        }

        public void AddLimitBy(int? limit, int? offset)
        {
            // Both limit and offset are needed; with only one of them, no LIMIT clause is written.
            // The numbers go into the text, not into _parameters.
            if (offset.HasValue && limit.HasValue)
            {
                _modelQuery.AppendFormat("LIMIT {0} OFFSET {1}", limit, offset);
                _modelQuery.AppendLine();
            }
        }

        public void AddBaseFilter()
        {
            if (_filter != null && _filter.IsValid())
            {
                WriteFilter(_modelQuery, _parameters);
            }
        }

        public void AddOrderBy(OrderByField orderBy)
        {
            _orderStatements[orderBy]();
        }

        public void AddDateRange(DateTime? startDate, DateTime? endDate)
        {
            // A missing bound is replaced by DateTime.MinValue or DateTime.MaxValue, so giving
            // only one side leaves the range open on the other. Both bounds are written as
            // yyyy-MM-dd text, without time.
            if (startDate != null || endDate != null)
            {
                startDate = startDate ?? DateTime.MinValue;
                endDate = endDate ?? DateTime.MaxValue;

                _modelQuery.AppendFormat("AND DateState BETWEEN '{0}' AND '{1}' ", startDate.Value.ToString("yyyy-MM-dd"), endDate.Value.ToString("yyyy-MM-dd"));
            }
        }

        public void AddLimitByIds(IEnumerable<int> ids)
        {
            if (ids != null && ids.Any())
            {
                // Writes one placeholder per ID. For example, IDs 3 and 7 give IN (?, ?) and add 3
                // and 7 to _parameters.
                _modelQuery.AppendFormat("AND RecordData.ObjectID IN ({0}) ", string.Join(", ", ids.Select(id => "?")));
                _parameters.AddRange(ids.OfType<object>()); // casting here is needed since _parameters is of type List<object>
                _modelQuery.AppendLine();
            }
        }

        public void AddAditionalFilter(AditionalFilter type)
        {
            _aditionalFilterStatements[type]();
        }

        public void AddOnlyAttachmentsThatNeedDownload(bool onlyThatNeedAttachmentDownload)
        {
            if (onlyThatNeedAttachmentDownload)
            {
                _modelQuery.AppendLine("AND RecordData.RequiresAttachmentDownload = 1 ");
            }
        }

        /// <summary>
        /// Values of the same option group are ORed together, while each group becomes its own
        /// inner JOIN, so a record must match every selected group. For example, two values from
        /// group 4 on field 10 and one value from group 6 give Filter0 with two object placeholders
        /// and one field placeholder, then Filter1 with one of each.
        /// </summary>
        private void AddFilterJoins(StringBuilder modelQuery, List<object> parameters)
        {
            var groupedValues = _filter.SelectedValues.GroupBy(value => value.OptionGroupID);
            int joinCount = 0;

            // QUERY STRUCTURE:
            // JOIN filtered record attribute data
            // once per each selected option group
            // to filter the Record data
            foreach (var group in groupedValues)
            {
                string parameterPlaceholders = string.Join(",", group.Select(value => "?"));

                // Field definition IDs are de-duplicated so each appears once in the IN list and
                // in the parameters.
                var attributes = group.Select(filter => filter.FieldDefinitionID).Distinct().ToList();
                string fieldPlaceholders = string.Join(",", attributes.Select(field => "?"));

                // GROUP BY RecordID returns each record once per subquery, so the JOIN does not
                // repeat RecordData rows. The joinCount suffix keeps each alias unique.
                modelQuery.AppendFormat(
                    @"
                JOIN (
                    SELECT RecordID
                    FROM RecordAttributeData
                    WHERE OptionGroupID = ?
                    AND OptionGroupTypeID = ?
                    AND ObjectID IN ({0})
                    AND RecordFieldDefinitionID IN ({1})
                    GROUP BY RecordID) AS Filter{2}
                ON RecordData.ObjectID = Filter{2}.RecordID",
                    parameterPlaceholders,
                    fieldPlaceholders,
                    joinCount);
                modelQuery.AppendLine();

                // Values are added in placeholder order: group ID, type ID, object IDs, then field
                // IDs. The type ID is taken from the group's first value.
                parameters.Add(group.Key);
                parameters.Add(group.First().OptionGroupTypeID);
                parameters.AddRange(group.Select(value => value.ObjectID).Cast<object>());
                parameters.AddRange(attributes.Cast<object>());

                joinCount++;
            }
        }

        private void WriteFilter(StringBuilder modelQuery, List<object> parameters)
        {
            // The array is built once so that the placeholder count and the value list come from
            // the same sequence.
            int[] recordDefinitionIDs = _filter.SelectedRecordDefinitions.ToArray();
            string placeholders = string.Join(", ", recordDefinitionIDs.Select(definition => "?"));

            modelQuery.AppendFormat("AND RecordData.RecordDefinitionID IN ({0}) ", placeholders);
            modelQuery.AppendLine();

            parameters.AddRange(recordDefinitionIDs.OfType<object>());
        }

        #endregion

        #region Current Query Properties

        public string Query
        {
            get { return _modelQuery.ToString(); }
        }

        /// <summary>
        /// Each read returns a fresh array copy of the values.
        /// </summary>
        public object[] Parameters
        {
            get { return _parameters.ToArray(); }
        }

        #endregion

        #region Select Clauses

        private void Select_All()
        {
            _modelQuery.Append("RecordData.* ");
        }

        private void Select_Count()
        {
            _modelQuery.Append("COUNT(*) ");
        }

        private void Select_OverdueDateSection()
        {
            string FormatedToDay = DateTime.Now.ToString("yyyy-MM-dd");
            // COUNT ignores the NULL that the CASE gives for earlier dates. This therefore counts
            // distinct DateState values on or after today's local date.
            _modelQuery.Append($"COUNT(distinct(case when DateState >= Date('{FormatedToDay}') then DateState end)) ");
        }

        private void Select_DateGroupingSection()
        {
            _modelQuery.Append($"COUNT(distinct(DateState)) ");
        }

        private void Select_AnyOverdueFlag()
        {
            string FormatedToDay = DateTime.Now.ToString("yyyy-MM-dd");
            // The CASE yields 1 for any DateState before today and NULL otherwise. The distinct
            // count is therefore 1 if at least one such record exists and 0 if none does.
            _modelQuery.Append($"COUNT(distinct (case when DateState < Date('{FormatedToDay}') then 1 end)) ");
        }

        private void Select_DateState()
        {
            // Single-column selects are aliased Value so each result maps to one property name.
            _modelQuery.Append("DateState as Value ");
        }

        private void Select_Ids()
        {
            _modelQuery.Append("RecordData.ObjectID as Value ");
        }

        private void Select_FileSize()
        {
            _modelQuery.Append("RecordData.FileSize as Value ");
        }

        #endregion

        #region OrderBy Clauses

        private void OrderBy_LastModified()
        {
            // GROUP BY is written here so that it lands before ORDER BY. Rows with pending changes
            // come first, and within each group the most recently updated rows come first.
            _modelQuery.AppendLine("GROUP BY RecordData.ObjectID ");
            _modelQuery.AppendLine("ORDER BY HasPendingChanges DESC, LastUpdated DESC ");
        }

        private void OrderBy_OverdueDate()
        {
            // DueDate IS NULL evaluates to 0 for records with a due date, so those sort first by
            // ascending date and records without one go last.
            _modelQuery.AppendLine("ORDER BY DueDate IS NULL, DueDate ASC ");
        }

        #endregion

        #region AditionalFilters

        private void AditionalFilter_DateAfterToday()
        {
            // Also writes a GROUP BY on the date and hour of DateState, so one row is returned per
            // hour slot. This fragment must therefore follow every other AND condition and precede
            // ORDER BY.
            _modelQuery.Append($"and DateState >= Date('{DateTime.Now.ToString("yyyy-MM-dd")}') group by strftime('%Y%m%d%H0', DateState) ");
        }
        #endregion
    }
}
