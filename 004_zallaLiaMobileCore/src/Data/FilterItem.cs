/*
 * Value-type bundle of four integer IDs: object, option group, option group type, field
 * definition.
 */
namespace zallaLia.Mobile.Core.Data
{
    public struct FilterItem
    {
        public int ObjectID { get; set; }
        public int OptionGroupID { get; set; }
        public int OptionGroupTypeID { get; set; }
        public int FieldDefinitionID { get; set; }
    }
}
