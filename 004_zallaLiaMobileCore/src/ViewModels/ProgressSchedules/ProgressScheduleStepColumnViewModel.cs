/*
 * Describes a step column: its heading, the task completion type it tracks, and its Order
 * position.
 */
using zallaLia.Mobile.Core.Data.Tasks;

namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleStepColumnViewModel : ViewModel
    {
        public string Name { get; set; }
        public TaskCompletionType TaskCompletionType { get; set; }
        public int Order { get; set; }
    }
}
