/*
 * Delegate signature for action bar drawer change events, taking a sender and
 * ActionBarDrawerEventArgs.
 */
namespace zallaLia.Mobile.Android
{
	public delegate void ActionBarDrawerChangedEventHandler (object s, ActionBarDrawerEventArgs e);
}
