/*
 * Contract for handling a scroll by x and y distances.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IScrollable
    {
        void OnScroll(float xDistance, float yDistance);
    }
}
