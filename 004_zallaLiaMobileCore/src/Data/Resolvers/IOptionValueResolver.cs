/*
 * Declares a contract that maps a record field's stored option value to its matching
 * OptionGroupValue.
 */
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.Data.Resolvers
{
    public interface IOptionValueResolver
    {
        OptionGroupValue GetValue(RecordFieldOptionValue value);
    }
}
