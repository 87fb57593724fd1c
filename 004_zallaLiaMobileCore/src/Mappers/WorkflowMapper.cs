/*
 * Turns stored workflow data into view models for the form screens. Map(int) loads a WorkflowForm
 * through the repository and hands it to Map(WorkflowForm). That overload resets the view model's
 * collections, then builds sections and fields in SortOrder, taking field types and multi-select
 * flags from the user database in one query each per section and option groups from
 * IOptionGroupService. Map(Record) runs afterwards on the same view model and copies saved values
 * into the fields already built, so it has nothing to fill unless a form was mapped first. MapFrom
 * turns workflows into list entries, and the steps leave breadcrumbs through the logger when one
 * is supplied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Data.Repositories;
using zallaLia.Mobile.Core.Data.Workflows;
using zallaLia.Mobile.Core.Extensions;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Mappers
{
	class WorkflowMapper : IWorkflowMapper
	{
		/// <summary>
		/// Source of forms and of the workflows attached to each form field.
		/// </summary>
		private readonly IWorkflowRepository _workflowRepository;
	    private readonly IOptionGroupService _optionGroupService;
	    /// <summary>
	    /// Gives the raw user database connection used by the two lookup queries.
	    /// </summary>
	    private readonly IDataContext _context;
	    /// <summary>
	    /// Supplies the current user's roles for the start-permission check.
	    /// </summary>
	    private readonly ISessionContext _sessionContext;
	    /// <summary>
	    /// Every call on it uses ?., so a null logger just skips logging and error tracking.
	    /// </summary>
	    private readonly IAppLoggerService _appLoggerService;

	    public WorkflowMapper(IWorkflowRepository workflowRepository, IOptionGroupService optionGroupService, IDataContext context, ISessionContext sessionContext, IAppLoggerService appLoggerService)
	    {
	        _workflowRepository = workflowRepository;
	        _optionGroupService = optionGroupService;
	        _context = context;
	        _sessionContext = sessionContext;
	        _appLoggerService = appLoggerService;
	    }

	    /// <summary>
	    /// Loads the form by ID and delegates, so the view model must meet the preconditions of
	    /// Map(WorkflowForm, FormViewModel).
	    /// </summary>
	    public void Map(int workflowFormID, FormViewModel viewModel)
	    {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Workflow Mapper - map Workflow DB to DTO: Workflow ID {workflowFormID}", LoggerLevel.Info, "Workflow Mapper");
            var form = _workflowRepository.GetWorkflowForm(workflowFormID);
	        Map(form, viewModel);
	    }

	    /// <summary>
	    /// This is an iterator, so nothing runs, not even the log line, until the result is
	    /// enumerated. Each enumeration builds new view models and checks the start nodes again,
	    /// and a workflow without a start node throws during enumeration rather than at the call.
	    /// </summary>
	    public IEnumerable<WorkflowViewModel> MapFrom (IEnumerable<Workflow> workflows)
	    {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"Workflow Mapper - map from Workflow DTO's to Workflow View Model's.", LoggerLevel.Info, "Workflow Mapper");
            foreach (var workflow in workflows)
	        {
                yield return new WorkflowViewModel
				{
					ObjectID = workflow.ID,
					RecordDefinitionID = workflow.RecordDefinitionID,
					ButtonText = workflow.ButtonText,
					Name = workflow.Name,
					InitialViewType = GetInitialViewType(workflow),
					PlanApplicable = workflow.PlanApplicable
				};
	        }
	    }

	    /// <summary>
	    /// Finds the first start-typed node in the active version and returns the type of the node
	    /// it leads to, so the screen opens on whatever follows the start. With several start nodes
	    /// only the first one found counts. With none, the error is logged and tracked before the
	    /// exception is thrown.
	    /// </summary>
	    private NodeType GetInitialViewType(Workflow workflow)
	    {
            // Every workflow should have a single start node that fires on form load.
	        var startNode = workflow.ActiveVersion.Nodes.FirstOrDefault(node => node.NodeTypeID == (int)NodeType.StartNode);
	        if (startNode == null)
	        {
	            var error = $"Error - Start node missing for Workflow {workflow.Name}. Please fix the workflow before resyncing project.";
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(error, LoggerLevel.Error, "Workflow Mapper");
	            var exception = new AppLoggerException("Workflow Mapper failed.");
	            _appLoggerService?.TrackAppError(exception, tagData: LoggerConstants.WorkflowTags, breadcrumbGroups: LoggerConstants.WorkflowBreadcrumbs);
                throw exception;
	        }

	        return (NodeType) startNode.NextNode.NodeTypeID;
	    }

		/// <summary>
		/// Needs viewModel.WorkflowContext set beforehand, since FillSections reads its
		/// UniqueIdentifier for every section. Any sections, plan links or media already on the
		/// view model are replaced by empty collections before filling.
		/// </summary>
		public void Map(WorkflowForm form, FormViewModel viewModel)
		{
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Workflow Mapper - move data from Workflow Form to Form View Model", LoggerLevel.Info, "Workflow Mapper");

		    viewModel.Title = form.Title;

			// Initialise collections
			InitialiseCollections(viewModel);

			// Must follow InitialiseCollections, because sections are added to the Sections
			// collection created there.
			FillSections(form, viewModel);
		}

		/// <summary>
		/// Sections are added in ascending SortOrder, each with an empty Fields collection. A form
		/// section with no fields still appears, but stays empty.
		/// </summary>
		private void FillSections(WorkflowForm form, FormViewModel viewModel)
		{
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Workflow Mapper - initialise form sections.", LoggerLevel.Info, "Workflow Mapper");

            foreach (var section in form.Sections.OrderBy(section => section.SortOrder))
			{
				var sectionViewModel = new FormSectionViewModel {Name = section.Title, Fields = new System.Collections.ObjectModel.ObservableCollection<FormFieldViewModel>() };
				viewModel.Sections.Add(sectionViewModel);

			    FillFields(section, sectionViewModel, viewModel.WorkflowContext.UniqueIdentifier);
			}
		}

		/// <summary>
		/// Builds one FormFieldViewModel per form field in SortOrder. The type and multi-select
		/// lookups are fetched once for the whole section up front, while CanStartAnyWorkflows
		/// queries the repository once for each field whose CanStartWorkflow flag is set.
		/// </summary>
		private void FillFields(WorkflowFormSection formSection, FormSectionViewModel sectionViewModel, string uniqueIdentifier)
		{
		    // Declared outside the loop, so entries accumulate and each breadcrumb call receives
		    // every line built so far; for example, nine lines are sent when the third field is
		    // logged.
		    var logs = new List<string>();
			// With no fields there is nothing to look up, so the database queries and the option
			// group loading are skipped.
			if (formSection.Fields == null || !formSection.Fields.Any())
			    return;

			var multiSelects = GetMultiSelectAvailability(formSection.Fields);
			var typeLookup = GetTypeIndicators(formSection.Fields);
		    // Keyed by form field ID; fields missing from it get no OptionGroupViewModel.
		    var optionGroupLookup = _optionGroupService.GetAllOptionGroupsForSection(formSection);
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Workflow Mapper - initialise form section fields.", LoggerLevel.Info, "Workflow Mapper");

            foreach (var field in formSection.Fields.OrderBy(field => field.SortOrder))
            {
                // Name falls back to the record field definition's name when Title is null, empty
                // or whitespace; for example, a Title of "  " shows the definition's name.
                var formField = new FormFieldViewModel
                {
                    ID = field.ID,
                    Name = string.IsNullOrWhiteSpace(field.Title) ? field.RecordFieldDefinition.Name : field.Title,
                    OptionValues = new System.Collections.ObjectModel.ObservableCollection<OptionGroupValueViewModel>(),
                    RecordFieldDefinitionID = field.RecordFieldDefinitionID,
                    IsRequired = field.IsRequired,
                    IsTimestamp = field.IsTimestamp,
                    CanStartWorkflow = CanStartAnyWorkflows(field),
                    WorkflowContextIdentifier = uniqueIdentifier
                };

                logs.Add($"Workflow Mapper - Built form field");
                logs.Add($"Form Field ID/Name: {formField?.ID}/{formField?.Name}");
                logs.Add($"User can start any workflow?: {formField?.CanStartWorkflow}");
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(logs, LoggerLevel.Info, "Workflow Mapper");

                if (optionGroupLookup.ContainsKey(field.ID))
                {
                    formField.OptionGroupViewModel = new OptionGroupViewModel
                    {
                        OptionGroup = optionGroupLookup[field.ID]
                    };
                }

				// Check for multi-selects and if they do, start a separate option group for each one.
                if (multiSelects.ContainsKey(formField.ID))
				{
				    // The query returns only definitions that allow multiple selection, so
				    // IsMultiSelect is true whenever a row is found. Fields without a row keep the
				    // view model's default.
				    var multiSelect = multiSelects[formField.ID];
				    formField.MultiSelect = multiSelect.IsMultiSelect;
				}

				// When the type is comment, we do not care about the type indicator, otherwise we can cause errors
                if (field.Type != WorkflowFormFieldType.Comment)
				{
					// The indexer throws KeyNotFoundException for a non-comment field without a
					// row. The query returns only fields whose stored Type column is 0 and whose
					// record field definition exists.
					var typeIndicator = typeLookup[formField.ID];
					formField.FieldType = typeIndicator.Type;
				}

                // Build the option groups.
			    if (formField.OptionGroupViewModel != null)
			    {
			        // Linked and refreshed only for fields that got an option group above, and
			        // only after MultiSelect and FieldType have been set on the field.
			        formField.OptionGroupViewModel.Field = formField;
			        formField.OptionGroupViewModel.RefreshData();
			    }

			    sectionViewModel.Fields.Add(formField);

			}
		}

		/// <summary>
		/// This method ensures that the user can start the workflow on this form field.
		/// </summary>
		/// <param name="workflowFormField"></param>
		/// <returns></returns>
		private bool CanStartAnyWorkflows(WorkflowFormField workflowFormField)
		{
		    // A field not flagged for starting workflows returns false without touching the
		    // repository or the session.
		    if (workflowFormField.CanStartWorkflow == false)
		        return false;

			// Materialised so the emptiness check and the role checks do not enumerate the
			// repository result twice.
			var workflows = _workflowRepository.GetWorkflowsForForm(workflowFormField.ID).ToList();

            // If there are no workflows to check, we cannot start them.
			if (!workflows.Any())
				return false;

			// Needs a current user in the session context. The role IDs are collected once and
			// shared by every workflow check.
			var userRoles = _sessionContext.CurrentUser.Roles.Select(r => r.RoleID).ToList();
			// Any stops at the first workflow that passes, so UserCanStartWorkflow and its
			// breadcrumb run only up to that workflow.
			return workflows.Select(workflow => UserCanStartWorkflow(workflow, userRoles)).Any(canStart => canStart);
		}

        /// <summary>
        /// This method will return true if the current user can start this workflow, which will be true
        /// only if, for both the form field and the Workflow, no roles are set or the user has at least one of them.
        /// </summary>
        /// <param name="workflow"></param>
        /// <param name="userRoles"></param>
        /// <returns></returns>
        public bool UserCanStartWorkflow(FormFieldWorkflow workflow, List<int> userRoles)
		{
            // Example: field roles [2], workflow roles [3, 7] and user roles [7] give false. The
            // workflow check passes through 7, but the field check fails because role 2 is not
            // held.
            var workflowFormFieldRoles = workflow.Roles.Select(r => r.RoleID).ToList();
            var workflowRoles = workflow.Workflow.Roles.Select(r => r.RoleID).ToList();
            var userCanStart = (workflowFormFieldRoles.None() || workflowFormFieldRoles.Any(userRoles.Contains))
                && (workflowRoles.None() || workflowRoles.Any(userRoles.Contains));

            var logs = new List<string>();
            // Each role ID is written twice around a slash; for example, roles 3 and 5 are logged
            // as "3/3,5/5".
            logs.Add("User Workflow Field Role ID's: " + string.Join(",", workflowFormFieldRoles?.Select((wfr) => $"{wfr.ToString() ?? "NULL"}/{wfr.ToString() ?? "NULL"}")));
            logs.Add("User Workflow Role ID's: " + string.Join(",", workflowRoles?.Select((wfr) => $"{wfr.ToString() ?? "NULL"}/{wfr.ToString() ?? "NULL"}")));
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(logs, LoggerLevel.Info, "Workflow Mapper");

		    return userCanStart;
        }

		/// <summary>
		/// This method will get the type indicator for a collection of form fields by hitting the database once and getting
		/// all of the information back for the fields, efficiently. This is faster than doing individual comparisons
		/// since we don't have to iterate or do database lookups each time for the type. Important to have during field building.
		/// </summary>
		/// <param name="fields"></param>
		/// <returns></returns>
		private Dictionary<int, TypeIndicator> GetTypeIndicators(IEnumerable<WorkflowFormField> fields)
		{
			// Materialised because fields is enumerated twice below, once for the placeholders and
			// once for the ID arguments, and both must follow the same order.
			fields = fields.ToList();

			// The aliases match the TypeIndicator property names. GROUP BY leaves one row per form
			// field ID, which keeps ToDictionary from failing on a duplicate key.
			var sql = @"
                                    SELECT  WorkflowFormField.ID AS WorkflowFormFieldID,
                                            RecordFieldDefinition.Type AS Type
                                    FROM    WorkflowFormField
                                    JOIN    RecordFieldDefinition ON RecordFieldDefinition.ID = WorkflowFormField.RecordFieldDefinitionID
                                    WHERE   WorkflowFormField.Type = 0 AND WorkflowFormFieldID IN ({0})
                                    GROUP BY WorkflowFormFieldID
                                ";

			// One placeholder per field; for example, three fields give "?, ?, ?" in place of {0}.
			// The IDs are passed as parameters, not written into the text.
			var parameters = string.Join(", ", fields.Select(fld => "?"));
			sql = string.Format(sql, parameters);

			var query = _context.UserDatabaseConnection.Query<TypeIndicator>(sql, fields.Select(fld => (object) fld.ID).ToArray());
			var lookup = query.ToDictionary(indicator => indicator.WorkflowFormFieldID);
			return lookup;
		}

	    private Dictionary<int, MultiSelectIndicator> GetMultiSelectAvailability(IEnumerable<WorkflowFormField> fields)
	    {
		    // Listed once so the placeholder count and the argument order come from the same
		    // sequence.
		    fields = fields.ToList();

            // Returns rows only for definitions with Type 6 and AllowMultipleSelect set to 1, so
            // fields outside that filter are absent from the lookup rather than present with
            // false.
            var sql = @"
                                SELECT  RecordFieldDefinition.AllowMultipleSelect AS IsMultiSelect,
                                        WorkflowFormField.ID AS WorkflowFormFieldID
                                FROM    WorkflowFormField
                                JOIN    RecordFieldDefinition ON (RecordFieldDefinition.ID = WorkflowFormField.RecordFieldDefinitionID AND RecordFieldDefinition.Type = 6)
                                WHERE   RecordFieldDefinition.AllowMultipleSelect = 1 AND WorkflowFormFieldID IN ({0})
                                GROUP BY WorkflowFormFieldID
                            ";

            var parameters = string.Join(", ", fields.Select(fld => "?"));
            sql = string.Format(sql, parameters);
            var query = _context.UserDatabaseConnection.Query<MultiSelectIndicator>(sql, fields.Select(fld => (object)fld.ID).ToArray());
		    // Keyed by form field ID; GROUP BY keeps the keys unique.
		    var lookup = query.ToDictionary(indicator => indicator.WorkflowFormFieldID);

		    return lookup;
	    }

	    /// <summary>
	    /// Replaces every collection with a new empty one, so a view model mapped twice keeps no
	    /// sections or files from the first run.
	    /// </summary>
	    private void InitialiseCollections(FormViewModel viewModel)
		{
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Workflow Mapper - initialise viewmodel collections: form sections, plans links, videos, images, documents.", LoggerLevel.Info, "Workflow Mapper");

            viewModel.PlanLinks = new List<Data.Plans.PlanLink>();
			viewModel.Videos = new System.Collections.ObjectModel.ObservableCollection<RecordFileViewModel>();
			viewModel.Images = new System.Collections.ObjectModel.ObservableCollection<RecordFileViewModel>();
			viewModel.Sections = new System.Collections.ObjectModel.ObservableCollection<FormSectionViewModel>();
			viewModel.Documents = new System.Collections.ObjectModel.ObservableCollection<RecordFileViewModel>();
		}

		/// <summary>
		/// Fills values into the fields built by Map(WorkflowForm), matching on
		/// RecordFieldDefinitionID. Form fields without a matching record field keep their current
		/// values, and several form fields sharing a definition all receive the same data.
		/// ToDictionary throws if two record fields share a definition ID.
		/// </summary>
		public void Map(Record record, FormViewModel viewModel)
		{
			var fields = record.Fields.ToDictionary(field => field.RecordFieldDefinitionID);
			foreach (var section in viewModel.Sections)
			{
				foreach (var field in section.Fields)
				{
					RecordField recordField;
					if (fields.TryGetValue(field.RecordFieldDefinitionID, out recordField))
					{
						CopyFieldData(recordField, field);
					}
				}
			}
		}

		private void CopyFieldData(RecordField field, FormFieldViewModel fieldViewModel)
		{
		    // Scalar states overwrite whatever values the view model already holds.
		    fieldViewModel.StringValue = field.StringState;
		    fieldViewModel.IntegerValue = field.IntState;
		    fieldViewModel.BooleanValue = field.BoolState;
		    fieldViewModel.DateTimeValue = field.DateState;
		    fieldViewModel.UrlValue = field.UrlState;
		    fieldViewModel.Locked = field.Disabled;
		    fieldViewModel.Signature = GetFieldSignature(field);
		    // Replaced before the null check, so a record field with no option values still clears
		    // options selected earlier.
		    fieldViewModel.OptionValues = new System.Collections.ObjectModel.ObservableCollection<OptionGroupValueViewModel>();

			if (field.OptionValues == null)
				return;

			foreach (var optionValue in field.OptionValues)
			{
				// Every stored option value is marked selected, and its group comes from the
				// value's own field definition.
				fieldViewModel.OptionValues.Add(new OptionGroupValueViewModel {
					ObjectID = optionValue.GetOptionID(),
					Description = optionValue.StringRepresentation,
					Selected = true,
					OptionGroupID = optionValue.Field.FieldDefinition.OptionGroupID
				});
			}
		}

		/// <summary>
		/// Only the first signature is used; with a null or empty list the field gets no signature.
		/// </summary>
		private SignatureViewModel GetFieldSignature(RecordField field)
		{
			if (field.Signatures != null && field.Signatures.Any())
				return new SignatureViewModel {Added = field.Signatures.First().DateTime, StorageKey = field.Signatures.First().StorageKey };
			return null;
		}

		/// <summary>
		/// Row shape for GetTypeIndicators, filled from the query's column aliases.
		/// </summary>
		private class TypeIndicator
		{
			public int WorkflowFormFieldID { get; set; }
			public FieldType Type { get; set; }
		}

	    /// <summary>
	    /// Row shape for GetMultiSelectAvailability, filled from the query's column aliases.
	    /// </summary>
	    private class MultiSelectIndicator
	    {
	        public int WorkflowFormFieldID { get; set; }
	        public bool IsMultiSelect { get; set; }
	    }
	}
}
