/*
 * A mutable float X, Y pair, shared by reference and scaled in place.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public class SimpleCoords
    {
        public float X;
        public float Y;
    }
}
