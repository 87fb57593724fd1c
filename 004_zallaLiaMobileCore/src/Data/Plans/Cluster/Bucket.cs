/*
 * Groups cluster points around a centroid; Points is created once in the constructor, and only its
 * contents change afterwards.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Plans.Cluster
{
    public class Bucket
    {
        public List<ClusterPointHolder> Points { get; private set; }
        public ClusterPointHolder Centroid { get; set; }

        public Bucket()
        {
            Points = new List<ClusterPointHolder>();
        }
    }
}
