/*
 * Contract for an item placed from scale, parent size and zoom levels, then updated on zoom.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IFixedRelative
    {
        void SetFixedLocation(float scaleRatio, float parentWidth, float parentHeight, int maxZoomLevel, int currentTileLevelZoom);

        void OnScale(int zoomLevel);
    }
}
