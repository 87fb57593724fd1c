namespace zallaLia.Mobile.Core.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Caching;
    using Data;
    using Data.Plans;
    using Data.Records;
    using Data.Workflows;
    using ViewModels;
    using Logging;

    /// <summary>
    /// Holds one workflow run for a record: the current node, its view model, the frames collected
    /// so far and the records linked through form fields.
    /// </summary>
    public class RemoteWorkflowContext
    {
        private readonly IRecordRepository _recordRepo;
        private readonly ISessionContext _session;
        private readonly IFieldsSearchStore _searchStore;
        private readonly IAppLoggerService _appLoggerService;

        public string UniqueIdentifier { get; set; }
        public List<WorkflowFieldRelatedRecord> RelatedRecords { get; set; }
        public Record Record { get; private set; }
        public WorkflowNode CurrentNode { get; private set; }
        public IWorkflowViewModel CurrentViewModel { get; private set; }
        /// <summary>
        /// Only node types with an entry here get a user-facing view model; any other node type is
        /// treated as silent.
        /// </summary>
        public Dictionary<NodeType, Func<IWorkflowViewModel>> ActiveViewModels;

        public IEnumerable<RecordFrame> FrameQueue => _frames.ToList();
        /// <summary>
        /// Frame order starts at 1 and rises by one for each stored frame, so the first frame gets
        /// 1 and the third gets 3.
        /// </summary>
        private int _frameOrder = 1;
        private readonly List<RecordFrame> _frames = new List<RecordFrame>();

        public RemoteWorkflowContext(IRecordRepository recordRepo, ISessionContext session, IFieldsSearchStore searchStore, IAppLoggerService appLoggerService)
        {
            _recordRepo = recordRepo;
            _session = session;
            _searchStore = searchStore;
            _appLoggerService = appLoggerService;

            UniqueIdentifier = Guid.NewGuid().ToString();
            RelatedRecords = new List<WorkflowFieldRelatedRecord>();

            ActiveViewModels = new Dictionary<NodeType, Func<IWorkflowViewModel>>
            {
                {NodeType.FormNode, () => new FormViewModel()},
                {NodeType.ChoiceNode, () => new ChoiceViewModel()}
            };
        }

        /// <summary>
        /// Use this method if this workflow context is linked to a parent workflow FIELD during a form-field workflow.
        /// </summary>
        public bool StartWorkflow(WorkflowVersion version, Record record = null)
        {
            // The start node is read before the null checks on the workflow, so a null version
            // throws here instead of being logged.
            var startNode = version.Nodes.FirstOrDefault(node => node.NodeTypeID == (int) NodeType.StartNode);

            if (startNode == null)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remote Workflow Context - workflow: {version?.Workflow?.Name ?? "NULL"} has NULL start node.", LoggerLevel.Error, "Remote Workflow Context");
                return false;
            }

            if (version?.Workflow?.RecordDefinition == null)
            {
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remote Workflow Context - workflow: {version?.Workflow?.Name ?? "NULL"} has NULL record definition", LoggerLevel.Error, "Remote Workflow Context");
                return false;
            }

            CurrentNode = startNode;
            // Without an existing record, a placeholder record from the definition is used; either
            // way the version and current project are written onto it.
            Record = record ?? version.Workflow.RecordDefinition.GetPlaceholderRecord();
            Record.WorkflowVersionID = version.ID;
            Record.ProjectID = _session.CurrentProject.ID;

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remote Workflow Context - start workflow version: {version.VersionNumber} for record ID: {Record.ID}", LoggerLevel.Info, "Remote Workflow Context");
            return true;
        }

        /// <summary>
        /// Essentially a temporary fix for the potential issue of view models being created in conjunction with
        /// a remote workflow (form field), but the state having already been cached due to moving away from the
        /// workflow activity without actually cancelling anything.
        /// </summary>
        public void ContinueWorkflowFromSession()
        {
            CurrentViewModel = GetNextViewModel();
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remote Workflow Context - continue workflow session from previous view model: {CurrentViewModel?.GetType()?.Name ?? "NULL"}", LoggerLevel.Info, "Remote Workflow Context");
        }

        /// <summary>
        /// Should only be used to continue a workflow for an existing record.
        /// </summary>
        public void ContinueWorkflow(Record record)
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remote Workflow Context - continue workflow for record ID: {record?.ID}", LoggerLevel.Info, "Remote Workflow Context");

            // Ensure we are referencing the correct record and node
            Record = record;
            // A null record throws here, since only the log line above tolerates null.
            CurrentNode = record.CurrentNode;

            // If we are staying at the same node just moved backwards or forwards then we will have already
            // called move next and set up the view model. We need to check this before we setup the next view
            // model below.
            if (!MoveNext() && ActiveViewModels.ContainsKey((NodeType) CurrentNode.NodeTypeID))
            {
                CurrentViewModel = GetNextViewModel();
            }
        }

        /// <summary>
        /// Returns true if the new node is a node that has a user facing activity.
        /// </summary>
        public bool MoveNext()
        {
            var logMessages = new List<string>();

            // Store fields as we are moving onto the next node so, if we are re-visiting the node, we are
            // not overwriting existing data.
            StoreFrames();
            // Frames are stored before the node changes, so the frame comes from the view model of
            // the node being left.
            var currentNodeType = (NodeType) CurrentNode.NodeTypeID;
            logMessages.Add($"Remote Workflow Context - frames stored and attempting navigation to next workflow node type: {currentNodeType}");

            if (currentNodeType == NodeType.ChoiceNode)
            {
                // We need to account for the possibility of making a choice, then changing it to the default
                // choice. If we do this we can circumvent the choice by jumping to the next node directly.
                if (((ChoiceViewModel) CurrentViewModel)?.SelectedChoice >= 0)
                {
                    // An actual choice has been made
                    var selectedChoice = CurrentNode.Choices.Single(choice => choice.ID == ((ChoiceViewModel) CurrentViewModel).SelectedChoice);
                    CurrentNode = selectedChoice.TargetNode;
                    logMessages.Add($"Choice made and current node set to target node: {CurrentNode?.ID}");
                }
                else
                {
                    // The default "choice" has been selected - ignore the choice and go to the next node
                    CurrentNode = CurrentNode.NextNode;
                    logMessages.Add($"Choice circumvented and current node set to next node: {CurrentNode?.ID}");
                }
            }
            else
            {
                CurrentNode = CurrentNode.NextNode;
                logMessages.Add($"Current node set to next node: {CurrentNode?.ID}");
            }

            // Now we need to check the type of the new node - some are 'silent' nodes that do not
            // require a user-facing activity. In such a case we do not create a new view model.
            var newNodeType = (NodeType) CurrentNode.NodeTypeID;
            var hasActivityAsNewNode = ActiveViewModels.Keys.Contains(newNodeType);
            // Silent nodes leave the current view model null, which makes the next call to
            // StoreFrames store nothing.
            CurrentViewModel = hasActivityAsNewNode ? GetNextViewModel() : null;
            logMessages.Add($"ViewModel setup for new node: {CurrentViewModel?.GetType()?.Name ?? "NULL"}");

            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(logMessages, LoggerLevel.Info, "Remote Workflow Context");
            return hasActivityAsNewNode;
        }

        private IWorkflowViewModel GetNextViewModel()
        {
            // Throws if the current node type has no entry in ActiveViewModels.
            var viewModel = ActiveViewModels[(NodeType) CurrentNode.NodeTypeID].Invoke();
            // The view model gets its context before loading, so it can reach this context while
            // it loads the node and record.
            viewModel.WorkflowContext = this;
            viewModel.LoadFrom(CurrentNode, Record);
            return viewModel;
        }

        private void StoreFrames()
        {
            // There is a scenario during the 'uploading' workflow where this can be called without a current
            // view model. This is due to the workflow executing a 'silent' node (e.g. an 'upload queue node')
            // before the screen is active.
            if (CurrentViewModel == null)
            {
                return;
            }

            CurrentViewModel.CreateThumbnailsForNewImages();

            // Files are merged by storage key; when several copies share a key, their markups are
            // combined and deduplicated by markup storage key onto the one kept copy.
            var allExistingRecordFiles = Record.RecordFiles.Union(CurrentViewModel.GetAttachments()).ToList();
            var allDistinctRecordFiles = allExistingRecordFiles.DistinctBy(x => x.StorageKey).ToList();

            foreach (var recordFile in allDistinctRecordFiles)
            {
                var allRecordFilesForThisKey = allExistingRecordFiles.Where(x => x.StorageKey == recordFile.StorageKey).ToList();
                recordFile.Markups = allRecordFilesForThisKey.SelectMany(y => y.Markups).DistinctBy(x => x.StorageKey).ToList();
            }

            Record.RecordFiles = allDistinctRecordFiles;
            Record.PlanLinks = Record.PlanLinks.Union(CurrentViewModel.GetPlanLinks());
            var frame = CurrentViewModel.GetFrame();
            // Each frame takes the record's current revision; when the record bypasses frames, the
            // frame type is forced to no frame data.
            frame.Order = _frameOrder++;
            frame.Revision = Record.Revision;
            frame.FrameType = Record.BypassFrames ? FrameType.NoFrameData : frame.FrameType;
            _frames.Add(frame);
            // The frame is kept both in the local queue and on the record, so the saved record
            // carries every frame collected in this run.
            Record.Frames = Record.Frames.Union(new[] { frame });
        }

        public void SaveState()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Remote Workflow Context - saving workflow state for record ID: {Record?.ID}", LoggerLevel.Info, "Remote Workflow Context");
            // The record is saved before its ID is used for the field search data and for
            // associations with related records.
            _recordRepo.Save(Record);

            // Process the field searches for fields in the record.
            _searchStore.AddFieldSearchDataFromFramesInRecord(Record.ID);

            // When this run was started from a parent's form field, the saved record is handed
            // back to the parent context under that field's ID.
            if (_session.FormFieldWorkflowInProgress)
            {
                // Retrieve the field information and the parent workflow context.
                var fieldInfo = _session.FormFieldWorkflowInformation;
                var parentContext = _session.GetRemoteWorkflowContext(fieldInfo.ParentIdentifier);

                // Remove the flag to avoid loops if the parent starts another remote workflow.
                _session.SetFormFieldWorkflowEnded(fieldInfo.ParentIdentifier);

                // Add this record to the parent so that the parent can place it in the form field.
                parentContext.RelatedRecords.Add(new WorkflowFieldRelatedRecord { RecordID = Record.ID, WorkflowFormFieldID = fieldInfo.FormFieldID });
            }

            // Each related record is associated with this record only after this record has been
            // saved, so an ID is available to link to.
            if (RelatedRecords.Any())
            {
                // This will be the case when a workflow triggered a remote workflow. This remote workflow's result
                // record was not saved however, so we need to do that before we can add an association.
                foreach (var related in RelatedRecords)
                {
                    // This method does its own saving for us, but this only applies to associating the two records.
                    _recordRepo.AddAssociation(Record.ID, related.RecordID, related.WorkflowFormFieldID);
                }
            }
        }
    }

    public class WorkflowFieldRelatedRecord
    {
        public int RecordID { get; set; }
        public int WorkflowFormFieldID { get; set; }
    }
}
