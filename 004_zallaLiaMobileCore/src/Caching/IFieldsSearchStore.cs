/*
 * Contract for per-field suggested values: build them, merge one record's values, then read them
 * by field definition.
 */
using System.Collections.Generic;

namespace zallaLia.Mobile.Core.Caching
{
    public interface IFieldsSearchStore
    {
        void Build();

        void AddFieldSearchDataFromFramesInRecord(int recordId);

        IEnumerable<FieldSearchData> GetFieldSearchDataForDefinition(int recordFieldDefinitionId);
    }
}
