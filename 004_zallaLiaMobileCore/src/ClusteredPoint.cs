/*
 * Models a map cluster as a centre point with a rectangle around it, the pin IDs it lists and
 * display settings. A cluster is built from one pin, or copied from another cluster's centre with
 * new bounds for a given zoom. Swell widens the rectangle to cover another cluster's rectangle.
 * ContainsPoint then tests coordinates against that rectangle, and the horizontal range may wrap
 * around.
 */
using System.Collections.Generic;
using System.Linq;
using Cirrious.CrossCore;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Core
{
    public class ClusteredPoint:ICoordinateStore
    {
        public int ClusterID { get; set; }
        public int Zoom { get; set; }
        public double XLocation { get; set; }
        public double YLocation { get; set; }
        public bool Visible { get; set; }
        public IList<int> PinIDs { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
        public RecordColor DisplayColour { get; set; }
        public RecordIcon DisplayIcon { get; set; }
        public bool Animate { get; set; }

        public ClusteredPoint()
        {
            
        }
        /// <summary>
        /// The bounds reach width to each side and height above and below the pin. For example, a
        /// pin at X=10 with width 2 spans Left 8 to Right 12. The pin's ID becomes the cluster ID
        /// and the only entry in PinIDs.
        /// </summary>
        public ClusteredPoint(PinViewModel pin,double width,double height,int zoom,bool animate = true)
        {
            ClusterID = pin.PinID;
            XLocation = pin.XLocation;
            YLocation = pin.YLocation;
            Left = pin.XLocation - width;
            Right = pin.XLocation + width;
            Top = pin.YLocation - height;
            Bottom = pin.YLocation + height;
            Visible = pin.Visible;
            DisplayColour = pin.DisplayColour;
            DisplayIcon = pin.DisplayIcon;
            Animate = animate;
            Zoom = zoom;
            PinIDs = new List<int> { pin.PinID };
        }
        /// <summary>
        /// Keeps the centre, ID and display settings but recomputes the bounds for the new width,
        /// height and zoom. PinIDs starts empty.
        /// </summary>
        public ClusteredPoint CopyCluster(double width, double height, int zoom)
        {
            return new ClusteredPoint
            {
                ClusterID = ClusterID,
                XLocation = XLocation,
                YLocation = YLocation,
                Left = XLocation - width,
                Right = XLocation + width,
                Top = YLocation - height,
                Bottom = YLocation + height,
                Zoom = zoom,
                DisplayIcon = DisplayIcon,
                DisplayColour = DisplayColour,
                Visible = Visible,
                Animate = Animate,
                PinIDs = new List<int>()
            };
        }
        /// <summary>
        /// Each edge only moves outward, so the rectangle never shrinks. The centre and PinIDs are
        /// left unchanged.
        /// </summary>
        public void Swell(ClusteredPoint pin)
        {
            if (pin.Left < Left)
                Left = pin.Left;
            if (pin.Right > Right)
                Right = pin.Right;
            if (pin.Top < Top)
                Top = pin.Top;
            if (pin.Bottom > Bottom)
                Bottom = pin.Bottom;
        }

        /// <summary>
        /// All bounds are inclusive. When Left is greater than Right, X matches at or beyond either
        /// end. For example, Left 170 and Right -170 accept X 175 and -175 but reject 0.
        /// </summary>
        public bool ContainsPoint(ICoordinateStore point)
        {
            return point.YLocation >= Top &&
                   point.YLocation <= Bottom &&
                   ((Left <= Right &&
                     point.XLocation >= Left &&
                     point.XLocation <= Right
                   ) ||
                    (Left >= Right && //wraps around the end
                     (point.XLocation >= Left ||
                      point.XLocation <= Right)));
        }

        /// <summary>
        /// Both clusters must be non-null and hold the same pin IDs in the same order.
        /// </summary>
        public bool Equals(ClusteredPoint x, ClusteredPoint y)
        {
            return x != null && y != null &&
                x.PinIDs.SequenceEqual(y.PinIDs);
        }

        /// <summary>
        /// Hashes by ClusterID only.
        /// </summary>
        public int GetHashCode(ClusteredPoint obj)
        {
            return obj.ClusterID.GetHashCode();
        }
    }
}
