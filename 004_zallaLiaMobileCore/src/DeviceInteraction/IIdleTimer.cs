/*
 * Lets shared code switch the device idle timer on and off through Enable and Disable.
 */
namespace zallaLia.Mobile.Core.DeviceInteraction
{
    public interface IIdleTimer
    {
        void Enable();
        void Disable();
    }
}
