/*
 * Hosts the OpenGL plan view. It sets up a GL surface drawn by a PlanLoop and turns raw touches
 * into pan, fling, pinch-zoom, tap and long-press calls on that loop. It also opens the dialogs
 * that act on pins: ShowGoToRecordDialog leads to a per-pin action dialog or, for several pins, to
 * a record list whose choice comes back through OnRecordClick. New pin positions go through
 * ShowWorkFlowPopup, which asks for a workflow or, while PinToDuplicate is set, asks to confirm a
 * copy. Touch input is ignored until EnableTouch is called, and GL work goes to the render thread
 * through QueueEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Opengl;
using Android.OS;
using Android.Views;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using Cirrious.MvvmCross.Binding;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using zallaLia.Mobile.Android.Services;
using zallaLia.Mobile.Android.Services.OpenGLRendering;
using zallaLia.Mobile.Android.ViewModels;
using zallaLia.Mobile.Android.Views.UserProfile;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using zallaLia.Mobile.Core.ViewModels.Plans;
using Color = Android.Graphics.Color;
using Task = System.Threading.Tasks.Task;
using TaskFactory = System.Threading.Tasks.TaskFactory;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation, HardwareAccelerated = true)]
    public sealed class PlanSurfaceView : GLSurfaceView, GestureDetector.IOnGestureListener, ScaleGestureDetector.IOnScaleGestureListener
    {

        #region Private Fields
        
        /// <summary>
        /// Filled by a background task at construction; ShowChooseWorkflowDialog reads the view
        /// model property itself if that task has not finished.
        /// </summary>
        private List<WorkflowViewModel> _workflowList;
        private readonly PlanViewModel _planViewModel;
        private readonly AndroidX.Fragment.App.FragmentManager _manager;
        private readonly PlanLoop _planLoop;
        private readonly GestureDetectorCompat  _gestureDetector;
        private readonly ScaleGestureDetector _scaleGestureDetector;
        private DetailedPinViewModel[] _detailedPins;
        /// <summary>
        /// Label and action pairs behind the latest pin action dialog; the click handler indexes
        /// this field, so item order must match the order in which the labels were added.
        /// </summary>
        private List<Tuple<string, Action>> _pinTapDialogActions = new List<Tuple<string, Action>>();
        /// <summary>
        /// Kept so OnRecordClick can dismiss the record list before it opens the chosen pin's
        /// dialog.
        /// </summary>
        private MvxDialogFragment _recordListDialog;
        /// <summary>
        /// True from a one-finger Down until Up, a scroll, a tap, a scale start or a fired long
        /// press; the long-press timer task polls it.
        /// </summary>
        private bool _fingerDown;
        private DateTime _timeOfPress = DateTime.Now;
        /// <summary>
        /// Set only when a pinch ends; single-finger input is ignored for 0.2 s afterwards.
        /// </summary>
        private DateTime _lastTouch = DateTime.Now;
        private bool _touchEnabled;

        #endregion
        #region Public Fields

        /// <summary>
        /// Set by the Duplicate Record action and cleared when the duplicate dialog closes; while
        /// it is set, ShowWorkFlowPopup asks to duplicate instead of offering workflows.
        /// </summary>
        public PinViewModel PinToDuplicate;

        #endregion
        #region Constructors

        public PlanSurfaceView(Context context, PlanViewModel viewModel, AndroidX.Fragment.App.FragmentManager manager) : base(context)
        {
            _planViewModel = viewModel;
            _manager = manager;

            SetEGLContextClientVersion(2);
            // Requests an RGB 5-6-5 colour buffer with no alpha, depth or stencil bits.
            SetEGLConfigChooser(5, 6, 5, 0, 0, 0);
            // Asks the surface to keep the EGL context while paused, so GL resources need not be
            // rebuilt on resume where the device allows it.
            PreserveEGLContextOnPause = true;
            Camera.Reset();

            _planLoop = new PlanLoop(context, this, viewModel);
            SetRenderer(_planLoop);
            // Frames are drawn only on request, which is why each overlay or pin change below is
            // followed by RequestRender.
            RenderMode = Rendermode.WhenDirty;

            _gestureDetector = new GestureDetectorCompat(context, this);
            _scaleGestureDetector = new ScaleGestureDetector(context, this); 
            // The detector's own long press is off; OnTouchEvent times long presses itself.
            _gestureDetector.IsLongpressEnabled = false;

            Task.Factory.StartNew(() => _workflowList = _planViewModel.AvailableWorkflowsForPinCreation);
        }

        #endregion
        #region Method - Public

        public void ShowGoToRecordDialog(IEnumerable<PinViewModel> pinViewModels)
        {
            var viewModels = pinViewModels as PinViewModel[] ?? pinViewModels.ToArray();
            // Exactly one pin goes straight to its action dialog and several go to a record list;
            // an empty sequence shows nothing.
            if (viewModels != null && viewModels.Any())
            {
                if (viewModels.Count() > 1)
                {
                    ShowSelectRecordDialog(viewModels);
                }
                else
                {
                    ShowPinActionDialog(viewModels[0]);
                }
            }
        }

        private void ShowPinActionDialog(PinViewModel pin)
        {
            var dialog = ShowActionDialog(pin);
            if (dialog == null)
            {
                return;
            }
            dialog.Show();
            dialog.SetCustomTheme();
            // The dialog width is 90% of the display width, e.g. 1080 px gives 972; -2 is
            // WrapContent for the height.
            var H = (int)(ImageHelper.DisplayMetrics.WidthPixels * .9);
            dialog.Window.SetLayout(H, -2);
        }

        private void ShowSelectRecordDialog(PinViewModel[] viewModels)
        {
            // Detailed pins are stored so OnRecordClick can map the record picked in the list back
            // to its pin.
            _detailedPins = _planViewModel.PlanManager.GetDetailedPins(viewModels).ToArray();
            _recordListDialog = new RecordListDialogFragment();
            _recordListDialog.Cancelable = true;
            _recordListDialog.ViewModel = new PlanRecordListViewModel
            {
                RecordViewModels = _detailedPins.Select(vm => vm.RecordViewModel).ToList()
            };
            _recordListDialog.ShowsDialog = true;
            _recordListDialog.Show(_manager, "dialog");
        }

        /// <summary>
        /// Builds the pin's dialog without showing it: it always has a Go To Details item, plus
        /// Duplicate Record when the pin allows it. Returns null when the plan view model, its plan
        /// manager, the pin or its detailed record is missing; any other failure is rethrown with
        /// the pin's location added.
        /// </summary>
        private Dialog ShowActionDialog(PinViewModel viewModel)
        {
            DialogBuilder builder = null;
            if (_planViewModel == null || _planViewModel.PlanManager == null || viewModel == null)
            {
                return null;
            }
            try
            {
                builder = new DialogBuilder(Context);

                var detailedPin = _planViewModel?.PlanManager?.GetDetailedPins(new[] { viewModel }).FirstOrDefault()?.RecordViewModel;
                if (detailedPin == null)
                {
                    return null;
                }

                builder.SetTitle($"{detailedPin.RecordDefinitionName}: {detailedPin.Description}");

                
                _pinTapDialogActions = new List<Tuple<string, Action>>()
                {
                    new Tuple<string, Action>("Go To Details", () =>
                    {
                        // If the pin lies inside a hotspot, the hotspot's ID is attached to the
                        // record before the details command runs.
                        var hotspot = _planLoop.PlanLayer.IsInHotspot((float)viewModel.XLocation, (float)viewModel.YLocation);
                        if (hotspot != null)
                        {
                            detailedPin.AssosiateHotspotId = hotspot.Id;
                        }
                        detailedPin.ListItemTappedCommand.Execute(viewModel);
                    })
                };

                if (viewModel.CanDuplicate)
                {
                    _pinTapDialogActions.Add(new Tuple<string, Action>("Duplicate Record", () =>
                    {
                        // Remembers the pin to copy, then queues a long-press event on the render
                        // thread at that pin's own location.
                        PinToDuplicate = viewModel;

                        QueueEvent(() =>
                        {
                            _planLoop.PlanLayer.LongPressEvent((float)PinToDuplicate.XLocation, (float)PinToDuplicate.YLocation);
                        });
                    }));

                }
                builder.SetItems(_pinTapDialogActions.Select(tuple => tuple.Item1).ToArray(), (sender, args) =>
                {
                    // args.Which is the index of the tapped label, which is also the list position
                    // of its action.
                    _pinTapDialogActions.ElementAt(args.Which).Item2.Invoke();
                });
            }
            catch (Exception ex)
            {
                throw new Exception(GetType().Name + " : ShowActionDialog() : " + $"Error creating dialog for pin (CanDuplicate={viewModel.CanDuplicate}) x={viewModel.XLocation} y={viewModel.YLocation} " + ex.Message, ex);
            }



            return builder?.Create();
        }

        /// <summary>
        /// Coordinates are expected in the plan's 0 to 1 range; a value above 1 on either axis,
        /// e.g. x = 1.3, cancels the pending pin instead of creating one.
        /// </summary>
        public void ShowWorkFlowPopup(int hotspotId, double xLocation, double yLocation)
        {
            
            if (xLocation > 1 || yLocation > 1)
            {
                // Drops the most recently added overlay drawable and the current pin, then
                // redraws.
                _planLoop.PlanLayer.OverlayDrawables.Remove(_planLoop.PlanLayer.OverlayDrawables.Last());
                _planLoop.PlanLayer.CurrentPin = null;
                RequestRender();
                return;
            }

            var newPin = new NewPin
                           {
                               Hotspot = hotspotId,
                               PlanID = _planViewModel.ObjectID,
                               XLocation = xLocation,
                               YLocation = yLocation
                           };
            if (PinToDuplicate != null ) 
            {
                ShowDuplicatePinDialog(newPin);    
            }
            else
            {
                ShowChooseWorkflowDialog(newPin);    
            }
            
        }

        private void ShowChooseWorkflowDialog(NewPin newPin)
        {
            
            // With PinRecordID 0 the user picks a workflow from a list. Otherwise the first
            // workflow whose initial view is a form node is used without asking, and nothing
            // happens if there is none.
            if (_planViewModel.PinRecordID == 0)
            {
                var builder = new DialogBuilder(Context);
                builder.SetTitle("Choose Workflow");
                _workflowList = _workflowList ?? _planViewModel.AvailableWorkflowsForPinCreation;
                builder.SetItems(_workflowList.Select(vm => vm.ButtonText).ToArray(), (object sender, DialogClickEventArgs args) =>
                {
                    // Picking a workflow removes the last overlay drawable, then creates the pin
                    // with that workflow's ID.
                    _planLoop.PlanLayer.OverlayDrawables.Remove(_planLoop.PlanLayer.OverlayDrawables.Last());
                    RequestRender();
                    var workflowId = _workflowList[args.Which].ObjectID;
                    newPin.WorkflowID = workflowId;
                    _planViewModel.CreatePinAt(newPin);
                }
                );
                var alertDialog = builder.Create();
                alertDialog.Show();
                alertDialog.SetCustomTheme();

                // Cancelling also clears the current pin, so no pending pin remains.
                alertDialog.CancelEvent += (sender, args) =>
                {
                    _planLoop.PlanLayer.OverlayDrawables.Remove(_planLoop.PlanLayer.OverlayDrawables.Last());
                    _planLoop.PlanLayer.CurrentPin = null;
                    RequestRender();
                };
            }
            else
            {
                var workflow =
                    _planViewModel.AllAvailableWorkflows.FirstOrDefault(
                        x => x.InitialViewType == NodeType.FormNode);
                if (workflow != null)
                {
                    newPin.WorkflowID = workflow.ObjectID;
                    _planViewModel.CreateRecordPinWorkflow(newPin);
                }
            }
        }

        private void ShowDuplicatePinDialog(NewPin newPin)
        {
            var builder = new AlertDialog.Builder(Context);
            builder.SetMessage("Duplicate pin?");
            // Confirming hands both the source pin and the new position to the view model, then
            // clears PinToDuplicate.
            builder.SetPositiveButton("Ok", (object sender, DialogClickEventArgs args) =>
            {
                _planViewModel.PinDuplicated(PinToDuplicate, newPin);
                PinToDuplicate = null;
            });

            builder.SetNegativeButton("Cancel", (sender, args) =>
            {
                _planLoop.PlanLayer.CurrentPin = null;
                PinToDuplicate = null;
                RequestRender();
                
            });

            var dialog = builder.Create();
            // Cancelling with Back or an outside tap resets the same state as the Cancel button.
            dialog.CancelEvent += (sender, args) =>
            {
                _planLoop.PlanLayer.CurrentPin = null;
                PinToDuplicate = null;
                RequestRender();
            };

            dialog.Show();
        }

        #endregion

        #region TouchEvents
        
        //touch down, scrolling, and touch up
        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                // Input is dropped within 0.2 s of a pinch ending and whenever touch is disabled;
                // the event is still reported as handled.
                if ((DateTime.Now - _lastTouch > TimeSpan.FromSeconds(.2))
                    && _touchEnabled)
                {
                    // Each accepted touch clears ShouldFling until the next OnFling sets it again.
                    ShouldFling = false;

                    // Two-finger events go only to the scale detector.
                    if (e.PointerCount == 2)
                    {
                        return _scaleGestureDetector.OnTouchEvent(e);
                    }

                    if (!_scaleGestureDetector.IsInProgress && e.PointerCount == 1)
                    {
                        _gestureDetector.OnTouchEvent(e);

                        // A new press starts a background timer. The event is copied because
                        // Android recycles the original after dispatch, and the copy is recycled
                        // when the timer loop ends.
                        if (e.Action == MotionEventActions.Down && !_fingerDown)
                        {
                            _timeOfPress = DateTime.Now;
                            _fingerDown = true;

                            var pressEvent = MotionEvent.Obtain(e);
                            Task.Factory.StartNew(() =>
                            {
                                do
                                {
                                    // After 0.75 s with _fingerDown still true, the long press
                                    // fires once and the flag is cleared, which ends the loop.
                                    // Lifting or moving earlier clears the flag first: lifting at
                                    // 0.5 s ends the loop with no long press.
                                    if (DateTime.Now - _timeOfPress > TimeSpan.FromSeconds(.75))
                                    {
                                        OnLongPress(pressEvent);
                                        _fingerDown = false;
                                        RequestRender();
                                    }
                                }
                                while (_fingerDown);
                                pressEvent.Recycle();
                            });
                        }

                        switch (e.Action)
                        {
                            case MotionEventActions.Up:
                                {
                                    _fingerDown = false;
                                    // Raw screen coordinates are passed, as in every PlanLoop
                                    // touch call here.
                                    _planLoop.OnTouchUp(e.RawX, e.RawY);
                                    break;
                                }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(
                    GetType().Name + " : OnTouchEvent() : " +
                    $"Error tapping pin at x={e.RawX} y={e.RawY} fingerDown={_fingerDown} _timeOfPress ={_timeOfPress} " +
                    ex.Message, ex);
            }

            return true;
        }

        public bool OnDown(MotionEvent e)
        {
            _planLoop.OnDown(e.RawX, e.RawY);
            return true;
        }

        public bool ShouldFling { get; set; }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            ShouldFling = true;
            _planLoop.OnFling(e1, e2, velocityX, velocityY);
            return false;
        }

        public void OnLongPress(MotionEvent e)
        {
            // Only single-finger presses made outside a pinch count.
            if (!_scaleGestureDetector.IsInProgress && e.PointerCount == 1)
            {
                LongPress(e.RawX, e.RawY);
            }
        }

        private void LongPress(float x, float y)
        {
            // PlanLoop reports the plan position for the screen point. Positions above 1 on either
            // axis lie off the plan and are ignored; other positions add a pin on the render
            // thread.
            _planLoop.OnLongPress(x, y, (xLocation, yLocation) =>
            {
                if (yLocation > 1 || xLocation > 1)
                {
                    return;
                }

                QueueEvent(() =>
                {
                    new Java.Lang.Runnable(() => { _planLoop.AddPin(xLocation, yLocation); }).Run();
                });
            });
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // Scrolling cancels a pending long press.
            _fingerDown = false;
            _planLoop.OnScroll(distanceX, distanceY);
            return false;
        }

        public void OnShowPress(MotionEvent e)
        {

        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            _fingerDown = false;
            _planLoop.OnTapUp(e.RawX, e.RawY);
            return true;
        }


        public bool OnScale(ScaleGestureDetector detector)
        {
            return _planLoop.OnScale(detector.ScaleFactor);
        }

        public bool OnScaleBegin(ScaleGestureDetector detector)
        {
            _fingerDown = false;
            var scaleFactorX = detector.FocusX;
            var scaleFactorY = detector.FocusY;
            // The pinch focus point becomes the zoom pivot.
            _planLoop.SetScalePiviot(scaleFactorX, scaleFactorY);

            return true;
        }

        public void OnScaleEnd(ScaleGestureDetector detector)
        {
            // Starts the 0.2 s pause that stops the last finger of a pinch from panning or
            // tapping.
            _lastTouch = DateTime.Now;
        }




        #endregion

        public void UpdateVisiblePins(IEnumerable<int> pins)
        {
            _planLoop.PlanLayer.UpdateVisiblePins(pins);
        }

        public void OnRecordClick(int id)
        {
            // ShowSelectRecordDialog must have run first. Single throws unless exactly one
            // detailed pin has the given record ID.
            _recordListDialog.Dismiss();
            var vm = _detailedPins.Single(viewModel => viewModel.RecordViewModel.ObjectID == id);
            var dialog = ShowActionDialog(vm);
            dialog.Show();
            dialog.SetCustomTheme();
            var H = (int)(ImageHelper.DisplayMetrics.WidthPixels * .9);
            dialog.Window.SetLayout(H, -2);
        }

        public void EnableTouch()
        {
            // Until this is called, OnTouchEvent ignores all input.
            _touchEnabled = true;
        }

        public void DisableTouch()
        {
            _touchEnabled = false;
        }
    }
}
