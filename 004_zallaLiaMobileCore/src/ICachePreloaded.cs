/*
 * Registers preloaded view model instances and looks one up by type.
 */
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Core
{
    public interface ICachePreloaded
    {
        void RegisterPreloadedItem(IMvxViewModel instance);

        IMvxViewModel TryGetInstance(System.Type ofType);
    }
}
