/*
 * Chooses between a plain record list and an overdue view.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
	public enum RecordListDisplayType
	{
		ListView,
		OverdueView
	}
}
