/*
 * Saves a markup for a record. It adds a downloaded, upload-pending view model to the record file,
 * writes the stream to disk and stores a matching MarkupFile row. It then refreshes the record
 * cache for the owning record.
 */
using System;
using System.IO;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Caching;
using zallaLia.Mobile.Core.Data;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;
using zallaLia.Mobile.Core.ViewModels.Forms;
using MarkupFile = zallaLia.Mobile.Core.Data.Records.MarkupFile;

namespace zallaLia.Mobile.Core.Attachment
{
	public class RecordMarkupSave : IMarkupSave
	{
		public void SaveMarkup(Stream data, string filename, RecordFileViewModel recordFile)
		{
			var fileViewModel = new MarkupFileViewModel
			{
				StorageKey = filename,
				RequireUpload = true,
				IsDownloaded = true,
				DateAdded = DateTime.UtcNow
			};

			recordFile.Markups.Add(fileViewModel);

			// The row uses the record file's ID and the same storage key as the view model, so
			// both point at the file written below.
			var markup = new MarkupFile
			{
				DateUploaded = DateTime.UtcNow,
				RecordFileID = recordFile.ID,
				StorageKey = filename,
				RequireUpload = true,
				IsDownloaded = true
			};

			fileViewModel.SaveMarkupToDisk(filename, data);
			fileViewModel.SaveMarkupFile(markup);

			// make sure cache is up to date so the new type appears in the cache on the next SearchRecords
			var cache = Cirrious.CrossCore.Mvx.Resolve<IRecordCache>();
			cache.ProcessRecords(new[] {recordFile.RecordID});
		}
	}
}
