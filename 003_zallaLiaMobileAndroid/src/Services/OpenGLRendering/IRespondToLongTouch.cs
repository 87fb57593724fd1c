/*
 * Contract for handling a long press at an x and y position.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IRespondToLongTouch
    {
        void LongPressEvent(float xPosition, float yPosition);
    }
}
