/*
 * Declares the touch value that plan lookups take and the two stored records that describe hotspot
 * regions on a plan. Tap carries a raw touch position and a zoom scale, which PlanManager turns
 * into image fractions and a zoom-scaled hit box. A PlanHotspot belongs to a Plan and owns its
 * outline as PlanHotspotPathPoint rows that point back to it through PlanHotSpotID.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.ViewModels;
using SQLite;

namespace zallaLia.Mobile.Core.Data.Plans
{
    /// <summary>
    /// X and Y are in the same units as ImageDimensions, since PlanManager divides them by the
    /// image width and height.
    /// </summary>
    public struct Tap
    {
        public readonly float X;
        public readonly float Y;
        public readonly float ZoomScale;

        public Tap(float xLocation, float yLocation, float zoomScale)
        {
            X = xLocation;
            Y = yLocation;
            ZoomScale = zoomScale;
        }
    }

    [IgnoreServerProperty("HotspotID")]
    public class PlanHotspotPathPoint : IRecord, ISyncObject, ICoordinateStore, IComplexObjectChild
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        [Indexed, ForeignKey(typeof(PlanHotspot)), SyncForeignKey(typeof(PlanHotspot))]
        public int PlanHotSpotID { get; set; }

        /// <summary>
        /// Stored as fractions of the plan image, from 0 to 1, the same space TapPosition produces.
        /// </summary>
        public double XLocation { get; set; }
        public double YLocation { get; set; }

        /// <summary>
        /// Gives the vertex order along the hotspot outline; PlanManager's tap box numbers its four
        /// corners from 1 to 4.
        /// </summary>
        public int SortOrder { get; set; }

        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }
        [Indexed]
        public int SyncID { get; set; }
    }

    public class PlanHotspot : IRecord, ISyncObject, IComplexObject
    {
        [PrimaryKey, AutoIncrement] public int ID { get; set; }

        [ClientSideOnly]
        public string Body { get; set; }

        [ClientSideOnly]
        public bool Processed { get; set; }

        [Indexed, ForeignKey(typeof(Plan)), SyncForeignKey(typeof(Plan))]
        public int PlanID { get; set; }

        /// <summary>
        /// Marked [Ignore], so the points are not stored in this table and must be filled in from
        /// PlanHotspotPathPoint rows before polygon tests use them.
        /// </summary>
        [Ignore]
        public IEnumerable<PlanHotspotPathPoint> Points { get; set; }

        #region Relationship Properties
        [Ignore]
        public IEnumerable<HotspotOptionGroupValueMapping> OptionGroupValueMappings { get; set; }
        #endregion

        #region Standard Fields
        [Indexed, MaxLength(36)]
        public string SyncGuid { get; set; }

        [Indexed]
        public int SyncID { get; set; }
        #endregion
    }
}
