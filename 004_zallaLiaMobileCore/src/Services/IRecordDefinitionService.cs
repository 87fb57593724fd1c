/*
 * Returns record definitions either as view models, one by ID or all of them, or as the
 * RecordDefinition entities themselves.
 */
using System.Collections.Generic;

using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Services
{
    public interface IRecordDefinitionService
    {
        RecordDefinitionViewModel GetRecordDefinitionViewModel(int id);
        IEnumerable<RecordDefinitionViewModel> GetAllRecordDefinitionViewModels();
        IEnumerable<RecordDefinition> GetAllRecordDefinitions();
    }
}
