using System.Collections.Generic;
using System.Linq;

namespace zallaLia.Mobile.Core.Helpers
{
    /// <summary>
    /// A closed outline (a hotspot, or the area round a tap); the last point joins the first.
    /// </summary>
    public class Polygon
    {
        private readonly List<Point> _points;

        public Polygon(IEnumerable<Point> points)
        {
            _points = points.ToList();
            BoundingBox = new BoundingBox(_points);
        }

        public BoundingBox BoundingBox { get; }

        public bool IsPointInside(double x, double y)
        {
            return IsPointInside((decimal)x, (decimal)y);
        }

        /// <summary>
        /// Even-odd rule: a ray from the point crosses the outline an odd number of times when the
        /// point is inside.
        /// </summary>
        public bool IsPointInside(decimal x, decimal y)
        {
            var inside = false;
            for (int i = 0, j = _points.Count - 1; i < _points.Count; j = i++)
            {
                var a = _points[i];
                var b = _points[j];
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                    inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>
    /// The smallest upright rectangle holding a set of points; empty when there are none.
    /// </summary>
    public class BoundingBox
    {
        public BoundingBox(IReadOnlyCollection<Point> points)
        {
            IsEmpty = points.Count == 0;
            if (IsEmpty)
                return;
            MinX = points.Min(p => p.X);
            MinY = points.Min(p => p.Y);
            MaxX = points.Max(p => p.X);
            MaxY = points.Max(p => p.Y);
        }

        public bool IsEmpty { get; }
        public decimal MinX { get; }
        public decimal MinY { get; }
        public decimal MaxX { get; }
        public decimal MaxY { get; }

        public bool ContainsPoint(Point point)
        {
            return !IsEmpty && point.X >= MinX && point.X <= MaxX && point.Y >= MinY && point.Y <= MaxY;
        }
    }
}
