/*
 * Stores one signature value of a RecordFrame as a SQLite row, with its Value, StorageKey and
 * SignatureUser, optionally tied to a WorkflowFormField.
 */
using System;
using SQLite;
using zallaLia.Mobile.Core.Data.Local;
using zallaLia.Mobile.Core.Data.Workflows;

namespace zallaLia.Mobile.Core.Data.Records
{
	public class RecordFrameSignatureValue : IRecord
	{
		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }

		[Indexed, ForeignKey(typeof(WorkflowFormField), RequiresAccessor = false)]
		public int? FormFieldID { get; set; }

		[Indexed, ForeignKey(typeof(RecordFrame))]
		public int RecordFrameID { get; set; }

		[Ignore]
		public WorkflowFormField WorkflowFormField
		{
			get { return LazyLoader.Getter<RecordFrameSignatureValue, WorkflowFormField>(this, model => model.FormFieldID); }
		}

		[Ignore]
		public string Key
		{
			get
			{
				// Key comes only from the form field's FieldName. With FormFieldID null there is
				// no fallback, and the getter throws InvalidOperationException.
				if(FormFieldID.HasValue)
				{
					return WorkflowFormField.FieldName;
				}

				throw new InvalidOperationException("Couldn't determine value key!");
			}
		}

		public string Value { get; set; }

		public string StorageKey { get; set; }
		public string SignatureUser { get; set; }

	}
}
