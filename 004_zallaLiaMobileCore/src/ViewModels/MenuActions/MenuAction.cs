/*
 * Menu entries that share a Title. MenuAction runs its stored delegate, and MenuLabel holds text
 * only.
 */
namespace zallaLia.Mobile.Core.ViewModels.MenuActions
{
    public interface IMenuItem
    {
        string Title { get; set; }
    }

    public class MenuAction : IMenuItem
    {
        public delegate void Internal();

        public Internal Action;

        public string Title { get; set; }

        public void ExecuteAction()
        {
            // Action must be assigned first.
            Action();
        }
    }

    public class MenuLabel : IMenuItem
    {
        public string Title { get; set; }
    }
}
