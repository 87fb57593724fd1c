/*
 * Loads the progress schedule rows once, sorted by Name, and records how many there are. Both
 * properties are get-only, so Count stays as it was at construction.
 */
using Cirrious.MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.Plugins.WebBrowser;
using zallaLia.Mobile.Core.Services;

namespace zallaLia.Mobile.Core.ViewModels.ProgressSchedules
{
    public class ProgressScheduleListViewModel : MvxViewModel
    {
        public ProgressScheduleListViewModel(IProgressScheduleService progressScheduleViewService)
        {
            // OrderBy on strings uses the default string comparer, so the order follows the
            // current culture.
            ProgressSchedules = progressScheduleViewService.Get().OrderBy(pslivm => pslivm.Name).ToList();

            Count = ProgressSchedules.Count;
        }

        public List<ProgressScheduleListItemViewModel> ProgressSchedules { get; }
        public int Count { get; }
	}
}
