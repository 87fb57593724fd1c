/*
 * Plain view model pairing a choice ID with a record field definition, held both as its ID and as
 * the object.
 */
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Core
{
    public class ChoiceFieldDefinitionViewModel : ViewModel
    {
        public int ChoiceID { get; set; }

        public int RecordFieldDefinitionID { get; set; }

        public RecordFieldDefinition RecordFieldDefinition { get; set; }
    }
}
