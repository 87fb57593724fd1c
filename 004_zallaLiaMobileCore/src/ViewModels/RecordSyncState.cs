/*
 * Lists a record's sync states, from Normal at 0 to AccessDenied.
 */
namespace zallaLia.Mobile.Core.ViewModels
{
	public enum RecordSyncState
	{
		Normal,
		PendingChanges,
		EndOfWorkflow,
		AccessDenied
	}
}
