/*
 * Pairs a field definition ID and a string value with a count.
 */
namespace zallaLia.Mobile.Core.Caching
{
    public class FieldSearchData
    {
        public int RecordFieldDefinitionID { get; set; }
        public string StringState { get; set; }
        public int Count { get; set; }
    }
}
