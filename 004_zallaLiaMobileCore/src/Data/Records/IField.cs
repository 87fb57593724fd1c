/*
 * Common shape of a record field value: its definition ID, state slots for integer, string,
 * boolean, date and URL, the selected option values and the field definition.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Data.Records
{
    public interface IField
    {
        int RecordFieldDefinitionID
        {
            get;
            set;
        }

        int? IntState
        {
            get;
            set;
        }

        string StringState
        {
            get;
            set;
        }

        bool BoolState
        {
            get;
            set;
        }

        System.DateTime? DateState
        {
            get;
            set;
        }

        string UrlState
        {
            get;
            set;
        }

        IEnumerable<RecordFieldOptionValue> OptionValues
        {
            get;
            set;
        }

        /// <summary>
        /// Only a getter is declared here, unlike the settable state slots above.
        /// </summary>
        RecordFieldDefinition FieldDefinition
        {
            get;
        }
    }
}
