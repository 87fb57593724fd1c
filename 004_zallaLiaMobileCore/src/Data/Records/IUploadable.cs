/*
 * An attachment with a settable flag for whether it still needs uploading.
 */
using zallaLia.Mobile.Core.Network.ObjectStreaming;

namespace zallaLia.Mobile.Core.Data.Records
{
	public interface IUploadable : IFileAttachment
	{
		bool RequireUpload { get; set; }
	}
}
