using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Utilities;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels
{
    /// <summary>
    /// A workflow choice node: the branches the current user may take. Choosing one records it
    /// and moves the workflow on; with no choice made the workflow follows the node's next node.
    /// </summary>
    public class ChoiceViewModel : Workflows.WorkflowViewModel
    {
        public ChoiceViewModel()
        {
            Choices = new ObservableCollection<ChoiceOptionViewModel>();
            // A choice carries no attachments or plan links, but the workflow context reads them
            // from every node's view model.
            PlanLinks = new List<PlanLink>();
            Images = new ObservableCollection<RecordFileViewModel>();
            Videos = new ObservableCollection<RecordFileViewModel>();
            Documents = new ObservableCollection<RecordFileViewModel>();
        }

        public ObservableCollection<ChoiceOptionViewModel> Choices { get; set; }

        /// <summary>
        /// The chosen WorkflowChoice ID; null until the user picks a branch.
        /// </summary>
        public int? SelectedChoice { get; set; }

        /// <summary>
        /// Server ID of the chosen branch's target node, written into the choice frame.
        /// </summary>
        public int TargetNodeSyncID { get; set; }

        public override void LoadFrom(WorkflowNode node, Record record)
        {
            Title = node.Title;
            var options = (node.Choices ?? Enumerable.Empty<WorkflowChoice>())
                .OrderBy(choice => choice.SortOrder)
                .Select(choice => new ChoiceOptionViewModel
                {
                    Title = choice.Name,
                    ChoiceID = choice.ID,
                    TargetNodeSyncID = choice.TargetNode?.SyncID ?? 0,
                    Parent = this,
                    RecordFieldDefinitions = (choice.WorkflowChoiceFieldDefinitions ?? Enumerable.Empty<WorkflowChoiceFieldDefinition>())
                        .Select(definition => new ChoiceFieldDefinitionViewModel
                        {
                            ChoiceID = choice.ID,
                            RecordFieldDefinitionID = definition.RecordFieldDefinitionID,
                            RecordFieldDefinition = definition.RecordFieldDefinition
                        }).ToList(),
                    Roles = (choice.WorkflowChoiceRoles ?? Enumerable.Empty<WorkflowChoiceRole>())
                        .Select(role => new ChoiceRoleViewModel { ChoiceID = choice.ID, RoleID = role.RoleID, Role = role.Role })
                        .ToList()
                })
                .ToList();
            Choices = new ObservableCollection<ChoiceOptionViewModel>(options.Where(option => option.CanBeAccessedFor()));
        }

        public override RecordFrame GetFrame()
        {
            return FrameConverter.GetFrame(this);
        }

        public void ItemChosen(ChoiceOptionViewModel option)
        {
            SelectedChoice = option.ChoiceID;
            TargetNodeSyncID = option.TargetNodeSyncID;
            MoveNext.Execute(null);
        }

        public void Close()
        {
            Close(this);
        }
    }
}
