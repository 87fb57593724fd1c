/*
 * Turns touches on a plan image into pin, hotspot and cluster selections on an IPlanViewModel, and
 * forwards related lookups to the record and plan services. A tap is first scaled to fractions of
 * the image size by TapPosition. It is then tested against hotspot polygons and against a square
 * hit box whose size grows with the zoom scale. SetSelectedDataOnViewModel stores the view model
 * it is given in ViewModel, which GetPinsForTap, GetPinsForCluster and the instance helpers read,
 * so it must run before those are called on their own. FilterPins only sets each pin's Visible
 * flag, which the tap and hotspot pin lookups then honour.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using zallaLia.Mobile.Core.Helpers;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Core.Data.Plans
{
    public class PlanManager : IPlanManager
    {

        private readonly IRecordService _recordService;
        private readonly IPlanService _planService;

        public IPlanViewModel ViewModel { get; set; }

        public PlanManager(IRecordService recordService, IPlanService planService)
        {
            _recordService = recordService;
            _planService = planService;
        }

        /// <summary>
        /// Returns null when the tap falls off the image; otherwise returns a pin at the normalised
        /// position, tagged with the first hotspot that contains it.
        /// </summary>
        public NewPin GetNewPinFromTouchLocation(Tap tap, ImageDimensions imageDimensions, IPlanViewModel viewModel)
        {
            var position = new TapPosition(tap, imageDimensions);

            var pin = new NewPin
            {
                XLocation = position.XPosition,
                YLocation = position.YPosition
            };

            // Bounds are inclusive, so a tap exactly on an edge (0 or 1) is accepted. For example,
            // x = 1300 on a 1200-wide image gives about 1.083, which is rejected.
            if (pin.YLocation > 1 || pin.YLocation < 0 || pin.XLocation > 1 ||  pin.XLocation < 0)
            {
                return null;
            }

            var hotspot = GetHotspotFromTouchLocation(position, viewModel);

            if (hotspot != null)
            {
                pin.Hotspot = hotspot.ID;
            }

            return pin;
        }

        /// <summary>
        /// Decides the selected hotspot, cluster, pin and active pin list for one tap, and whether
        /// the duplicate-pin menu and the preview overlay are shown.
        /// </summary>
        public void SetSelectedDataOnViewModel(Tap tap, ImageDimensions imageDimensions, IPlanViewModel viewModel, List<ClusteredPoint> clusteredPoints)
        {
            ViewModel = viewModel;

            var position = new TapPosition(tap, imageDimensions);

            // Saved before the overwrite, so the code below can tell a newly entered hotspot from
            // a repeat tap inside the same one.
            var lastHotspot = ViewModel.SelectedHotspot;
            ViewModel.SelectedHotspot = GetHotspotFromTouchLocation(position, ViewModel);
            var pins = new List<DetailedPinViewModel>();

            if (ViewModel.ClusteringEnabled)
            {
                ViewModel.SelectedClusteredPoint = GetClusterForLocation(tap, imageDimensions, clusteredPoints);

                if (ViewModel.SelectedClusteredPoint != null)
                {
                    pins = GetPinsForCluster(ViewModel.SelectedClusteredPoint).ToList();
                }
            }
            else
            {
                ViewModel.SelectedClusteredPoint = null;
                pins = GetPinsForTap(tap, imageDimensions).ToList();
            }
        
            // When pins are under the tap and the selected hotspot is unchanged, ActivePins and
            // ShowRecordPreviewOverlay keep the values from the previous tap.
            if (pins.Any())
            {
                if (ViewModel.SelectedHotspot == null)
                {
                    SetActivePins(pins);
                }
                else if (ViewModel.SelectedHotspot != lastHotspot)
                {
                    SetActivePins(GetPinsForHotspot(ViewModel.SelectedHotspot));
                }
                
                ViewModel.IsDuplicatePinMenuToDisplay = true;
                // The first pin under the tap is selected even when ActivePins was filled from the
                // hotspot instead.
                ViewModel.SelectedPin = pins.First();
                ViewModel.PinTapped = ViewModel.SelectedPin;

                return;
            }

            ViewModel.IsDuplicatePinMenuToDisplay = false;

            // With nothing under the tap, the hotspot (if any) decides the selection: no hotspot
            // clears everything, otherwise all of its visible pins become active.
            if (ViewModel.SelectedHotspot == null)
            {
                ViewModel.ActivePins.Clear();
                ViewModel.SelectedPin = null;
            }
            else
            {
                SetActivePins(GetPinsForHotspot(ViewModel.SelectedHotspot));
                ViewModel.SelectedPin = ViewModel.ActivePins.FirstOrDefault();
            }
            // Recomputed here because the branch that clears ActivePins does not go through
            // SetActivePins.
            ViewModel.ShowRecordPreviewOverlay = ViewModel.ActivePins.Any();
        }

        public void SetLastZoomCoordinates(int planID, ZoomCoordinates coordinates)
        {
            _planService.SetLastZoomCoordinates(planID, coordinates);
        }

        public ZoomCoordinates GetLastZoomCoordindates(int planID)
        {
            return _planService.GetLastZoomCoordinates(planID);
        }

        /// <summary>
        /// Replaces the contents of ActivePins in place rather than assigning a new collection,
        /// then syncs the overlay flag with whether any pins remain.
        /// </summary>
        private void SetActivePins(IEnumerable<DetailedPinViewModel> pins)
        {
            ViewModel.ActivePins.Clear();

            foreach (var pin in pins)
            {
                ViewModel.ActivePins.Add(pin);
            }

            ViewModel.ShowRecordPreviewOverlay = ViewModel.ActivePins.Any();
        }

        private IEnumerable<DetailedPinViewModel> GetPinsForHotspot(PlanHotspotViewModel hotspot)
        {
            // Hotspot vertices are used in their enumeration order to build the polygon.
            var hotspotPolygon = new Polygon(hotspot.Points.Select(Point.FromCoordinateStore));
            // As with tap lookups, pins the filter hides are left out.
            var selectedPins = ViewModel.Pins.Where(pin => pin.Visible && hotspotPolygon.IsPointInside(pin.XLocation, pin.YLocation));

            return _planService.GetDetailedPins(selectedPins);
        }

        /// <summary>
        /// When hotspots overlap, the first one in Hotspots order wins. A new polygon is built for
        /// every hotspot on each call.
        /// </summary>
        private static PlanHotspotViewModel GetHotspotFromTouchLocation(TapPosition tapPosition, IPlanViewModel viewModel)
        {
            return viewModel.Hotspots.FirstOrDefault(hotspot =>
            {
                var hotspotPolygon = new Polygon(hotspot.Points.Select(Point.FromCoordinateStore));
                return hotspotPolygon.IsPointInside(tapPosition.XPosition, tapPosition.YPosition);
            });
        }

        /// <summary>
        /// The inverse of TapPosition: a stored fraction times the image size. For example, 0.25 ×
        /// 1200 = 300 pixels.
        /// </summary>
        public DrawingLocation GetPixelDrawingLocationFromCoordinateObject(ICoordinateStore coordinates, ImageDimensions imageDimensions)
        {
            var x = (float) (coordinates.XLocation * imageDimensions.Width);
            var y = (float) (coordinates.YLocation * imageDimensions.Height);

            return new DrawingLocation
            {
                XPixelPlacement = x,
                YPixelPlacement = y,
            };
        }

        /// <summary>
        /// Builds a title from the distinct record definition names of the selected pins' records.
        /// For example, two definitions named Snag and Defect give "Select Snag / Defect issue".
        /// </summary>
        public string GetPickerTitle(IEnumerable<PinViewModel> selectedPins)
        {
            var pins = selectedPins.Select(pin => pin.RecordID).Distinct();
            var records = _recordService.GetRecordViewModels(new RecordSearchOptions
            {
                IDs = pins
            });

            var recordDefs = records.Select(rec => rec.RecordDefinitionName).Distinct();

            return $"Select {string.Join(" / ", recordDefs)} issue";
        }

        public IEnumerable<DetailedPinViewModel> GetPinsForTap(Tap tap, ImageDimensions imageDimensions)
        {
            // A tap off the image has no pins under it.
            var pin = GetNewPinFromTouchLocation(tap, imageDimensions, ViewModel);
            if (pin == null)
                return Enumerable.Empty<DetailedPinViewModel>();
            var polygon = GetPolygonForTap(tap, imageDimensions, pin);

            // Tests pins against the hit box's bounding box. The box is axis-aligned, so this
            // matches the polygon itself.
            var pins = ViewModel.Pins.Where(pin1 => polygon.BoundingBox.ContainsPoint(Point.FromCoordinateStore(pin1)) && pin1.Visible).ToList();

            return _planService.GetDetailedPins(pins);
        }

        /// <summary>
        /// Builds a square centred on the location whose side, in image pixels, is 40 × ZoomScale,
        /// so the hit area widens as the zoom scale grows.
        /// </summary>
        private static Polygon GetPolygonForTap(Tap tap, ImageDimensions imageDimensions, ICoordinateStore location)
        {
            // The cast truncates; for example, a ZoomScale of 1.26 gives 50.4, which becomes 50.
            var tolerance = (int) (40 * tap.ZoomScale);
            // Half the tolerance goes on each side, as a fraction of the image size. For example,
            // a tolerance of 60 on a 1200 × 800 image gives 0.025 horizontally and 0.0375
            // vertically.
            var actualZoomToleranceHorizontal = ((double) tolerance / imageDimensions.Width) / 2;
            var actualZoomToleranceVertical = ((double) tolerance / imageDimensions.Height) / 2;

            // The corners run top-left, top-right, bottom-right, bottom-left in SortOrder 1 to 4,
            // giving a closed outline.
            var points = new List<PlanHotspotPathPoint>
            {
                new PlanHotspotPathPoint
                {
                    XLocation = location.XLocation - actualZoomToleranceHorizontal,
                    YLocation = location.YLocation + actualZoomToleranceVertical,
                    SortOrder = 1
                },
                new PlanHotspotPathPoint
                {
                    XLocation = location.XLocation + actualZoomToleranceHorizontal,
                    YLocation = location.YLocation + actualZoomToleranceVertical,
                    SortOrder = 2
                },
                new PlanHotspotPathPoint
                {
                    XLocation = location.XLocation + actualZoomToleranceHorizontal,
                    YLocation = location.YLocation - actualZoomToleranceVertical,
                    SortOrder = 3
                },
                new PlanHotspotPathPoint
                {
                    XLocation = location.XLocation - actualZoomToleranceHorizontal,
                    YLocation = location.YLocation - actualZoomToleranceVertical,
                    SortOrder = 4
                }
            };

            return new Polygon(points.Select(Point.FromCoordinateStore));
        }

        /// <summary>
        /// Unlike GetPinsForTap, this does not reject taps off the image; it returns the first
        /// cluster in list order whose point lies in the hit box, or null.
        /// </summary>
        public ClusteredPoint GetClusterForLocation(Tap tap, ImageDimensions imageDimensions, List<ClusteredPoint> clusters)
        {
            var position = new TapPosition(tap, imageDimensions);

            var pin = new NewPin
            {
                XLocation = position.XPosition,
                YLocation = position.YPosition
            };

            var polygon = GetPolygonForTap(tap, imageDimensions, pin);

            var clusteredPoint = clusters.FirstOrDefault(cluster => polygon.BoundingBox.ContainsPoint(Point.FromCoordinateStore(cluster)));

            return clusteredPoint;
        }

        public IEnumerable<DetailedPinViewModel> GetPinsForCluster(ClusteredPoint point)
        {
            // Selects by PinIDs membership alone, keeping the order of ViewModel.Pins.
            var pins = ViewModel.Pins.Where(pin => point.PinIDs.Contains(pin.PinID));

            return _planService.GetDetailedPins(pins);
        }

        public IEnumerable<DetailedPinViewModel> GetDetailedPins(IEnumerable<PinViewModel> pins)
        {
            return _planService.GetDetailedPins(pins);
        }

        public DetailedPinViewModel GetDetailedPinForRecordID(int recordID)
        {
            return _planService.GetDetailedPinForRecordID(recordID);
        }

        /// <summary>
        /// A null pin collection does nothing. An empty definition selection shows every pin.
        /// Otherwise every pin is hidden first, so only pins whose RecordID the record service
        /// returns for the filter end up visible.
        /// </summary>
        public void FilterPins(RecordFilter filter, ObservableCollection<PinViewModel> pins)
        {
            if (pins == null)
            {
                return;
            }
            
            if (!filter.SelectedRecordDefinitions.Any())
            {
                foreach (var pinViewModel in pins)
                {
                    pinViewModel.Visible = true;
                }
                return;
            }

            foreach (var pinViewModel in pins)
            {
                pinViewModel.Visible = false;
            }

            var records = _recordService.GetRecordIDs(new RecordSearchOptions
            {
                Filter = filter,
            });

            foreach (var pinViewModel in pins.Where(pin => records.Contains(pin.RecordID)))
            {
                pinViewModel.Visible = true;
            }
        }
    }

    /// <summary>
    /// Converts a tap's pixel position into fractions of the image. For example, (300, 200) on a
    /// 1200 × 800 image gives (0.25, 0.25).
    /// </summary>
    struct TapPosition
    {
        public readonly double XPosition;
        public readonly double YPosition;

        public TapPosition(Tap tap, ImageDimensions imageDimensions)
        {
            XPosition = tap.X / imageDimensions.Width;
            YPosition = tap.Y / imageDimensions.Height;
        }
    }
}
