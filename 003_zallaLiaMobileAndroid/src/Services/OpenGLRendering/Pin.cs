/*
 * Draws one plan marker as a sprite whose width and height come from the owning PinManager.
 * SetFixedLocation converts the starting position into layer coordinates and then builds
 * ZoomLevels, a left/top pair for every zoom level. OnScale reads that table, so SetFixedLocation
 * has to run first. MoveBy shifts all four edges and rewrites the shared vertex buffer through
 * LoadVertex. Contains hit-tests a point against the view model's location.
 */
using System.Collections.Generic;
using Android.Opengl;
using zallaLia.Mobile.Android.Services.OpenGLRendering;
using zallaLia.Mobile.Core.ViewModels.Plans;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class Pin : Sprite, IFixedRelative
    {
        public PinViewModel ViewModel;

        public Dictionary<int, float[]> ZoomLevels { get; set; }
        /// <summary>
        /// Four corners as x,y pairs, in the order top-left, bottom-left, bottom-right, top-right,
        /// filled by ReDoComplex.
        /// </summary>
        public float[] ComplexPoints = new float[8]; 
        public int CurrentPinZoom;
        private readonly PinManager _pinManager;

        public Pin(PinViewModel viewModel, global::Android.Graphics.Bitmap bitmap, int initialZoom, PinManager pinManager, float xPosition = 0, float yPosition = 0)
           : base(bitmap, xPosition, yPosition, pinManager.PinWidth, pinManager.PinHeight)
        {
            ViewModel = viewModel;
            Visible = true;
            CurrentPinZoom = initialZoom;
            _pinManager = pinManager;
        }

        public Pin(PinViewModel viewModel, Java.Nio.FloatBuffer floatBuffer, global::Android.Graphics.Bitmap bitmap, int bitmapid, PinManager pinManager, float xPosition = 0, float yPosition = 0)
            : base(bitmap, bitmapid, floatBuffer, xPosition, yPosition, pinManager.PinWidth, pinManager.PinHeight)
        {
            ViewModel = viewModel;
            _pinManager = pinManager;
            Visible = true;
        }


        /// <summary>
        /// This hides the base member with new rather than overriding it, so only calls made
        /// through a Pin-typed reference reach it.
        /// </summary>
        public new void ReDoComplex(float leftOffset, float rightOffset, float topOffset, float height)
        {
            
            ComplexPoints[0] = Left + leftOffset;
            ComplexPoints[1] = Top - topOffset;
            ComplexPoints[2] = Left + leftOffset;
            ComplexPoints[3] = Bottom - height;
            ComplexPoints[4] = Right + rightOffset;
            ComplexPoints[5] = Bottom - height;
            ComplexPoints[6] = Right + rightOffset;
            ComplexPoints[7] = Top - topOffset;
        }

        /// <summary>
        /// ZoomLevels must hold zoomLevel, or the lookup throws; that means SetFixedLocation has
        /// run and zoomLevel lies between 0 and its maxZoomLevel. Right and Bottom are rebuilt from
        /// the pin size, so the pin keeps its size at every level.
        /// </summary>
        public void OnScale(int zoomLevel)
        {
            Left = ZoomLevels[zoomLevel][0];
            Top = ZoomLevels[zoomLevel][1];
            Bottom = Top + _pinManager.PinHeight;
            Right = Left + _pinManager.PinWidth;
            CurrentPinZoom = zoomLevel;
        }

        public new void SetFixedLocation(float scaleRatio, float parentWidth, float parentHeight, int maxZoomLevel, int currentTileLevelZoom)
        {
            // The divisor newScale + fillScale works out to (1 + newScale) / 2. With Camera.Scale
            // 2.5 at tile level 2, newScale is 0.5 and the divisor is 0.75, so a Left of 0.3
            // becomes 0.4 before it is multiplied by half the parent width.
            float newScale = Camera.Scale - currentTileLevelZoom;
            float fillScale = 1 - newScale;
            fillScale = fillScale / 2f;
            Left = Left / (newScale + fillScale);
            Top = Top / (newScale + fillScale);
            Left = (Left * parentWidth) / 2f;
            Top = (Top * parentHeight) / 2f;
            Right = Left + _pinManager.PinWidth;
            Bottom = Top + _pinManager.PinHeight;

            CalculateZoomLevels(currentTileLevelZoom, maxZoomLevel);
        }

        /// <summary>
        /// Halves the position once per level down to level 0, then doubles it once per level up to
        /// maxZoomlevel. A Left of 80 at starting level 2 gives 20, 40, 80 and 160 for levels 0 to
        /// 3. Each call replaces the whole table.
        /// </summary>
        private void CalculateZoomLevels(int startingZoomLevel, int maxZoomlevel)
        {
            float pinLeft = Left;
            float pinTop = Top;

            for (int i = startingZoomLevel; i > 0; i--)
            {
                pinLeft = pinLeft / 2f;
                pinTop = pinTop / 2f;
            }

            ZoomLevels = new Dictionary<int, float[]>();

            for (int i = 0; i <= maxZoomlevel; i++)
            {
                ZoomLevels.Add(i, new[] { pinLeft, pinTop });
                pinLeft = pinLeft * 2;
                pinTop = pinTop * 2;
            }
        }

        /// <summary>
        /// Yields this pin at most once. The x window is centred on XLocation and reaches half a
        /// pin width, divided by planWidth, to each side. The y window runs from YLocation down one
        /// pin height divided by planHeight.
        /// </summary>
        public IEnumerable<Pin> Contains(float x, float y, float planWidth, float planHeight)
        {
            if (x >= ViewModel.XLocation - (_pinManager.PinWidth / 2f / planWidth) && x <= ViewModel.XLocation + (_pinManager.PinWidth / 2f / planWidth) &&
                y >= ViewModel.YLocation && y <= ViewModel.YLocation + (_pinManager.PinHeight / planHeight))
            {
                yield return this;
            }
        }

        /// <summary>
        /// A view model flagged hidden turns the pin off whatever the scale. A pin with no view
        /// model uses only the base rule.
        /// </summary>
        public override void SetVisible(float scaleRatio)
        {
            if (ViewModel != null && !ViewModel.Visible)
            {
                Visible = false;
                return;
            }
            base.SetVisible(scaleRatio);
        }

        public void MoveBy(float x, float y)
        {
            
            Left += x;
            Top += y;
            Bottom += y;
            Right += x;
            
            LoadVertex();
        }

        /// <summary>
        /// Zoom depth above 1 is compressed. With Camera.Scale 3.5 and CurrentPinZoom 1,
        /// currentZoom 2.5 becomes 1 + 1.5 / 5.5, about 1.27, and topOffset is Height / 3.5.
        /// </summary>
        protected void LoadVertex()
        {
            var currentZoom = Camera.Scale - CurrentPinZoom;
            var roundLevel = (int) Camera.Scale - CurrentPinZoom;
            currentZoom = currentZoom > 1 ? 1 + ((currentZoom - 1)/(Camera.Scale + roundLevel)) : currentZoom;
            var leftOffset = (-(Width/2f)) + ((Width/4f)*currentZoom);
            var rightOffset = (-(Width / 2f)) - ((Width / 4f) * currentZoom);
            var topOffset = Height*1f/(Camera.Scale - CurrentPinZoom + 1);

            var pinArray = new[]{
               Left + leftOffset, Top - topOffset,
               Left + leftOffset, Bottom - Height,
               Right + rightOffset, Bottom - Height,
               Right + rightOffset, Top - topOffset,
            };

            // The buffer is rewound before Put so the eight floats overwrite it from the start
            // rather than following earlier data. It is rewound again afterwards so the reader
            // starts at the first vertex.
            FloatBuffer.Position(0);
            VertexBuffer = FloatBuffer;
            VertexBuffer.Put(pinArray);
            VertexBuffer.Position(0);
        }
    }
}
