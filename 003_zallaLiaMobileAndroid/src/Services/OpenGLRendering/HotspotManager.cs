/*
 * Ear clipping (Triangulate) fills each outline, and the constructor then sizes the PolygonBatcher
 * arrays and the shader buffers from the finished hotspots. Those arrays and the float buffer are
 * static, so building another manager replaces them for every batcher. The shaders in
 * ShaderManager must already exist when the constructor runs. Draw does nothing while hotspots are
 * hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Nio;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    /// <summary>
    /// Builds a Hotspot for each outline of the plan (filled as triangles cut from the outline)
    /// and sizes the shared PolygonBatcher arrays and hotspot shader buffers for all of them.
    /// </summary>
    public class HotspotManager : IManageOverlayItems<Hotspot>
    {
        private readonly PlanViewModel _viewModel;
        private readonly PolygonBatcher _polygonBatcher = new PolygonBatcher();

        public Hotspot[] All { get; private set; }

        public HotspotManager(PlanViewModel viewModel)
        {
            _viewModel = viewModel;
            // A null hotspot list gives no hotspots. An outline with fewer than three points
            // cannot make a triangle, so it is dropped.
            All = (viewModel.Hotspots ?? Enumerable.Empty<PlanHotspotViewModel>())
                .Where(hotspot => hotspot.Points != null && hotspot.Points.Count >= 3)
                .Select(CreateHotspot).ToArray();

            // Each point takes two floats, X then Y.
            PolygonBatcher.BorderCoordinates = new float[All.Sum(hotspot => hotspot.TotalBorderPoints) * 2];
            PolygonBatcher.InternalCoordinates = new float[All.Sum(hotspot => hotspot.InternalPoints.Length) * 2];
            var largest = Math.Max(PolygonBatcher.BorderCoordinates.Length, PolygonBatcher.InternalCoordinates.Length);
            // One direct buffer at four bytes per float, sized for whichever array is larger, in
            // the device's native byte order as GL reads it.
            PolygonBatcher.FloatBuffer = ByteBuffer.AllocateDirect(largest * 4).Order(ByteOrder.NativeOrder()).AsFloatBuffer();

            ShaderManager.PolygonBatchShader.RecaculateBuffers(All.Sum(hotspot => hotspot.TotalPolygons));
            ShaderManager.PolygonOutlineBatchShader.RecaculateBuffers(All);
        }

        private static Hotspot CreateHotspot(PlanHotspotViewModel viewModel)
        {
            // SortOrder sets the order of the outline's corners. The double locations are narrowed
            // to float.
            var outline = viewModel.Points.OrderBy(point => point.SortOrder)
                .Select(point => new SimpleCoords { X = (float)point.XLocation, Y = (float)point.YLocation }).ToArray();
            var triangles = Triangulate(outline);
            // Three points make each triangle. For example, a fully clipped pentagon gives 9
            // points, which is 3 polygons.
            return new Hotspot(outline, viewModel.ID)
            {
                InternalPoints = triangles,
                TotalPolygons = triangles.Length / 3
            };
        }

        /// <summary>
        /// Ear clipping: cuts off, one at a time, a convex corner whose triangle holds no other
        /// outline point. Each triangle gets its own copies of the points, because Hotspot scales
        /// them in place.
        /// </summary>
        private static SimpleCoords[] Triangulate(SimpleCoords[] outline)
        {
            var triangles = new List<SimpleCoords>();
            var remaining = Enumerable.Range(0, outline.Length).ToList();
            // The shoelace sum is twice the signed area, and its sign gives the winding. The
            // counter-clockwise unit square (0,0),(1,0),(1,1),(0,1) sums to 0+1+1+0 = 2.
            var area = 0f;
            for (var i = 0; i < outline.Length; i++)
            {
                var next = outline[(i + 1) % outline.Length];
                area += outline[i].X * next.Y - next.X * outline[i].Y;
            }

            while (remaining.Count > 3)
            {
                var clipped = false;
                for (var i = 0; i < remaining.Count && !clipped; i++)
                {
                    int a = remaining[(i + remaining.Count - 1) % remaining.Count], b = remaining[i], c = remaining[(i + 1) % remaining.Count];
                    // A corner is convex only when its turn has the same sign as the area.
                    // Straight corners (zero cross) are skipped as well. In the square, the corner
                    // at (0,0) turns by 1, and 1 × 2 > 0.
                    if (Cross(outline[a], outline[b], outline[c]) * area <= 0)
                        continue;
                    // Only points not yet clipped are tested. Inside counts a point on an edge, so
                    // that point also blocks the ear.
                    if (remaining.Any(k => k != a && k != b && k != c && Inside(outline[k], outline[a], outline[b], outline[c])))
                        continue;
                    triangles.AddRange(new[] { outline[a], outline[b], outline[c] });
                    remaining.RemoveAt(i);
                    clipped = true;
                }
                // When no ear can be cut, as with a self-crossing outline, clipping stops and the
                // remaining corners get no triangles.
                if (!clipped)
                    break;
            }
            // The last three corners form the final triangle.
            if (remaining.Count == 3)
                triangles.AddRange(remaining.Select(k => outline[k]));

            return triangles.Select(point => new SimpleCoords { X = point.X, Y = point.Y }).ToArray();
        }

        private static float Cross(SimpleCoords a, SimpleCoords b, SimpleCoords c)
        {
            return (b.X - a.X) * (c.Y - b.Y) - (b.Y - a.Y) * (c.X - b.X);
        }

        private static bool Inside(SimpleCoords p, SimpleCoords a, SimpleCoords b, SimpleCoords c)
        {
            var d1 = Cross(a, b, p);
            var d2 = Cross(b, c, p);
            var d3 = Cross(c, a, p);
            // The point is inside unless the three edge signs disagree. A zero sign goes along
            // with either side.
            return !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
        }

        public void Draw()
        {
            if (_viewModel.HotspotsVisible && All.Length > 0)
            {
                _polygonBatcher.Draw(All);
            }
        }

        public List<IFixedRelative> GetAll()
        {
            // A new list is made on each call.
            return All.Select(hotspot => (IFixedRelative)hotspot).ToList();
        }
    }
}
