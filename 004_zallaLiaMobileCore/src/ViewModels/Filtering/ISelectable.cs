/*
 * Declares a selectable item whose Selected flag is read-only and changed through SetSelected.
 */
namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public interface ISelectable
    {
        bool Selected { get; }

        void SetSelected(bool isSelected);
    }
}
