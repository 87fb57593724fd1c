/*
 * Builds record definition view models and lists for the session's current project.
 * GetRecordDefinitionViewModel loads one definition by ID, rejects it if it belongs to another
 * project, and gathers the option groups of its option fields without duplicates.
 * GetAllRecordDefinitionViewModels runs that method for each definition in the project.
 * GetAllRecordDefinitions keeps only the project's definitions whose IDs also appear in the user
 * record definition repository for that project.
 */
namespace zallaLia.Mobile.Core.Services
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Data;
    using Data.Records;
    using Data.Repositories;
    using ViewModels;
    using ViewModels.Forms;

    public class RecordDefinitionService : IRecordDefinitionService
    {
        private readonly ISessionContext _session;
        private readonly IRepository<RecordDefinition> _recordDefinitionRepo;
        private readonly IUserRecordDefinitionRepository _userRecordDefinitionRepo;

        public RecordDefinitionService(ISessionContext session, IRepository<RecordDefinition> recordDefinitionRepo, IUserRecordDefinitionRepository userRecordDefinitionRepo)
        {
            _session = session;
            _recordDefinitionRepo = recordDefinitionRepo;
            _userRecordDefinitionRepo = userRecordDefinitionRepo;
        }

        public RecordDefinitionViewModel GetRecordDefinitionViewModel(int id)
        {
            var recordDefinition = _recordDefinitionRepo.Get(id);

            // Callers must handle a null result: a definition from another project is never turned
            // into a view model.
            if (recordDefinition.ProjectID != _session.CurrentProject.ID)
            {
                return null;
            }

            IEnumerable<OptionGroup> optionGroups = null;

            // When no field is an option field, optionGroups stays null and AssociatedOptionGroups
            // stays empty.
            if (recordDefinition.Fields.Any(field => field.Type == FieldType.Option))
            {
                optionGroups = recordDefinition.Fields.Where(field => field.Type == FieldType.Option).Select(field => field.OptionGroup);
            }

            var recordDefinitionViewModel = new RecordDefinitionViewModel
            {
                ID = recordDefinition.ID,
                NamePlural = recordDefinition.NamePlural,
                NameSingular = recordDefinition.NameSingular,
                FieldPrefix = recordDefinition.FieldPrefix,
                AssociatedOptionGroups = new ObservableCollection<OptionGroupViewModel>()
            };

            if (optionGroups != null)
            {
                foreach (var optionGroup in optionGroups)
                {
                    var viewModel = GetOptionGroupViewModel(optionGroup);

                    // Several option fields can share one group, for example two fields that both
                    // use group 7; the group is added once, and the collection's existing entries
                    // decide what counts as already present.
                    if (!OptionGroupViewModel.CollectionContainsGroup(recordDefinitionViewModel.AssociatedOptionGroups, viewModel))
                    {
                        // The option group is not already included in the collective so we add it
                        recordDefinitionViewModel.AssociatedOptionGroups.Add(viewModel);
                    }
                }
            }

            return recordDefinitionViewModel;
        }

        private static OptionGroupViewModel GetOptionGroupViewModel(OptionGroup optionGroup)
        {
            return new OptionGroupViewModel
            {
                ID = optionGroup.ID,
                OptionGroup = optionGroup,
                Name = optionGroup.Name,
                Values = new List<OptionGroupValueViewModel>(optionGroup.ViewModelValues)
            };
        }

        public IEnumerable<RecordDefinitionViewModel> GetAllRecordDefinitionViewModels()
        {
            // The query is deferred, so each enumeration loads every definition again through Get
            // and repeats its project check.
            return _recordDefinitionRepo.All
                .Where(def => def.ProjectID == _session.CurrentProject.ID)
                .Select(definition => GetRecordDefinitionViewModel(definition.ID));
        }

        public IEnumerable<RecordDefinition> GetAllRecordDefinitions()
        {
            // This ID query is also deferred and is checked by Contains for each candidate
            // definition.
            var availableRecordDefinitions = _userRecordDefinitionRepo.All.Where(x => x.ProjectID == _session.CurrentProject.ID).Select(x => x.RecordDefinitionID);
            return _recordDefinitionRepo.All.Where(def => def.ProjectID == _session.CurrentProject.ID && availableRecordDefinitions.Contains(def.ID));
        }
    }
}
