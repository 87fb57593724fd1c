/*
 * Declares signed rotation steps and the contract for saving an attachment stream.
 */
using System.IO;

namespace zallaLia.Mobile.Core.Attachment
{
	public enum AttachmentRotationDirection
	{
		Left = -1,
		Right = 1
	}

    public interface IFileAttachmentSave
    {
        void SaveAttachment(Stream data, string filename);
    }
}
