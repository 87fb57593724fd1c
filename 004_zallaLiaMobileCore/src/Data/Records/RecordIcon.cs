/*
 * Record icon identifiers numbered explicitly from 1 to 17, so reordering the members does not
 * change their values.
 */
namespace zallaLia.Mobile.Core.Data.Records
{
	public enum RecordIcon
	{
		ico_Snag = 1,
		ico_Permit = 2,
		ico_TechQuery = 3,
		ico_VoidClosure = 4,
		ico_Observation = 5,
		ico_Risk = 6,
		ico_Fire = 7,
		ico_Damage = 8,
		ico_Hammer = 9,
		ico_Wrench = 10,
		ico_PaintBrush = 11,
		ico_WaterWork = 12,
		ico_Electrical = 13,
		ico_Star = 14,
		ico_Cross = 15,
		ico_Triangle = 16,
		ico_Square = 17
	}
}
