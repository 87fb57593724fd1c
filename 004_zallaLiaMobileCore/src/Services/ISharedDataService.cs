/*
 * Declares a getter and setter pair for one shared boolean flag.
 */
using zallaLia.Mobile.Core.ViewModels.Filtering;

namespace zallaLia.Mobile.Core.Services
{
    public interface ISharedDataService
    {
        bool GetIsFromAssociatedView();
        void SetIsFromAssociatedView(bool isFromAssociatedView);
    }
}
