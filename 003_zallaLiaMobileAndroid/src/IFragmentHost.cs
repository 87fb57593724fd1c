/*
 * Contract for a host that shows a view-model request and reports whether it did.
 */
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Android
{
    public interface IFragmentHost
    {
        bool Show(MvxViewModelRequest request);
    }
}
