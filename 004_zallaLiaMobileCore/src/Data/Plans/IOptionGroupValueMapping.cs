/*
 * Exposes an option group value together with its ID.
 */
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Plans
{
	public interface IOptionGroupValueMapping
	{
		OptionGroupValue OptionGroupValue { get; }
		int OptionGroupValueID { get; }
	}
}
