/*
 * Attachment storage queries and updates. It marks files downloaded or not downloaded, lists and
 * counts a project's plans and signatures, deletes closed record files or a photo and lists a
 * project's files pending upload.
 */
using zallaLia.Mobile.Core.Data.Plans;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Network.ObjectStreaming;
using zallaLia.Mobile.Core.ViewModels.Forms;
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data
{
	public interface IAttachmentRepository
	{
		void MarkDownloadedInCurrentUserDatabase(IEnumerable<IFileAttachment> attachments);

		void MarkNotDownloadedInCurrentUserDatabase(IEnumerable<IFileAttachment> attachments);

		/// <summary>
		/// The AllUserDatabases variants apply the same marks beyond the current user database.
		/// </summary>
		void MarkDownloadedInAllUserDatabases(IEnumerable<IFileAttachment> attachments);

		void MarkNotDownloadedInAllUserDatabases(IEnumerable<IFileAttachment> attachments);

		IEnumerable<Plan> GetAllPlansForProject(int projectId);

		int CountPlansForProject(int projectId);

		IEnumerable<RecordFieldSignature> GetAllSignaturesForProject(int projectId);

		int CountSignaturesForProject(int projectId);

		void DeleteClosedRecordFiles();

		void DeletePhoto(RecordFileViewModel attachedPhoto);

		IEnumerable<RecordFile> GetPendingUploadFiles(int projectID);
	}
}
