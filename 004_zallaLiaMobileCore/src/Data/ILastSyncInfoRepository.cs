/*
 * Reads and saves the LastSyncInfo; Get takes no key.
 */
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data
{
	public interface ILastSyncInfoRepository
	{
		LastSyncInfo Get();

		void Save(LastSyncInfo lastSyncInfo);
	}
}
