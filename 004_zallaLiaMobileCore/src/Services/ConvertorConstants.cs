/*
 * Provides tick constants, a SQL expression text converting RecordField.DateState ticks to
 * Unix-epoch seconds, and a small mutable int holder.
 */
namespace zallaLia.Mobile.Core.Services
{
    internal static class ServiceConstants
    {
        internal const long NumberOfTicksFromDateTimeMinTo1970 = 621355968000000000;
        internal const int NumberOfTicksPerSecond = 10000000;
        internal static readonly string RecordFieldSecondsFrom1970Epoch = $"((RecordField.DateState - {NumberOfTicksFromDateTimeMinTo1970})/{NumberOfTicksPerSecond})";
    }
    
    internal class SqlintWrapper
    {
        public int Value { get; set; }
    }
}
