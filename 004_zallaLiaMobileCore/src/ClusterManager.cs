using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Plans.Cluster;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Core
{
	public class ClusterManager
	{
		private List<ClusteredPoint> _initialClusters;
		public List<PinViewModel> InitialPins { get; private set; }
		private readonly IPlanEditorViewModel _planViewModel;
		private List<int> _pinPool; // Hold the pins we are yet to investigate
		private ImageDimensions _imageDimensions;

		private readonly List<ClusterPointHolder> _xyCords;
		private const double MinClusterSize = 0.1;
		private const double MaxClusterSize = 0.5;
		private const double DifClusterSize = MaxClusterSize - MinClusterSize;

		public ClusterManager(IPlanEditorViewModel planViewModel, ImageDimensions imageDimensions)
		{
			_planViewModel = planViewModel;
			_pinPool = _planViewModel.Pins.Select(pin => pin.PinID).ToList();
			_imageDimensions = imageDimensions;
			InitialPins = _planViewModel.Pins.ToList();

			// Only pins visible at construction are captured here, so later visibility changes are
			// not seen by Cluster.
			_xyCords = InitialPins.Where(p => p.Visible).Select(p => new ClusterPointHolder
			{
				X = p.XLocation,
				Y = p.YLocation,
				ID = p.PinID,
				DisplayColour = p.DisplayColour,
				RecordIcon = p.DisplayIcon
			}).ToList();
		}

		/// <summary>
		/// Cluster radius grows linearly with zoom, from 0.1 at zoom 0 to 0.5 at maxZoomScale; e.g.
		/// max 4 and zoom 2 gives 0.4/4*2+0.1 = 0.3.
		/// </summary>
		public List<ClusteredPoint> Cluster(float zoomscale,float maxZoomScale)
		{
			var clusterSize = (DifClusterSize / maxZoomScale) * zoomscale + MinClusterSize;

			var clusters = new MarkerClusterAlgorithm().Run(_xyCords, clusterSize);

			var clusteredPoints = clusters.Select(t => new ClusteredPoint
			{
				XLocation = t.X,
				YLocation = t.Y,
				PinIDs = t.Points.Select(p => p.ID).ToList(),
				ClusterID = t.ID,
				DisplayColour = t.DisplayColour,
				DisplayIcon = t.RecordIcon
			});

			return clusteredPoints.ToList();
		}

		public List<ClusteredPoint> DontCluster()
		{
			var clusteredpoints = new List<ClusteredPoint>();
			if (_planViewModel.Pins != null && _planViewModel.Pins.Count > 0)
			{
				// Only pins still in the pool are laid out; hidden ones are skipped but stay
				// pooled.
				foreach (var p in _planViewModel.Pins.Where(p => _pinPool.Contains(p.PinID)))
				{
					if (p.Visible)
					{
						// Every unclustered pin gets the same half-image offsets, e.g. a 2000 by
						// 1000 image gives 1000 and 500.
						var x = _imageDimensions.Width / 2d;
						var y = _imageDimensions.Height / 2d;
						var cluster = new ClusteredPoint(p, x, y, 0, animate: true);
						clusteredpoints.Add(cluster);
					}
				}
				// we want to keep hidden records in pool so they are clustered when visible
				_pinPool = _planViewModel.Pins.Select(pin => pin.PinID).ToList();
			}
			return clusteredpoints;
		}



		// This should only take into account visible pins
		public List<ClusteredPoint> SetInitialClusters(float zoomscale)
		{
			// Floors the scale, so 2.7 records as clustering area 2.
			var clusteringArea = (int)System.Math.Floor(zoomscale); //This is the scale that the plan was when we clustered
			// The box is 90 units per zoom step, so zoom 2.5 gives 225.
			var boxDimen = (int)(zoomscale * 90); // This is the width and height of the box we will cluster in at this zoom scale
			_initialClusters = new List<ClusteredPoint>();
			InitialPins = _planViewModel.Pins.ToList();
			if (_planViewModel.Pins != null && _planViewModel.Pins.Count > 0)
			{
				foreach (var p in _planViewModel.Pins)
				{
					if (p.Visible)
					{
						// Half the box as a fraction of the image, e.g. 225 over a 1500 wide image
						// gives 0.075.
						var x = ((boxDimen / (double)_imageDimensions.Width) / 2);
						var y = ((boxDimen / (double)_imageDimensions.Height) / 2);
						var cluster = new ClusteredPoint(p, x, y, clusteringArea, animate: true);
						_initialClusters.Add(cluster);
					}
				}
			}
			return _initialClusters;
		}


		public List<ClusteredPoint> CopyInitialClusters(float zoomscale)
		{
			var newInitialClusters = new List<ClusteredPoint>();
			// Uses the same 90-per-zoom rule as SetInitialClusters so copies match the current
			// zoom while keeping each cluster's own Zoom.
			var boxDimen = (int)(90 * zoomscale); //Gets the correct box dimentions for when we move and the clustering is altered
			var x = (boxDimen / (double)_imageDimensions.Width) / 2;
			var y = (boxDimen / (double)_imageDimensions.Height) / 2;
			// Throws if SetInitialClusters has not run yet, because _initialClusters is still
			// null.
			foreach (var p in _initialClusters)
			{
				var newCluster = p.CopyCluster(x, y, p.Zoom);
				newInitialClusters.Add(newCluster);
			}
			return newInitialClusters;
		}

	}
}
