/*
 * Wraps a markup stream in an upload-pending view model, writes it to disk under the filename and
 * appends it to the record file's markups.
 */
using System;
using System.IO;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Attachment
{
	public class FormMarkupSave : IMarkupSave
	{
		public void SaveMarkup(Stream data, string filename, RecordFileViewModel recordFile)
		{
			var fileViewModel = new MarkupFileViewModel
			{
				StorageKey = filename,
				RequireUpload = true,
				DateAdded = DateTime.UtcNow
			};
			fileViewModel.SaveMarkupToDisk(filename, data);
			recordFile.Markups.Add(fileViewModel);
		}
	}
}
