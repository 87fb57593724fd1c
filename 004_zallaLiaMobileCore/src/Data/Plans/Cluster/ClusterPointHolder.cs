/*
 * Holds a point's X/Y position and ID, optional child points, and the colour and icon used to draw
 * it.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Plans.Cluster
{
    public class ClusterPointHolder
    {
        public double X;
        public double Y;
        public int ID;
        public List<ClusterPointHolder> Points { get; set; }
        public RecordColor DisplayColour { get; set; }
        public RecordIcon RecordIcon { get; set; }
    }
}
