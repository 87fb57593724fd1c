/*
 * Immutable value recording one record field definition merged into a filter field, together with
 * the ID and singular name of its record definition; the name feeds display labels and the IDs
 * match selected definitions and stored filter values.
 */
namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public struct LinkedRecordDefinitionField
    {
        private readonly string _recordDefinitionName;
        private readonly int _recordDefinitionID;
        private readonly int _recordFieldDefinitionID;

        public string RecordDefinitionName => _recordDefinitionName;

        public int RecordDefinitionID => _recordDefinitionID;

        public int RecordFieldDefinitionID => _recordFieldDefinitionID;

        public LinkedRecordDefinitionField(string recordDefinitionName, int recordDefinitionID, int recordFieldDefinitionID)
        {
            _recordDefinitionName = recordDefinitionName;
            _recordDefinitionID = recordDefinitionID;
            _recordFieldDefinitionID = recordFieldDefinitionID;
        }
    }
}
