/*
 * Extends the OptionGroup repository with lookups that find an option group from a record field
 * option value, a workflow form field or an option group value ID, and load all option groups of a
 * form section into a dictionary keyed by int.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core.Services
{
    public interface IOptionGroupService : IRepository<OptionGroup>
    {
        OptionGroup OptionGroupFromRecordFieldOptionValue(RecordFieldOptionValue value);

        OptionGroup GetOptionGroupForWorkflowFormField(WorkflowFormField field);

        Dictionary<int, OptionGroup> GetAllOptionGroupsForSection(WorkflowFormSection formSection);

        OptionGroup GetOptionGroupForValue(int optionGroupValueId);
    }
}
