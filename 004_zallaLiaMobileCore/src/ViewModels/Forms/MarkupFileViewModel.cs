using System;
using System.IO;
using zallaLia.Mobile.Core.Attachment;
using zallaLia.Mobile.Core.Data;
using Cirrious.MvvmCross.ViewModels;
using zallaLia.Mobile.Core.Data.Records;
using Cirrious.CrossCore;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
	/// <summary>
	/// Links a markup to its record file and persists it. Both methods resolve their dependencies
	/// through the container on each call.
	/// </summary>
	public class MarkupFileViewModel
    {
	    /// <summary>
	    /// Id of the item in the database
	    /// </summary>
	    public int ID { get; set; }

        /// <summary>
        /// The key that points to the physical file.
        /// </summary>
        public string StorageKey { get; set; }

        public bool RequireUpload { get; set; }

        public int RecordFileID { get; set; }

        public DateTime DateAdded { get; set; }

        public bool IsDownloaded { get; set; }


        /// <summary>
        /// Persists only the record passed in, not this view model's own properties.
        /// </summary>
        public void SaveMarkupFile(MarkupFile markupfile)
        {
            var markupFileRepository = Mvx.Resolve<IRepository<MarkupFile>>();

            markupFileRepository.Save(markupfile);
        }

        /// <summary>
        /// Saves the markup stream as an attachment under the given file name.
        /// </summary>
        /// <param name="fileName">File name.</param>
        /// <param name="markupStream">Markup data.</param>
        public void SaveMarkupToDisk(string fileName, Stream markupStream)
        {
            var markupStorage = Mvx.Resolve<IFileAttachmentSave>();
            // Note the argument order: stream first, then file name.
            markupStorage.SaveAttachment(markupStream, fileName);
        }
	}
}
