using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Errors;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Plans;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Mobile.Core
{
    /// <summary>
    /// Builds the screen view models. Workflow screens, record details, plans, progress schedules
    /// and record links come from their services; every other view model is built through the IoC
    /// container. The key constants are the navigation parameter names.
    /// </summary>
    public class ViewModelLocator : MvxDefaultViewModelLocator
    {
        public const string WorkflowID = "WorkflowID";
        public const string ObjectID = ViewModel.ObjectIDKey;
        public const string XCoordinate = "XCoordinate";
        public const string YCoordinate = "YCoordinate";
        public const string PlanID = "PlanID";
        public const string AssociatedHotspot = "AssociatedHotspot";
        public const string PinRecordID = "PinRecordID";
        public const string PinRecordDefinitionID = "PinRecordDefinitionID";
        public const string OptionGroupValueIdFromQrCode = "OptionGroupValueIdFromQrCode";
        public const string OptinGroupValue = "OptinGroupValue";
        public const string RecordID = "RecordID";
        public const string WorkflowContextKey = "WorkflowContextKey";
        public const string PlanLinkToDuplicate = "PlanLinkToDuplicate";
        public const string RecordFileStorageKey = "RecordFileStorageKey";

        private readonly IAppLoggerService _appLoggerService;
        private readonly IErrorHandler _errorHandler;

        public ViewModelLocator(IAppLoggerService appLoggerService, IErrorHandler errorHandler)
        {
            _appLoggerService = appLoggerService;
            _errorHandler = errorHandler;
        }

        /// <summary>
        /// Returns null when a form or choice is asked for but the workflow's node is of the other
        /// kind, or the workflow cannot start. A failure is reported to the user, then rethrown.
        /// </summary>
        public override IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState)
        {
            var data = parameterValues?.Data ?? new Dictionary<string, string>();
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb($"View Model Locator - load {viewModelType.Name} ({string.Join(", ", data.Select(pair => pair.Key + "=" + pair.Value))})", LoggerLevel.Info, LoggerConstants.ViewModelLocator);
            try
            {
                IMvxViewModel viewModel;
                if (viewModelType == typeof(FormViewModel) || viewModelType == typeof(ChoiceViewModel))
                    viewModel = LoadWorkflowViewModel(viewModelType, data);
                else if (viewModelType == typeof(DetailedRecordViewModel))
                    viewModel = Mvx.Resolve<IRecordService>().GetDetailedRecordViewModel(GetInt(data, ObjectID));
                else if (viewModelType == typeof(RecordLinkViewModel))
                    viewModel = Mvx.Resolve<IRecordService>().GetRecordLinkViewModel(GetInt(data, RecordID));
                else if (viewModelType == typeof(ProgressScheduleViewModel))
                    viewModel = Mvx.Resolve<IProgressScheduleService>().Get(GetInt(data, ObjectID));
                else if (viewModelType == typeof(PlanViewModel))
                {
                    var plan = Mvx.Resolve<IPlanService>().GetPlanViewModel(GetInt(data, ObjectID), GetInt(data, OptionGroupValueIdFromQrCode));
                    plan.PinRecordID = GetInt(data, PinRecordID);
                    plan.PinRecordDefinitionID = GetInt(data, PinRecordDefinitionID);
                    viewModel = plan;
                }
                else if (viewModelType == typeof(RecordFileViewModel))
                {
                    // The markup screen has no Init, so its file is set from the bundle here.
                    var file = Mvx.IocConstruct<RecordFileViewModel>();
                    file.ID = GetInt(data, ObjectID);
                    file.StorageKey = data.TryGetValue(RecordFileStorageKey, out var storageKey) ? storageKey : null;
                    viewModel = file;
                }
                else
                {
                    return base.Load(viewModelType, parameterValues, savedState);
                }

                if (viewModel != null)
                    RunViewModelLifecycle(viewModel, parameterValues, savedState);
                return viewModel;
            }
            catch (Exception exception)
            {
                var messages = new List<string> { $"Unable to open {viewModelType.Name}.", exception.Message };
                _appLoggerService?.TrackAppError(exception, null, LoggerConstants.WorkflowTags, LoggerConstants.WorkflowBreadcrumbs);
                _errorHandler?.HandleViewModelConstructionException(messages);
                throw;
            }
        }

        /// <summary>
        /// A stored context key resumes a running workflow. A workflow ID starts the workflow, on
        /// the pinned or given record when there is one (then the form is filled from that record).
        /// A plan link to duplicate without a workflow ID starts the linked record's workflow. A
        /// record ID alone continues that record's workflow.
        /// </summary>
        private IMvxViewModel LoadWorkflowViewModel(Type viewModelType, IDictionary<string, string> data)
        {
            var workflowService = Mvx.Resolve<IWorkflowService>();
            if (data.TryGetValue(WorkflowContextKey, out var contextKey))
                return AsRequested(viewModelType, workflowService.ContinueWorkflowFromContext(contextKey));

            var workflowID = GetInt(data, WorkflowID);
            var recordID = GetInt(data, PinRecordID) != 0 ? GetInt(data, PinRecordID) : GetInt(data, ObjectID);
            var planLinkToDuplicate = GetNullableInt(data, PlanLinkToDuplicate);
            if (workflowID == 0 && planLinkToDuplicate.GetValueOrDefault() != 0)
            {
                var planLink = Mvx.Resolve<IRepository<PlanLink>>().Get(planLinkToDuplicate.Value);
                workflowID = Mvx.Resolve<IRecordService>().GetRecord(planLink.RecordID).WorkflowVersion.WorkflowID;
            }

            IWorkflowViewModel workflowViewModel;
            if (workflowID != 0)
                workflowViewModel = workflowService.GetStartViewModel(workflowID, recordID);
            else if (recordID != 0)
                workflowViewModel = workflowService.ContinueWorkflow(recordID);
            else
                return null;

            var optionGroupValueId = GetInt(data, OptionGroupValueIdFromQrCode);
            if (workflowViewModel is ViewModels.Workflows.WorkflowViewModel started)
                started.OptionGroupValueIdFromQrCode = optionGroupValueId;

            if (workflowViewModel is FormViewModel form)
            {
                form.XCoordinate = GetNullableDouble(data, XCoordinate);
                form.YCoordinate = GetNullableDouble(data, YCoordinate);
                form.PlanID = GetNullableInt(data, PlanID);
                form.AssociatedHotspot = GetNullableInt(data, AssociatedHotspot);
                form.PlanLinkToDuplicate = planLinkToDuplicate;
                if (workflowID != 0 && recordID != 0)
                    workflowService.TryEditRecord(form);
                workflowService.TryApplyDuplication(form);
                if (optionGroupValueId != 0)
                    SelectOptionGroupValue(form, optionGroupValueId);
            }

            return AsRequested(viewModelType, workflowViewModel);
        }

        private static IMvxViewModel AsRequested(Type viewModelType, IWorkflowViewModel workflowViewModel)
        {
            return viewModelType.IsInstanceOfType(workflowViewModel) ? (IMvxViewModel)workflowViewModel : null;
        }

        /// <summary>
        /// A scanned option value is selected in every field that offers it.
        /// </summary>
        private static void SelectOptionGroupValue(FormViewModel form, int optionGroupValueId)
        {
            foreach (var field in form.Sections.SelectMany(section => section.Fields).Where(field => field.AvailableOptionValues != null))
            {
                var value = field.AvailableOptionValues.FirstOrDefault(option => option.ObjectID == optionGroupValueId);
                if (value != null)
                    field.SetSelectedOptionGroupValues(new[] { value });
            }
        }

        private static int GetInt(IDictionary<string, string> data, string key)
        {
            return GetNullableInt(data, key) ?? 0;
        }

        /// <summary>
        /// Missing keys and empty strings (a null value converted to text) give null.
        /// </summary>
        private static int? GetNullableInt(IDictionary<string, string> data, string key)
        {
            return data.TryGetValue(key, out var text) && int.TryParse(text, out var value) ? value : (int?)null;
        }

        /// <summary>
        /// Callers write coordinates with the current culture, so they are read back with it.
        /// </summary>
        private static double? GetNullableDouble(IDictionary<string, string> data, string key)
        {
            return data.TryGetValue(key, out var text) && double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ? value : (double?)null;
        }
    }
}
