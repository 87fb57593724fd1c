/*
 * Keeps one hotspot polygon in two forms: FixedPoints, an untouched copy of the constructor input
 * used for hit testing, and drawable InternalPoints and BorderPoints that are scaled for
 * rendering. PointWithin builds its polygon from FixedPoints, so scaling never moves the hit area.
 * SetFixedLocation must run after InternalPoints is assigned. It scales both drawable arrays in
 * place, then stores one copy of each per zoom level, and OnScale swaps those copies in.
 * PolygonBatcher and the two polygon shaders read the point arrays and the Total counts to pack
 * vertices and build index buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
#pragma warning disable 109

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class Hotspot : IFixedRelative
    {

        private Core.Helpers.Polygon _polygon;
        /// <summary>
        /// A separate copy from BorderPoints, so scaling the drawable points in place never reaches
        /// the hit-test shape.
        /// </summary>
        public readonly SimpleCoords[] FixedPoints;
        public int Id { get; set; }
        public SimpleCoords[] InternalPoints { get; set; }
        public SimpleCoords[] BorderPoints { get; set; }
        /// <summary>
        /// PolygonBatcher draws 3 * TotalPolygons indices, and the fill index buffer is just 0, 1,
        /// 2, 3, 4, 5 and so on. InternalPoints therefore has to list three consecutive vertices
        /// per counted triangle.
        /// </summary>
        public int TotalPolygons { get; set; }
        /// <summary>
        /// Equals the border point count because the outline closes the loop, giving one line per
        /// point.
        /// </summary>
        public int TotalEdges { get; private set; }
        public int TotalBorderPoints { get; private set; }
        private Dictionary<int, SimpleCoords[]> _internalPointsZoomLevel;
        private Dictionary<int, SimpleCoords[]> _borderPointsZoomLevels;

        public Hotspot(SimpleCoords[] polygonPoints, int id)
        {
            Id = id;
            FixedPoints = polygonPoints
                .Select(point => new SimpleCoords {X = point.X, Y = point.Y}).ToArray();

            BorderPoints = polygonPoints
                .Select(point => new SimpleCoords {X = point.X, Y = point.Y}).ToArray();

            TotalBorderPoints = BorderPoints.Length;
            TotalEdges = BorderPoints.Length;
        }

        public void CalculateContainingPolygon()
        {
            _polygon = new Core.Helpers.Polygon(FixedPoints.Select(p=>new Core.Helpers.Point((decimal) p.X, (decimal) p.Y)));
        }
        /// <summary>
        /// Builds the polygon on first use from FixedPoints, so hits are tested against
        /// construction coordinates and ignore later scaling or zoom swaps.
        /// </summary>
        public bool PointWithin(float x, float y)
        {
            if (_polygon == null)
            {
                CalculateContainingPolygon();
            }

            if (_polygon.IsPointInside(Convert.ToDecimal(x), Convert.ToDecimal(y)))
            {
                return true;
            }

            return false;
        }

        public void SetFixedLocation(float scaleRatio, float parentWidth, float parentHeight, int maxZoomLevel, int currentTileLevelZoom)
        {
            // The divisor below is p + (1 - p) / 2, which is (1 + p) / 2. With Camera.Scale 3.5
            // and tile zoom 3, p is 0.5 and remainingSpace is 0.25. Each coordinate is divided by
            // 0.75, then multiplied by the parent size.
            var percentageCompleted = Camera.Scale - currentTileLevelZoom;
            var remainingSpace = 1 - percentageCompleted;
            remainingSpace = remainingSpace / 2;

            // Changes the SimpleCoords objects in place, so a second call scales them again. It
            // throws if InternalPoints was never assigned.
            for (int i = 0; i < InternalPoints.Count(); i++)
            {
                InternalPoints[i].X = (InternalPoints[i].X / (percentageCompleted + remainingSpace));
                InternalPoints[i].Y = (InternalPoints[i].Y / (percentageCompleted + remainingSpace));

                InternalPoints[i].X = InternalPoints[i].X * parentWidth ;
                InternalPoints[i].Y = InternalPoints[i].Y * parentHeight ;
            }

            for (var i = 0; i < BorderPoints.Count(); i++)
            {
                BorderPoints[i].X = (BorderPoints[i].X / (percentageCompleted + remainingSpace));
                BorderPoints[i].Y = (BorderPoints[i].Y / (percentageCompleted + remainingSpace));

                BorderPoints[i].X = BorderPoints[i].X * parentWidth;
                BorderPoints[i].Y = BorderPoints[i].Y * parentHeight;
            }

            CalculateZoomLevels(currentTileLevelZoom, maxZoomLevel);
        }

        /// <summary>
        /// Works on copies, so the halving and doubling below leave the current drawable arrays
        /// untouched.
        /// </summary>
        private void CalculateZoomLevels(int startingZoomLevel, int maxZoomlevel)
        {
            var internalCoords = InternalPoints
                .Select(point => new SimpleCoords { X = point.X, Y = point.Y }).ToArray();

            var borderCoords = BorderPoints
                .Select(point => new SimpleCoords { X = point.X, Y = point.Y }).ToArray();

            CalculateLowestZoomPosition(startingZoomLevel, internalCoords, borderCoords);
            AddAllZoomPositions(maxZoomlevel, internalCoords, borderCoords);
        }


        /// <summary>
        /// A copy is stored before each doubling, so level i holds twice level i - 1. Level i ends
        /// up as the scaled points times 2^(i - startingZoomLevel - 1). For starting level 3, level
        /// 0 holds 1/16 and level 3 holds 1/2.
        /// </summary>
        private void AddAllZoomPositions(int maxZoomlevel, SimpleCoords[] internalCoords, SimpleCoords[] borderCoords)
        {
            _internalPointsZoomLevel = new Dictionary<int, SimpleCoords[]>();
            _borderPointsZoomLevels = new Dictionary<int, SimpleCoords [] >();

            for (var i = 0; i <= maxZoomlevel; i++)
            {
                _internalPointsZoomLevel.Add(i, internalCoords.Select(p => new SimpleCoords { X = p.X, Y = p.Y }).ToArray());
                foreach (var i1 in internalCoords)
                {
                    i1.X *= 2;
                    i1.Y *= 2;
                }

                _borderPointsZoomLevels.Add(i, borderCoords.Select(p => new SimpleCoords { X = p.X, Y = p.Y }).ToArray());
                foreach (var simpleCoordse in borderCoords)
                {
                    simpleCoordse.X *= 2;
                    simpleCoordse.Y *= 2;
                }
            }
        }

        /// <summary>
        /// The loop includes 0, so it halves startingZoomLevel + 1 times; starting level 3 divides
        /// every coordinate by 16.
        /// </summary>
        private void CalculateLowestZoomPosition(int startingZoomLevel, SimpleCoords[] internalCoords, SimpleCoords[] borderCoords)
        {
            for (var i = startingZoomLevel; i >= 0; i--)
            {
                for (var j = 0; j < internalCoords.Length; j++)
                {
                    internalCoords[j].X /= 2;
                    internalCoords[j].Y /= 2;
                }

                for (var j = 0; j < borderCoords.Length; j++)
                {
                    borderCoords[j].X /= 2;
                    borderCoords[j].Y /= 2;
                }
            }
        }

        /// <summary>
        /// Assigns the cached arrays themselves, not copies, so later in-place edits change the
        /// stored level. It throws before SetFixedLocation has built the tables, or for a level
        /// outside 0 to maxZoomLevel.
        /// </summary>
        public void OnScale(int zoomLevel)
        {
            InternalPoints = _internalPointsZoomLevel[zoomLevel];
            BorderPoints = _borderPointsZoomLevels[zoomLevel];
        }
    }
}
