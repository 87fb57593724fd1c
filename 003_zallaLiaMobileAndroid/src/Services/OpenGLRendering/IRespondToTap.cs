/*
 * Contract for handling the up event of a tap at a position.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IRespondToTap
    {
        void TapEventUp(float xPosition, float yPosition);
    }
}
