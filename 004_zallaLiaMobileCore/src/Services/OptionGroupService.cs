/*
 * Finds the option group that belongs to a record field value, a workflow form field or a whole
 * form section. It queries the user database for the field definition's OptionGroupID and then
 * fetches that group from the option group cache. The class also inherits repository access to
 * OptionGroup records, and GetOptionGroupForValue searches those records directly. The private row
 * class receives the two columns returned by the section query.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core.Services
{
    internal class OptionGroupService : SqliteRepository<OptionGroup>, IOptionGroupService
    {
        /// <summary>
        /// The column names in the section query are aliased to match these property names, so each
        /// result row maps onto this class.
        /// </summary>
        private class WorkflowFormFieldOptionGroup
        {
            public int WorkflowFormFieldID { get; set; }
            public int OptionGroupID { get; set; }
        }

        private readonly IDataContext _context;
        private readonly IOptionGroupCacheService _optionGroupCache;

        public OptionGroupService(IDataContext context, IOptionGroupCacheService optionGroupCache) : base(context)
        {
            _context = context;
            _optionGroupCache = optionGroupCache;
        }

        public OptionGroup OptionGroupFromRecordFieldOptionValue(RecordFieldOptionValue value)
        {
            var optionGroupId = _context.UserDatabaseConnection.ExecuteScalar<int>(
                @"
                                            SELECT  RecordFieldDefinition.OptionGroupID
                                            FROM    RecordFieldOptionValue
                                            JOIN    RecordField ON RecordField.ID = RecordFieldOptionValue.RecordFieldID
                                            JOIN    RecordFieldDefinition ON RecordFieldDefinition.ID = RecordField.RecordFieldDefinitionID
                                            WHERE   RecordFieldOptionValue.ID = ?",
                value.ID);

            return _optionGroupCache.GetOptionGroup(optionGroupId);
        }

        public OptionGroup GetOptionGroupForWorkflowFormField(WorkflowFormField field)
        {
            var optionGroupIds = _context.UserDatabaseConnection.Query<int>(
                @"
                                            SELECT  RecordFieldDefinition.OptionGroupID
                                            FROM    WorkflowFormField
                                            JOIN    RecordFieldDefinition ON RecordFieldDefinition.ID = WorkflowFormField.RecordFieldDefinitionID
                                            WHERE   WorkflowFormField.ID = ?",
                field.ID).ToList();

            // Returns null when no row matches; Single throws if the query returns more than one
            // ID.
            return optionGroupIds.Count != 0 ? _optionGroupCache.GetOptionGroup(optionGroupIds.Single()) : null;
        }

        public Dictionary<int, OptionGroup> GetAllOptionGroupsForSection(WorkflowFormSection formSection)
        {
            // One ? placeholder is built for each field ID, so three fields give the IN list "?,
            // ?, ?". The IDs are bound to the placeholders in order after being boxed to object
            // for the query call.
            var parameters = formSection.Fields.Select(fld => fld.ID).ToList();
            var qMarks = string.Join(", ", parameters.Select(fld => "?"));
            var query = $@"
                SELECT WorkflowFormField.ID AS WorkflowFormFieldID, RecordFieldDefinition.OptionGroupID
                FROM WorkflowFormField
                JOIN RecordFieldDefinition ON RecordFieldDefinition.ID = WorkflowFormField.RecordFieldDefinitionID
                WHERE RecordFieldDefinition.Type = 6
                AND WorkflowFormField.ID IN ({qMarks})";

            // Only fields whose definition has Type 6 are returned. ToDictionary keys each group
            // by its form field ID and throws if the same ID appears twice.
            return
                _context.UserDatabaseConnection.Query<WorkflowFormFieldOptionGroup>(query, parameters.OfType<object>().ToArray())
                    .ToDictionary(kField => kField.WorkflowFormFieldID, vField => _optionGroupCache.GetOptionGroup(vField.OptionGroupID));
        }

        /// <summary>
        ///     Returns the first OptionGroup containing the OptionValue
        /// </summary>
        public OptionGroup GetOptionGroupForValue(int optionGroupValueId)
        {
            // Loads every group through All and checks each group's Values, so the cost grows with
            // the total number of option values.
            return All.FirstOrDefault(x => x.Values.Any(y => y.ID == optionGroupValueId));
        }
    }
}
