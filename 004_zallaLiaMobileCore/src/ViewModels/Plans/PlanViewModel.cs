/*
 * Backs a plan screen: it holds the plan's size, pins, hotspots and display switches, raises
 * change notifications for the bound ones, and hands filtering and picker titles to PlanManager.
 * New or duplicated pins are started by navigating to FormViewModel with string parameters.
 * CreateRecordPinWorkflow instead builds a FormViewModel directly to pin an existing record
 * without showing the form; it temporarily removes the choice node and sets BypassFrames, restores
 * both in finally, rolls the record back on failure, and navigates to ProjectViewModel only on
 * success. The logger and record service are resolved from the Mvx container in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Services.Logging;
using zallaLia.Mobile.Core.ViewModels.Filtering;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{
    public class PlanViewModel : ViewModel, IPlanEditorViewModel, IPlanViewModel
    {
        /// <summary>
        /// Resolved in the constructor; every use goes through ?. so a null logger only skips
        /// logging.
        /// </summary>
        private readonly IAppLoggerService _appLoggerService;
        private readonly IRecordService _recordService;
        private DetailedPinViewModel _selectedPin;
        private bool _hotspotsVisible;
        private bool _clusteringEnabled;
        private FilterViewModel _filterViewModel;
        private bool _pinsVisible;
        private bool _showRecordPreviewOverlay;
        private DetailedPinViewModel _pinTapped;

        /// <summary>
        /// Used by GetPickerTitle, ApplyFilter and ReloadPins, so it must be set before any of them
        /// runs.
        /// </summary>
        public IPlanManager PlanManager { get; set; }
        public int ObjectID { get; set; }

        public int PinRecordID { get; set; }
        public int PinRecordDefinitionID { get; set; }

        public string Name { get; set; }
        public string StorageKey { get; set; }
        public int WidthInPixels { get; set; }
        public int HeightInPixels { get; set; }
        public float LastZoomlevel { get; set; }
        public Point LastCoordindates { get; set; }

        public ObservableCollection<PlanHotspotViewModel> Hotspots { get; set; }

        public ObservableCollection<PinViewModel> Pins { get; set; }
        public ObservableCollection<DetailedPinViewModel> ActivePins { get; set; }
        public PlanHotspotViewModel SelectedHotspot { get; set; }
        public ClusteredPoint SelectedClusteredPoint { get; set; }
        public bool IsDuplicatePinMenuToDisplay { get; set; }
        public IEnumerable<int> HotspotsFromQrCode { get; set; }
        public int OptionGroupvalueIdFromQr { get; set; }

        /// <summary>
        /// This setter, like the PinTapped and FilterViewModel setters, raises PropertyChanged on
        /// every assignment, even of the same value, unlike the guarded setters.
        /// </summary>
        public bool ShowRecordPreviewOverlay
        {
            get { return _showRecordPreviewOverlay; }
            set
            {
                _showRecordPreviewOverlay = value;
                RaisePropertyChanged(() => ShowRecordPreviewOverlay);
            }
        }

        public DetailedPinViewModel PinTapped
        {
            get { return _pinTapped; }
            set
            {
                _pinTapped = value;
                RaisePropertyChanged(() => PinTapped);
            }
        }

        public DetailedPinViewModel SelectedPin
        {
            get { return _selectedPin; }
            set
            {
                // Notifies only when the pin actually changes, compared by reference unless
                // DetailedPinViewModel overloads !=.
                if (value != _selectedPin)
                {
                    _selectedPin = value;
                    RaisePropertyChanged(() => SelectedPin);
                }
            }
        }

        public bool HotspotsVisible
        {
            get { return _hotspotsVisible; }
            set
            {
                if (value != _hotspotsVisible)
                {
                    _hotspotsVisible = value;
                    RaisePropertyChanged(() => HotspotsVisible);
                }
            }
        }

        public bool ClusteringEnabled
        {
            get { return _clusteringEnabled; }
            set
            {
                if (value != _clusteringEnabled)
                {
                    _clusteringEnabled = value;
                    RaisePropertyChanged(() => ClusteringEnabled);
                }
            }
        }

        public FilterViewModel FilterViewModel
        {
            get { return _filterViewModel; }
            set
            {
                _filterViewModel = value;
                RaisePropertyChanged(() => FilterViewModel);
            }
        }

        public bool PinsVisible
        {
            get { return _pinsVisible; }
            set
            {
                if (value != _pinsVisible)
                {
                    _pinsVisible = value;
                    RaisePropertyChanged(() => PinsVisible);
                }
            }
        }

        public bool SelectionEnabled { get; set; }

        public bool CreatePinEnabled { get; set; }
        public bool DuplicatePinEnabled { get; set; }

        public void ViewPinTapped(PinViewModel pin)
        {
            // Reuses the pin's own list-tap command, passing no parameter.
            pin.ListItemTappedCommand.Execute(null);
        }

        public string GetPickerTitle(IEnumerable<PinViewModel> selectedPins)
        {
            return PlanManager.GetPickerTitle(selectedPins);
        }


        /// <summary>
        /// Builds a record filter from FilterViewModel and passes it with Pins to PlanManager, so
        /// FilterViewModel and Pins must be set first. ClusteringEnabled is then raised even though
        /// its value has not changed, so bindings re-read it.
        /// </summary>
        public void ApplyFilter()
        {
            PlanManager.FilterPins(_filterViewModel.ToRecordFilter(), Pins);

            RaisePropertyChanged(() => ClusteringEnabled);
        }

        public IPlanManager GetPlanManager
        {
            get { return PlanManager; }
        }

        public void CreatePinAt(NewPin newPin)
        {
            // Every value travels as a string; FormViewModel receives the workflow, pin position,
            // plan ID and hotspot.
            ShowViewModel<FormViewModel>(new Dictionary<string, string>
            {
                {ViewModelLocator.WorkflowID, newPin.WorkflowID.ToString()},
                {ViewModelLocator.XCoordinate, newPin.XLocation.ToString()},
                {ViewModelLocator.YCoordinate, newPin.YLocation.ToString()},
                {ViewModelLocator.PlanID, ObjectID.ToString()},
                {ViewModelLocator.AssociatedHotspot, newPin.Hotspot.ToString()},
            });
        }
        
        /// <summary>
        /// Takes the same parameters as CreatePinAt plus the existing record and definition IDs.
        /// They are returned rather than navigated to, so CreateRecordPinWorkflow can wrap them in
        /// an MvxBundle.
        /// </summary>
        public Dictionary<string, string> CreateRecordPinAt(NewPin newPin)
        {
            return new Dictionary<string, string>
            {
                {ViewModelLocator.WorkflowID, newPin.WorkflowID.ToString()},
                {ViewModelLocator.PinRecordID, newPin.RecordID.ToString()},
                {ViewModelLocator.PinRecordDefinitionID, newPin.RecordDefinitionID.ToString()},
                {ViewModelLocator.XCoordinate, newPin.XLocation.ToString()},
                {ViewModelLocator.YCoordinate, newPin.YLocation.ToString()},
                {ViewModelLocator.PlanID, ObjectID.ToString()},
                {ViewModelLocator.AssociatedHotspot, newPin.Hotspot.ToString()},
            };
        }

        public void PinDuplicated(PinViewModel pin, NewPin newPin)
        {
            // No WorkflowID is passed here; PlanLinkToDuplicate carries the PinID of the pin being
            // copied.
            ShowViewModel<FormViewModel>(new Dictionary<string, string>
            {
                {ViewModelLocator.XCoordinate, newPin.XLocation.ToString()},
                {ViewModelLocator.YCoordinate, newPin.YLocation.ToString()},
                {ViewModelLocator.PlanID, ObjectID.ToString()},
                {ViewModelLocator.AssociatedHotspot, newPin.Hotspot.ToString()},
                {ViewModelLocator.PlanLinkToDuplicate, pin.PinID.ToString()}
            });
        }

        public List<WorkflowViewModel> AvailableWorkflowsForPinCreation { get; set; }
        public List<WorkflowViewModel> AllAvailableWorkflows { get; set; }

        public ICommand ListItemTappedCommand
        {
            // A new command is created on every read; it opens another PlanViewModel for the same
            // ObjectID.
            get { return new MvxCommand(() => { ShowViewModel<PlanViewModel>(new Dictionary<string, string> { { ViewModelLocator.ObjectID, ObjectID.ToString() } }); }); }
        }

        public ICommand ReloadPins
        {
            get { return new MvxCommand(() =>
            {
                // Resolved each time the command runs. Pins is emptied and refilled with the
                // plan's basic pins, and the current filter is applied again before Pins is
                // announced.
                var planSvc = Mvx.Resolve<IPlanService>();

                Pins.Clear();
                Pins.AddRange(planSvc.GetBasicPinsForPlan(ObjectID));

                PlanManager.FilterPins(_filterViewModel.ToRecordFilter(), Pins);

                RaisePropertyChanged(() => Pins);
            }); }
        }
        public void Close()
        {
            Close(this);
        }
        public PlanViewModel()
        {
            // Only ActivePins is created here; Pins and Hotspots start null.
            ActivePins = new ObservableCollection<DetailedPinViewModel>();

            _appLoggerService = Mvx.Resolve<IAppLoggerService>();
            _recordService = Mvx.Resolve<IRecordService>();
        }

        public void CreateRecordPinWorkflow(NewPin newPin)
        {
            var breadcrumbList = new List<string>();
            // Messages collect in breadcrumbList and are logged together once: as an event on
            // success or early exit, and as an error on failure.
            breadcrumbList.Add(string.Format("Plans - create pin on plan workflow (no UI) for plan ID: {0} on an existing record ID: {1}", ObjectID, PinRecordID));

            // Add Record/Definition IDs to pin object
            newPin.RecordID = PinRecordID;
            // The record to pin comes from PinRecordID and PinRecordDefinitionID, which must be
            // set on this view model beforehand.
            newPin.RecordDefinitionID = PinRecordDefinitionID;
            newPin.PlanID = ObjectID;

            // Build pin object
            var PinViewModelDictionary = CreateRecordPinAt(newPin);

            // Find partciular ViewModel/Node in workflow we need to edit
            var loader = Mvx.IocConstruct<ViewModelLocator>();

            //specify WHICH node you're going to edit in workflow - record ID/record definitionID
            breadcrumbList.Add(string.Format("Plans - circumvent workflow node specified for record form editing for on an existing record ID: {0}", PinRecordID));
            // The form is built through ViewModelLocator from the bundle instead of being
            // navigated to, so no form screen is shown. A null result is logged, and the method
            // returns without navigating.
            var formViewModel = (FormViewModel)loader.Load(typeof(FormViewModel), new MvxBundle(PinViewModelDictionary), null);
            if (formViewModel == null)
            {
                breadcrumbList.Add(string.Format("Plans - error creating record form (not a valid Form Node) while adding pin on plan for on an existing record ID: {0}", PinRecordID));
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(breadcrumbList, LoggerLevel.Info, "Plans");
                return;
            }

            // Pin position, plan and hotspot are also set on the form directly.
            formViewModel.XCoordinate = newPin?.XLocation;
            formViewModel.YCoordinate = newPin?.YLocation;
            formViewModel.PlanID = newPin?.PlanID;
            formViewModel.AssociatedHotspot = newPin?.Hotspot;

            // Remove reference to ChoiceViewModel from Dictionary
            formViewModel.WorkflowContext.ActiveViewModels.Remove(NodeType.ChoiceNode);
            // The choice node removed above and this flag are both restored in finally, so they
            // apply only to the FormValidation call below.
            formViewModel.WorkflowContext.Record.BypassFrames = true;
            // Enable bypass flag from record frames

            try
            {
                //process node that we've told it about and set the values for what we want to do
                formViewModel.FormValidation(true);
                // Reached only when FormValidation(true) returns without throwing.
                breadcrumbList.Add(string.Format("Plans - finished creating pin on plan for on an existing record ID: {0}", PinRecordID));
                _appLoggerService?.TrackAppEventAndLeaveBreadcrumb(breadcrumbList, LoggerLevel.Info, "Plans");
            }
            catch (Exception exception)
            {
                // When a record is present, its plan link is rolled back before the record itself.
                if (formViewModel?.WorkflowContext?.Record != null)
                {
                    _recordService.RollbackPlanLink(formViewModel.WorkflowContext.Record.ID);
                    _recordService.Rollback(formViewModel.WorkflowContext.Record);
                }
                breadcrumbList.Add(string.Format("Plans - error creating pin on plan Form Node for on an existing record SyncGuid: {0} ID: {1}", formViewModel.WorkflowContext.Record.SyncGuid ?? "NULL", PinRecordID));
                _appLoggerService?.TrackAppError(breadcrumbList, null, Services.Logging.LoggerConstants.PlanTags,
                    Services.Logging.LoggerConstants.PlanBreadcrumbs);
                // After rollback and logging, the exception reaches the caller. Finally runs
                // before it leaves, and the ProjectViewModel navigation is skipped.
                throw exception;
            }
            finally
            {
                //Finally clear bypass flag..
                formViewModel.WorkflowContext.ActiveViewModels.Add(NodeType.ChoiceNode, () => new ChoiceViewModel());
                // Restores the choice node with a factory for a new ChoiceViewModel and clears
                // BypassFrames, on success and on failure alike.
                formViewModel.WorkflowContext.Record.BypassFrames = false;

            }
            // ..send user back to projects view
            ShowViewModel<ProjectViewModel>(new Dictionary<string, string>());
        }

        public override void OnViewDidLoad()
        {
            // Each view lifecycle hook leaves one Info breadcrumb naming the view event.
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan View - Loaded", LoggerLevel.Info, "System");
        }

        public override void OnViewDidAppear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan View - Show", LoggerLevel.Info, "System");
        }

        public override void OnViewDidDisappear()
        {
            _appLoggerService?.TrackAppEventAndLeaveBreadcrumb("Plan View - Hide", LoggerLevel.Info, "System");
        }
    }
}
