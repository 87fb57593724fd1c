/*
 * Declares a callback delegate that receives the chosen record filter.
 */
using zallaLia.Mobile.Core.Data;

namespace zallaLia.Mobile.Core.ViewModels
{
	public delegate void FilterChosen(RecordFilter filter);
}
