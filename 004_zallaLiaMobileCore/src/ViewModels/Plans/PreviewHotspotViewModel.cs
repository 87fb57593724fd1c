/*
 * Backs a hotspot preview list item carrying its ID, plan and path points; tapping it opens the
 * plan view for PlanID.
 */
namespace zallaLia.Mobile.Core.ViewModels.Plans
{
	using Cirrious.MvvmCross.ViewModels;
	using System.Collections.Generic;
	using System.Windows.Input;

	public class PreviewHotspotViewModel : ViewModel
	{
		public int ID { get; set; }
		public int PlanID { get; set; }
		public List<PlanHotspotPathPointViewModel> Points { get; set; }

		public ICommand ListItemTappedCommand {
			// Each read builds a fresh command.
			get { return new MvxCommand(goto_view); }
		}

		void goto_view()
		{
			ShowViewModel<PlanViewModel>(new Dictionary<string, string>()
			{
					{ViewModelLocator.ObjectID, PlanID.ToString()}
			});
		}
	}
}
