/*
 * Three markup boldness levels, each pinned to an explicit integer value.
 */
namespace zallaLia.Mobile.Android.Enums
{
	public enum MarkupBoldnessLevel
	{
		Thin = 5,
		Medium = 12,
		Thick = 19
	}
}
