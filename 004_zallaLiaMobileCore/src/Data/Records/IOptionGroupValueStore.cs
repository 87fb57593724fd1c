/*
 * Holds an object's optional option group value ID, the value and its string form.
 */
namespace zallaLia.Mobile.Core.Data.Records
{
	public interface IOptionGroupValueStore
	{
		int? OptionGroupValueID { get; set; }

		OptionGroupValue OptionGroupValue { get; }

		string StringRepresentation { get; }

		int ObjectID { get; set; }
	}
}
