/*
 * Keeps one list of clustered points per zoom level for a plan image and adds pins to every level.
 * The slots start unset, so each one must be filled through SetLevel before AddPin runs, and
 * GetLevel returns null for a slot that was never set. AddPin puts each visible pin on level 0 as
 * its own point. On each higher level the pin either joins the first cluster that contains it or
 * starts a new one.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Plans;

namespace zallaLia.Mobile.Core.ViewModels.Plans
{

    public class ClusterData
    {
        /// <summary>
        /// Has numberOfLevels - 1 slots, so 5 levels give indexes 0 to 3.
        /// </summary>
        readonly List<ClusteredPoint>[] _levelClusterData;
        ImageDimensions _imageDimensions;

        public ClusterData(int numberOfLevels, ImageDimensions imageDimensions)
        {
            // numberOfLevels 1 gives an empty array, which makes GetLevel throw; 0 or less makes
            // this array creation throw.
            _levelClusterData = new List<ClusteredPoint>[numberOfLevels - 1];
            _imageDimensions = imageDimensions;
        }

        public int Count()
        {
            return _levelClusterData.Length;
        }

        public List<ClusteredPoint> GetLevel(int zoom)
        {
            var max = _levelClusterData.Length - 1;
            if (max == -1)
                throw new System.InvalidOperationException("No cluster data to provide");
            // A zoom above the top slot returns the top slot: with 4 slots, zoom 7 returns level
            // 3.
            if (zoom > max)
                return _levelClusterData[max];

            return _levelClusterData[zoom];
        }

        public void AddPin(PinViewModel newPin)
        {
            AddPinToRawLevel(_levelClusterData[0], newPin);

            for (var level = 1; level < _levelClusterData.Count(); level++)
            {
                AddPinToLevel(level, newPin);
            }
        }

        private void AddPinToLevel(int level, PinViewModel pin)
        {
            if (!pin.Visible)
            {
                return;
            }
            var clusterLevel = _levelClusterData[level];

            // Stops at the first cluster that contains the pin, so a pin joins at most one cluster
            // per level.
            foreach (var clusteredPoint in clusterLevel.ToList())
            {
                if (clusteredPoint.ContainsPoint(pin))
                {
                    clusteredPoint.PinIDs.Add(pin.PinID);
                    return;
                }
            }
            // At level 2 IconSize is 180, so for a 1800 by 900 image XLocation is 180 / 1800 / 2 =
            // 0.05 and YLocation is 180 / 900 / 2 = 0.1.
            var IconSize = 90 * level;
            var XLocation = IconSize / (double)_imageDimensions.Width / 2;
            var YLocation = IconSize / (double)_imageDimensions.Height / 2;

            var newPointAtLevel = new ClusteredPoint(pin, XLocation, YLocation, level, true);
            _levelClusterData[level].Add(newPointAtLevel);
        }

        private void AddPinToRawLevel(List<ClusteredPoint> level, PinViewModel pin)
        {
            if (!pin.Visible)
            {
                return;
            }
            var XLocation = (double)_imageDimensions.Width / 2;
            var YLocation = (double)_imageDimensions.Height / 2;


            var newPointAtLevel = new ClusteredPoint(pin, XLocation, YLocation, 0, true);
            _levelClusterData[0].Add(newPointAtLevel);
        }

        public void SetLevel(int level, List<ClusteredPoint> clusterLevel)
        {
            if (_levelClusterData.Length < level + 1)
            {
                _levelClusterData[level] = new List<ClusteredPoint>();
            }
            // Stores the caller's list itself, so later AddPin calls change that same list.
            _levelClusterData[level] = clusterLevel;
        }
    }
}
