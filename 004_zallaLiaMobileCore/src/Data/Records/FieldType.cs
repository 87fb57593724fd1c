namespace zallaLia.Mobile.Core.Data.Records
{
	/// <summary>
	///   Describes the object that the RecordFieldDefinition is. e.g. Date or Option
	/// </summary>
	public enum FieldType
	{
		/// <summary>
		/// Stored as an integer, so String is 0, the value that the suggestion queries filter on.
		/// </summary>
		String,
		Integer,
		Boolean,
		Date,
		Time,
		DateTime,
		Option,
		Signature,
		Hyperlink
	}
}
