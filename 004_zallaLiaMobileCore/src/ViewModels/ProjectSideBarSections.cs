/*
 * Lists project sidebar entries, with Unknown at 0 as the default value.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
	public enum ProjectSideBarSections
	{
		Unknown,
		Dashboards,
		Records,
		ProgressSchedules,
		Plans,
		GoOffline,
		SwitchUser,
		Empty,
        Calendars,
        QrCode,
        ProjectResync,
        ProjectList
	}
}
