/*
 * Progress snapshot for an extraction: bytes handled so far, the expected total and a message; the
 * constructor's bytesProcessed becomes BytesRead.
 */
using System;

namespace zallaLia.Mobile.Core.Utilities
{
	public class ExtractProgressEventArgs : EventArgs
	{
		public string ProgressText { get; private set; }
		public long BytesRead { get; private set; }
		public long BytesTotal { get; private set; }

		public ExtractProgressEventArgs (long bytesProcessed, long bytesTotal, string progressText)
		{
			BytesRead = bytesProcessed;
			BytesTotal = bytesTotal;
			ProgressText = progressText;
		}
	}
}
