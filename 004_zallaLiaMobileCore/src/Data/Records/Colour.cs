namespace zallaLia.Mobile.Core.Data.Records
{
	/// <summary>
	/// Zero, None, means no colour. The rest are stored as their integer values.
	/// </summary>
	public enum Colour : int
	{
		None,	// there is yet to be an option in the API for Colour.None  until then, zero represents no colour.
		Green,
		Grass,
		Orange,
		Pink,
		Purple,
		Blue,
		Grey,
		Black,
		Yellow
	}

}
