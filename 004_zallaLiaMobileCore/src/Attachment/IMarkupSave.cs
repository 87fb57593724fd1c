/*
 * Contract for writing a markup stream and attaching it to a record file.
 */
using System.IO;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Core.Attachment
{
	public interface IMarkupSave
	{
		void SaveMarkup(Stream data, string filename, RecordFileViewModel recordFile);
	}
}
