using System;

namespace zallaLia.Mobile.Android
{
	/// <summary>
	/// Arguments of a side-menu drawer change (see ActionBarDrawerChangedEventHandler).
	/// </summary>
	public class ActionBarDrawerEventArgs : EventArgs
	{
	}
}
