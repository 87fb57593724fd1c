/*
 * Contract for handling fling velocities on both axes, together with a PlanSurfaceView.
 */
using zallaLia.Mobile.Android.Views._Utilities;

namespace zallaLia.Mobile.Android.Services.OpenGLRendering
{
    public interface IFlingable
    {
        void OnFling(float xVelocity, float yVelocity, PlanSurfaceView planSurfaceView);
    }
}
