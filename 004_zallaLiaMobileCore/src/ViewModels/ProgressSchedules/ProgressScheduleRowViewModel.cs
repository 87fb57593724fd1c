/*
 * One schedule row: the ID of its record, then its informational cells and its step cells.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleRowViewModel : ViewModel
    {
        public int RowRecordId { get; set; }
        public List<ProgressScheduleInfoCellViewModel> InfoCells { get; set; }
        public List<ProgressScheduleStepCellViewModel> StepCells { get; set; } 
    }
}
