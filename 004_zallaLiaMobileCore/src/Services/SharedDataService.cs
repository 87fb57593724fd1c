/*
 * Holds one flag recording whether navigation came from an associated view; the property and both
 * methods read and write the same value.
 */
namespace zallaLia.Mobile.Core.Services
{
    public class SharedDataService : ISharedDataService
    {
        public bool IsFromAssociatedView { get; set; }

        public bool GetIsFromAssociatedView()
        {
            return IsFromAssociatedView;
        }

        public void SetIsFromAssociatedView(bool isFromAssociatedView)
        {
            IsFromAssociatedView = isFromAssociatedView;
        }
    }
}
