/*
 * A drawable that can also be shifted by an x and y offset.
 */
namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IMoveableDrawable : IDrawable
    {
        void MoveBy(float x, float y);
    }
}
