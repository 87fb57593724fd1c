using Cirrious.CrossCore;

namespace zallaLia.Mobile.Core.Data.Records
{
	/// <summary>
	/// Links a child record, held in a record field, to the record whose list view is open.
	/// </summary>
	public class RecordAssiciationViewModel
	{
		public int RecordFieldAssociatedRecordID { get; set; }
		// The ChildRecordID is the RecordID that exists on the Record for the Record
		// with the List View open. The access to the record is through the Record's
		// RecordField with RecordFieldDefinitionID
		public int ChildRecordID { get; set; }
		// The ParentRecordID is the ID of the Record with the List View open.
		// If the Record with the List View open is a new Record the ParenRecordID
		// will be 0
		public int ParentRecordID { get; set; }
		public int RecordFieldDefinitionID { get; set; }
		public int RecordFrameID { get; set; }

		/// <summary>
		/// Loads the child record from the repository resolved through Mvx on every call.
		/// </summary>
		public Record GetChildRecord()
		{
			return Mvx.Resolve<IRepository<Record>>().Get(ChildRecordID);
		}
	}
}
