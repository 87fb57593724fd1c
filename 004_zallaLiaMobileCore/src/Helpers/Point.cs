/*
 * Immutable plan position with decimal coordinates; it can be built from any coordinate store by
 * casting its X and Y locations.
 */
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core.Helpers
{
    /// <summary>
    /// A position on a plan in normalised coordinates.
    /// </summary>
    public class Point
    {
        public Point(decimal x, decimal y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Get-only, so a point never changes once built, and a Polygon's bounding box stays true
        /// to its points.
        /// </summary>
        public decimal X { get; }
        public decimal Y { get; }

        public static Point FromCoordinateStore(ICoordinateStore coordinates)
        {
            return new Point((decimal)coordinates.XLocation, (decimal)coordinates.YLocation);
        }
    }
}
