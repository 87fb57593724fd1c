/*
 * Clusters points on a plane in two passes. A greedy pass picks seed centroids in input order,
 * then every point is reassigned to its nearest centroid. Run stores the size and points in fields
 * that the private steps share, and those steps must run in order: seeding, reassignment, then the
 * result. The result is the centroid points with their members attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Plans.Cluster;

namespace zallaLia.Mobile.Core
{
    public class MarkerClusterAlgorithm
    {
        private double _markerclustererSize = 0.1;
        
        private List<ClusterPointHolder> _points = new List<ClusterPointHolder>();
        /// <summary>
        /// Buckets are cleared at the start of each clustering pass, so every Run starts from
        /// an empty list.
        /// </summary>
        private readonly List<Bucket> _buckets = new List<Bucket>();

        /// <summary>
        /// Keeps a reference to the caller's list rather than a copy. Empty input returns a new
        /// empty list and leaves the buckets untouched.
        /// </summary>
        public List<ClusterPointHolder> Run(List<ClusterPointHolder> points, double clusterSize)
        {
            _markerclustererSize = clusterSize;
            _points = points;

			if (!_points.Any())
			{
				return new List<ClusterPointHolder>();
			}

            return RunClusterAlgo();
        }

        private List<ClusterPointHolder> RunClusterAlgo()
        {
            var itemCount = _points.Count;
            // The first point always seeds the first bucket, so input order decides which points
            // become centroids.
            var clusterCenter = _points[0];
            _buckets.Clear();
            var bucket = new Bucket { Centroid = clusterCenter };
            _buckets.Add(bucket);

            var itemBucket = false;
            for (var i = 1; i < itemCount; i++)
            {
                itemBucket = false;
                var p = _points[i];
                foreach (var bucket_i in _buckets)
                {
                    // A point joins a bucket when the centroid lies in a square of side
                    // clusterSize centred on the point. With size 0.1 the range is 0.05, so (1.00,
                    // 1.00) joins a centroid at (1.04, 0.97) but not one at (1.06, 1.00).
                    var range = _markerclustererSize/2;

                    var a = p.X - range <= bucket_i.Centroid.X && p.X + range >= bucket_i.Centroid.X;
                    var b = p.Y - range <= bucket_i.Centroid.Y && p.Y + range >= bucket_i.Centroid.Y;

                    itemBucket = a && b;
                    if (itemBucket)
                    {
                        break;
                    }
                }
                // No centroid is within range, so this point seeds a new bucket.
                if (!itemBucket)
                {
                    var bucket_ = new Bucket { Centroid = p };
                    _buckets.Add(bucket_);
                }
            }
            BaseUpdatePointsByCentroid();
            return BaseGetClusterResult();
        }

        private void BaseUpdatePointsByCentroid()
        {
            foreach (var bucket in _buckets)
            {
                bucket.Points.Clear();
            }

            // This pass uses Manhattan distance, not the square window, so a point may land in a
            // different bucket than the one that absorbed it. Ties keep the earlier bucket because
            // the comparison is strict.
            foreach (var pt in _points)
            {
                var minDist = double.MaxValue;
                Bucket targetBucket = null;
                foreach (var bucket in _buckets)
                {
                    var centroidBucket = bucket.Centroid;
                    var dist = Math.Abs(pt.X - centroidBucket.X) + Math.Abs(pt.Y - centroidBucket.Y);

                    if (dist < minDist)
                    {
                        minDist = dist;
                        targetBucket = bucket;
                    }
                }
                targetBucket.Points.Add(pt);
            }
        }

        private List<ClusterPointHolder> BaseGetClusterResult()
        {
            var result = new List<ClusterPointHolder>();
            foreach (var bucket in _buckets)
            {
                // The centroid's Points becomes the bucket's own list instance. Centroids are
                // objects from the input, so the caller's points are modified.
                bucket.Centroid.Points = bucket.Points;
                result.Add(bucket.Centroid);
            }
            return result;
        }
    }
}
