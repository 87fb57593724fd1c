/*
 * Coordinates workflows for the current session. It lists the workflows the user may start,
 * creates or resumes RemoteWorkflowContext instances, and keeps them in ISessionContext under
 * their identifiers. It also runs form-field workflows, which are nested inside a running
 * workflow. Each view model it hands out gets this service assigned as its WorkflowService, so the
 * view model can call back in. StartFormFieldWorkflow must run before
 * GetAvailableFormFieldWorkflows, which throws otherwise. It also changes what
 * GetAvailableWorkflows returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Mappers;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Workflows;
using Cirrious.CrossCore;
using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using zallaLia.Mobile.Core.Data.Plans;
using WorkflowViewModel = zallaLia.Mobile.Core.ViewModels.Forms.WorkflowViewModel;

namespace zallaLia.Mobile.Core.Services
{
    class WorkflowService : IWorkflowService
    {
	    private readonly IWorkflowRepository _workflowRepo;
	    private readonly ISessionContext _sessionContext;
	    private readonly IRecordService _recordService;
	    private readonly IDuplicationService _duplicationService;
	    private readonly IWorkflowMapper _workflowMapper;
	    private readonly IMvxViewDispatcher _viewDispatcher;
	    private readonly IPlanRepository _planRepository;

	    public WorkflowService(
		    IWorkflowRepository workflowRepo,
		    ISessionContext sessionContext,
		    IRecordService recordService,
		    IDuplicationService duplicationService,
		    IWorkflowMapper workflowMapper,
		    IMvxViewDispatcher viewDispatcher,
		    IPlanRepository planRepository)
        {
            _workflowRepo = workflowRepo;
            _sessionContext = sessionContext;
			_recordService = recordService;
		    _duplicationService = duplicationService;
		    _workflowMapper = workflowMapper;
		    _viewDispatcher = viewDispatcher;
		    _planRepository = planRepository;
        }

	    public IEnumerable<WorkflowViewModel> GetAvailableWorkflows(bool showAllWorkflow)
	    {
		    // Only workflows of the current project that have an active version qualify. Unless
		    // showAllWorkflow is set, they must also be PlanApplicable.
		    var workflows = (showAllWorkflow ?  _workflowRepo.All.Where(repo => repo.ProjectID == _sessionContext.CurrentProject.ID && repo.ActiveVersion != null) :
			    _workflowRepo.All.Where(repo => repo.ProjectID == _sessionContext.CurrentProject.ID && repo.ActiveVersion != null && repo.PlanApplicable));

		    // System administrators skip the role check. Other users keep a workflow only if at
		    // least one of its role IDs matches one of theirs.
		    if (!_sessionContext.CurrentUser.IsSystemAdministrator)
		    {
				// get all enum role IDs that the current user is a part of
				var roleIDs = _sessionContext.CurrentUser.Roles.Select(role => role.RoleID).ToArray();

				workflows = from workflow in workflows
							let workflowRoles = (workflow.Roles.Select(workflowRole => workflowRole.RoleID)).ToArray()
							where roleIDs.Intersect(workflowRoles).Any()
							select workflow;
			}

			if (!_sessionContext.FormFieldWorkflowInProgress)
			{
				return _workflowMapper.MapFrom(workflows);
			}

			// While a form-field workflow is in progress, the list built above is not used. The
			// result comes from the workflows linked to that form field, filtered by
			// UserCanStartWorkflow instead.
			var framedFormField = _sessionContext.FormFieldWorkflowInformation;
			var userRoles = _sessionContext.CurrentUser.Roles.Select(r => r.RoleID).ToList();
			var filteredWorkflow = _workflowRepo.GetWorkflowsForForm(framedFormField.FormFieldID)
													.Where(w => _workflowMapper.UserCanStartWorkflow(w, userRoles))
													.Select(w => w.Workflow);
			return _workflowMapper.MapFrom(filteredWorkflow);
	    }

	    public void SetWorkflowState(string key, RemoteWorkflowContext context)
	    {
		    // A null context means the entry for the given key is removed. Otherwise the key is
		    // not used, and the context itself is passed to SetWorkflowContext.
		    if (context == null)
		    {
			    _sessionContext.ClearWorkflowContext(key);
                return;
		    }

		    _sessionContext.SetWorkflowContext(context);
	    }

	    public IWorkflowViewModel GetStartViewModel(int workflowID, int recordID = 0)
	    {
			Record record = null;

			var activeWorkflowVersion = _workflowRepo.Get(workflowID).ActiveVersion;
		    var workflowContext = Mvx.IocConstruct<RemoteWorkflowContext>();
		    // A recordID of 0 means no existing record, so the workflow starts with a null record.
		    if (recordID != 0)
		    {
				record = _recordService.GetRecord(recordID);

		    }

		    // If StartWorkflow returns false, nothing is stored in the session and the caller gets
		    // null.
		    if (workflowContext.StartWorkflow(activeWorkflowVersion, record))
		    {
			    // MoveNext runs before CurrentViewModel is read, so the caller receives the first
			    // step's view model.
			    workflowContext.MoveNext();
			    workflowContext.CurrentViewModel.WorkflowService = this;

				SetWorkflowState(workflowContext.UniqueIdentifier, workflowContext);
			    return workflowContext.CurrentViewModel;
		    }

		    return null;
	    }

	    public void TryApplyDuplication(FormViewModel form)
        {
		    // Each nullable ID counts only when it is neither null nor 0. The duplication steps
		    // run in this order: plan link, then plan, then hotspot.
		    if (form.PlanLinkToDuplicate != null && form.PlanLinkToDuplicate != 0)
		    {
			    _duplicationService.DuplicatePlanLink(form);
		    }

		    if (form.PlanID != null && form.PlanID != 0)
		    {
			    _duplicationService.ApplyPlanInformation(form);
		    }

		    if (form.AssociatedHotspot != null && form.AssociatedHotspot != 0)
		    {
			    _duplicationService.ApplyHotspotInformation(form);
		    }
        }

	    public void TryEditRecord(FormViewModel form)
	    {
		    _duplicationService.SetInfoForEdit(form);
	    }

		public void StartFormFieldWorkflow(int workflowFormFieldID, string currentWorkflowContextIdentifier)
		{
			var context = _sessionContext.GetRemoteWorkflowContext(currentWorkflowContextIdentifier);

			// The in-progress flag and field ID are recorded before the next view is shown, so the
			// view can read them from the session. Projects with plans open the plans view first;
			// other projects go straight to the workflow list.
			_sessionContext.SetFormFieldWorkflowInProgress(context, workflowFormFieldID);
			if (_planRepository.ProjectHasPlans(_sessionContext.CurrentProject.ID))
			{
				ShowView(typeof(FormFieldWorkflowPlansViewModel));
			}
			else
			{
				ShowView(typeof(FormFieldWorkflowsViewModel));
			}
		}

		public IEnumerable<WorkflowViewModel> GetAvailableFormFieldWorkflows()
		{
			if (!_sessionContext.FormFieldWorkflowInProgress)
			{
				throw new InvalidOperationException("Form Field Workflow not in progress!");
			}

			var fieldID = _sessionContext.FormFieldWorkflowInformation.FormFieldID;
			var workflowFormFieldsForField = _workflowRepo.GetWorkflowsForForm(fieldID);
			var currentUserRoles = _sessionContext.CurrentUser.Roles.Select(r => r.RoleID).ToList();
			var filteredWorkflow = workflowFormFieldsForField.Where(w => _workflowMapper.UserCanStartWorkflow(w, currentUserRoles))
				.Select(w => w.Workflow);
			return _workflowMapper.MapFrom(filteredWorkflow);
		}

		public bool LinkedRecordsExistForFormField(int workflowFormFieldID, string workflowContextIdentifier)
		{
			var workflowField = _workflowRepo.GetWorkflowFormField(workflowFormFieldID);
			var context = _sessionContext.GetRemoteWorkflowContext(workflowContextIdentifier);

			// A Record ID of 0 means the record has not been saved yet, so the saved associations
			// are not counted.
			var recordID = context.Record.ID != 0
								? (int?)context.Record.ID
								: null;

			var count = 0;

			if (recordID != null)
			{
				count += _recordService.GetAssociatedRecordsCountForField(workflowField, recordID.Value);
			}

			// Related records held in the context are counted as well. For example, a new record
			// with two unsaved related records for this field gives 0 + 2, so the method returns
			// true.
			count += context
				.RelatedRecords
				.Count(l => l.WorkflowFormFieldID == workflowFormFieldID);

			return count > 0;
		}

		private void ShowView(Type viewType)
		{
			// The request carries empty parameter and presentation bundles, so the target view
			// model gets no arguments.
			_viewDispatcher.ShowViewModel(new MvxViewModelRequest(viewType, new MvxBundle(), new MvxBundle(), new MvxRequestedBy()));
		}

		public IWorkflowViewModel ContinueWorkflowFromContext(string key)
	    {
			var context = _sessionContext.GetRemoteWorkflowContext(key);
		    if (context != null)
		    {
				context.ContinueWorkflowFromSession();
			    context.CurrentViewModel.WorkflowService = this;

			    // The restored view model's form is filled again from the stored frames and record
			    // files.
			    ApplyPreviousFormValues(context);

				return context.CurrentViewModel;
		    }

		    return null;
	    }

		private void ApplyPreviousFormValues(RemoteWorkflowContext context)
		{
			// Frames are applied only when the current step is a form. They are applied in
			// FrameQueue order, so a later frame can change what an earlier one set. Record files
			// are set for every kind of view model.
			var fvm = context.CurrentViewModel as FormViewModel;
		    if (fvm != null)
		    {
			    foreach (var frame in context.FrameQueue)
			    {
					_duplicationService.ApplyFrameToForm(frame, fvm);
			    }
		    }

		    var recordFiles = context.Record.RecordFiles;
		    context.CurrentViewModel.SetRecordFiles(recordFiles);
		}

		public IWorkflowViewModel ContinueWorkflow(int recordId)
	    {
		    var record = _recordService.GetRecord(recordId);

		    // A new context is created for the record and stored in the session, rather than
		    // reusing one already kept under a key.
		    var workflowContext = Mvx.IocConstruct<RemoteWorkflowContext>();
		    workflowContext.ContinueWorkflow(record);
		    workflowContext.CurrentViewModel.WorkflowService = this;
		    _sessionContext.SetWorkflowContext(workflowContext);
			return workflowContext.CurrentViewModel;
	    }
	}
}
