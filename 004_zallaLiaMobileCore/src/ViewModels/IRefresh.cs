/*
 * Declares one method that asks an implementer to refresh its data.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
    public interface IRefresh
    {
        void RefreshData();
    }
}
