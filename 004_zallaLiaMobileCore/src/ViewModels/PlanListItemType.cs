/*
 * Distinguishes plan list entries that are groups from those that are plans.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
	public enum PlanListItemType
	{
		Group,
		Plan
	}
}
