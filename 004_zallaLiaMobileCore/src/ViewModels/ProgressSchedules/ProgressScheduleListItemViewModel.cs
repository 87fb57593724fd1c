/*
 * One progress schedule row. It offers GoToProgressSchedule, which opens the schedule by ObjectID,
 * and a tap command that runs whatever action the owner sets.
 */
using Cirrious.MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleListItemViewModel : ViewModel
    {
        public ProgressScheduleListItemViewModel()
        {
            // The lambda reads ObjectID when it is invoked, so setting ObjectID after construction
            // still works.
            GoToProgressSchedule = () => ShowViewModel<ProgressScheduleViewModel>(new Dictionary<string, string>() {{ ViewModelLocator.ObjectID, ObjectID.ToString() }});
        }

        public int ObjectID { get; set; }
        public string Name { get; set; }
        public Action GoToProgressSchedule { get; }

        public Action OnListItemTapped { get; set; }
        /// <summary>
        /// Builds a new command on each read, wrapping the OnListItemTapped value current at that
        /// moment.
        /// </summary>
        public ICommand ListItemTappedCommand => new MvxCommand(OnListItemTapped);
	}
}
