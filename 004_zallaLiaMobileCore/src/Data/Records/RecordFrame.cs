/*
 * Stores one frame of a Record at position Order as a SQLite row, with a FrameType and a Revision
 * number. It has no SyncGuid or SyncID. Its plain, signature and hyperlink values are ignored
 * collections, not stored with the row.
 */
using System.Collections.Generic;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;

namespace zallaLia.Mobile.Core.Data.Records
{
	public class RecordFrame : IRecord
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed, ForeignKey(typeof(Record))]
        public int RecordID { get; set; }

        public int Order { get; set; }

		[Ignore]
		public IEnumerable<RecordFrameValue> Values { get; set; }

        [Ignore]
        public IEnumerable<RecordFrameSignatureValue> SignatureValues { get; set; }

		[Ignore]
		public IEnumerable<RecordFrameHyperlinkValue> HyperlinkValues { get; set; }

		public FrameType FrameType { get; set; }

		public int Revision { get; set; }
	}
}
