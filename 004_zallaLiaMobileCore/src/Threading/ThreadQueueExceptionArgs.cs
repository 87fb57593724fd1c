using System;

namespace zallaLia.Mobile.Core.Threading
{
	/// <summary>
	/// Thrown when an exception is thrown from a thread queue
	/// </summary>
	public class ThreadQueueExceptionArgs : EventArgs
	{
		/// <summary>
		/// The exception that was thrown
		/// </summary>
		public Exception Exception { get; private set; }

		/// <summary>
		/// The thread queue that the exception was thrown from
		/// </summary>
		public IThreadQueue ThreadQueue { get; private set; }

		/// <summary>
		/// Internal, so only this assembly creates these arguments.
		/// </summary>
		internal ThreadQueueExceptionArgs (Exception exception, IThreadQueue threadQueue)
		{
			ThreadQueue = threadQueue;
			Exception = exception;
		}
	}
}
