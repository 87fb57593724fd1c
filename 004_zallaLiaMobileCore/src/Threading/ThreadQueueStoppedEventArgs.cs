/*
 * Carries the queue whose run loop has ended, for Stopped handlers.
 */
using System;

namespace zallaLia.Mobile.Core.Threading
{
	public class ThreadQueueStoppedEventArgs : EventArgs
	{
		public IThreadQueue ThreadQeueue { get; private set; }
		public ThreadQueueStoppedEventArgs(IThreadQueue threadQeueue)
		{
			ThreadQeueue = threadQeueue;
		}
	}
}
