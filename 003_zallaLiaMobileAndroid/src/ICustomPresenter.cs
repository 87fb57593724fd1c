/*
 * Contract for a presenter that links view-model types to fragment hosts and to view-model
 * requests.
 */
using Cirrious.MvvmCross.ViewModels;

namespace zallaLia.Mobile.Android
{
    public interface ICustomPresenter
    {
        void Register(System.Type viewModelType, IFragmentHost host);

        void RegisterRequests(System.Type viewModelType, IMvxViewModel request);
    }
}
