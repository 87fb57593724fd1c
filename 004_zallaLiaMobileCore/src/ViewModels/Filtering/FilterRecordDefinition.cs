/*
 * Represents one record definition as a selectable filter choice, holding its ID, singular name
 * and a Selected flag that starts false. Equality and hashing use only RecordDefinitionID, so two
 * instances for definition 4 match even when one is selected and the other is not.
 */
using System.Collections.Generic;
using zallaLia.Mobile.Core.Data.Records;

namespace zallaLia.Mobile.Core.ViewModels.Filtering
{
    public class FilterRecordDefinition : IEqualityComparer<FilterRecordDefinition>, ISelectable
    {
        public static FilterRecordDefinition FromRecordDefinition(RecordDefinition definition)
        {
            return new FilterRecordDefinition
            {
                RecordDefinitionID = definition.ID,
                Name = definition.NameSingular
            };
        }

        public void SetSelected(bool selected)
        {
            Selected = selected;
        }


        public int RecordDefinitionID { get; set; }

        public string Name { get; set; }

        public bool Selected { get; private set; }


        public bool Equals(FilterRecordDefinition x, FilterRecordDefinition y)
        {
            return x.RecordDefinitionID == y.RecordDefinitionID;
        }

        public int GetHashCode(FilterRecordDefinition obj)
        {
            return obj.RecordDefinitionID.GetHashCode();
        }
    }
}
