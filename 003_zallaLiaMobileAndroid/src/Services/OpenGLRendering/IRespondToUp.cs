/*
 * Contract for handling a touch-up event at an x and y position.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IRespondToUp
    {
        void TouchEventUp(float xPosition, float yPosition);
    }
}
