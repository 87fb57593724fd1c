/*
 * Declares a menu item with a single read-write title string.
 */
namespace zallaLia.Mobile.Core.ViewModels.MenuActions
{
    public interface IMenuItem
    {
        string Title { get; set; }
    }
}
