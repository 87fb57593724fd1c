/*
 * Links an option group to the form field whose selection it edits. RefreshData loads the group's
 * name and values and marks each value selected if the field already holds its ObjectID. Save
 * writes the selected values back into the field's OptionValues. RefreshData must run before Save
 * so that Values is filled.
 */
using System.Collections.Generic;
using System.Linq;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.Helpers;

namespace zallaLia.Mobile.Core.ViewModels.Forms
{
    public class OptionGroupViewModel : ViewModel, IRefresh
    {
        public int ID { get; set; }

        public OptionGroup OptionGroup { get; set; }

        public string Name { get; set; }

        public List<OptionGroupValueViewModel> Values { get; set; }

        public FormFieldViewModel Field { get; set; }

        public void RefreshData()
        {
            Name = OptionGroup.Name;
            Values = new List<OptionGroupValueViewModel>(OptionGroup.ViewModelValues);

            var selectedObjectIds = Field.OptionValues.Select(value => value.ObjectID).ToArray();

            Values.ForEach(value =>
            {
                value.Selected = selectedObjectIds.Contains(value.ObjectID);
            });
        }

        public void Save()
        {
            Field.OptionValues.Clear();

            Field.OptionValues.AddRange(Values.Where(item => item.Selected));
        }

        /// <summary>
        /// Two groups match when both ID and OptionGroupTypeID are equal.
        /// </summary>
        public static bool CollectionContainsGroup(IEnumerable<OptionGroupViewModel> collection, OptionGroupViewModel itemToAdd)
        {
            return collection.Any(optGroup =>
                optGroup.ID == itemToAdd.ID &&
                optGroup.OptionGroup.OptionGroupTypeID == itemToAdd.OptionGroup.OptionGroupTypeID);
        }

        /// <summary>
        /// Single throws when no group matches or when more than one does.
        /// </summary>
        public static OptionGroupViewModel GetItemFromCollection(IEnumerable<OptionGroupViewModel> collection, OptionGroupViewModel itemToGet)
        {
            return collection.Single(opt =>
                                     opt.ID == itemToGet.ID && opt.OptionGroup.OptionGroupTypeID == itemToGet.OptionGroup.OptionGroupTypeID);
        }
    }
}
