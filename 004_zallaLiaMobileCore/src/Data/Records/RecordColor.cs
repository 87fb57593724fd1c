/*
 * Record colours start at 1, so the value zero matches no member.
 */
namespace zallaLia.Mobile.Core.Data.Records
{
	public enum RecordColor
	{
		pink = 1,
		red = 2,
		orange = 3,
		green = 4,
		grass = 5,
		blue = 6,
		violet = 7,
		purple = 8,
		bluegradient = 9,
		black = 10
	}
}
