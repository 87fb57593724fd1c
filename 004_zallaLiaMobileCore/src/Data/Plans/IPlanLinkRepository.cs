/*
 * Plan link repository that can also delete placeholder links, one at a time or by IDs.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Plans
{
	public interface IPlanLinkRepository : IRepository<PlanLink>
	{
		void DeletePlaceholder(PlanLink link);

		void DeletePlaceholders(IEnumerable<int> ids);
	}
}
