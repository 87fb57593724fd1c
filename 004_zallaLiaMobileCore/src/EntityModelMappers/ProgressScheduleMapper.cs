/*
 * Maps a progress schedule view to the list-item view model used to display it.
 */
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.ProgressScheduleViews;
using zallaLia.Mobile.Core.ViewModels.ProgressSchedules;

namespace zallaLia.Mobile.Core.EntityModelMappers
{
    public static class ProgressScheduleMapper
    {
        /// <summary>
        /// Copies ID into ObjectID and Name into Name; no other members are set here.
        /// </summary>
        public static ProgressScheduleListItemViewModel ToListItemViewModel(this ProgressScheduleView progressScheduleView)
            => new ProgressScheduleListItemViewModel
            {
                ObjectID = progressScheduleView.ID,
                Name = progressScheduleView.Name
            };
    }
}
