/*
 * Contract for a scale operation that takes an x and y location.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IScaleable
    {
        void Scale(float xLocation, float yLocation);
    }
}
