using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Plans
{
	/// <summary>
	///   Handles all logic around manipulating plans and pins.  The idea behing this was to 
	///   set up an object that acted as a one stop shop for all these operations so that any
	///   view could easily call to perform any operation.
	/// </summary>
	public interface IPlanManager
	{
		/// <summary>
		/// Builds the detailed pin view model for one record.
		/// </summary>
		DetailedPinViewModel GetDetailedPinForRecordID(int RecordID);

		/// <summary>
		/// Converts a tap on the plan image into a new pin position.
		/// </summary>
		NewPin GetNewPinFromTouchLocation(Tap tap, ImageDimensions imageDimensions, IPlanViewModel viewModel);

		/// <summary>
		/// Maps stored coordinates to a pixel position for the given image size.
		/// </summary>
		DrawingLocation GetPixelDrawingLocationFromCoordinateObject(ICoordinateStore coordinates, ImageDimensions imageDimensions);

		string GetPickerTitle(IEnumerable<PinViewModel> selectedPins);

		/// <summary>
		/// Expands a cluster into the individual pins it contains.
		/// </summary>
		IEnumerable<DetailedPinViewModel> GetPinsForCluster(ClusteredPoint point);

		/// <summary>
		///   Based on the location touched by the user, this method determines the pins that
		///   should be visible in the UI.
		/// </summary>
		/// <param name="tap">The <see cref="Tap" /> object representing the users finger (or cursor).</param>
		/// <param name="imageDimensions">The <see cref="ImageDimensions" /> object, representing the dimensions of the image</param>
		/// <returns>An IEnumerable of <see cref="DetailedPinViewModel" /> representing the pins to be displayed.</returns>
		IEnumerable<DetailedPinViewModel> GetPinsForTap(Tap tap, ImageDimensions imageDimensions);

		/// <summary>
		/// Updates the view model's selection from a tap against the current clusters.
		/// </summary>
		void SetSelectedDataOnViewModel(Tap tap, ImageDimensions imageDimensions, IPlanViewModel viewModel, List<ClusteredPoint> clusteredPoints);

		/// <summary>
		/// Applies the record filter to the given pin collection.
		/// </summary>
		void FilterPins(RecordFilter filter, System.Collections.ObjectModel.ObservableCollection<PinViewModel> pins);

		/// <summary>
		/// Remembers the zoom for each plan, so reopening a plan restores the last view.
		/// </summary>
		void SetLastZoomCoordinates(int planID, ZoomCoordinates coordinates);

		ZoomCoordinates GetLastZoomCoordindates(int planID);

		/// <summary>
		/// Finds the cluster under the tap, if any.
		/// </summary>
		ClusteredPoint GetClusterForLocation(Tap tap, ImageDimensions imageDimensions, List<ClusteredPoint> clusters);

		IEnumerable<DetailedPinViewModel> GetDetailedPins(IEnumerable<PinViewModel> pins);
	}
}
