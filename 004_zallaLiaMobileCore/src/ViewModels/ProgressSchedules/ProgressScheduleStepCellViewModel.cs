/*
 * One step cell: the step record's ID, a completion colour and status, planned and actual start
 * and finish dates held as text, and its Order position.
 */
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleStepCellViewModel : ViewModel
    {
        public int StepRecordId { get; set; }
        public Colour CompletionColour { get; set; }
        public string CompletionStatus { get; set; }
        public string PlannedStartDate { get; set; }
        public string PlannedFinishDate { get; set; }
        public string ActualStartDate { get; set; }
        public string ActualFinishDate { get; set; }
        public int Order { get; set; }
    }
}
