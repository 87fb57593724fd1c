/*
 * Backs one plan link in a list; tapping it opens the plan view for the linked plan.
 */
namespace zallaLia.Mobile.Core.ViewModels.Plans
{
	using Cirrious.MvvmCross.ViewModels;
	using Data.Plans;
	using System.Collections.Generic;
	using System.Windows.Input;

	public class PlanLinkViewModel : ViewModel
	{
		public PlanLink PlanLink { get; set; }

		public ICommand ListItemTappedCommand {
			get { return new MvxCommand(goto_view); }
		}

		void goto_view()
		{
			// PlanLink must be set before a tap, or this throws.
			ShowViewModel<PlanViewModel>(new Dictionary<string, string>()
			{
				{ViewModelLocator.ObjectID, this.PlanLink.PlanID.ToString()}
			});
		}
	}
}
