using System.Linq;
using Android.App;
using Android.Content;
using zallaLia.Mobile.Core.ViewModels.Filtering;

namespace zallaLia.Mobile.Android.Views._Utilities
{
    public partial class FilterDialog
    {
        #region Field Option Values Filters
        /// <summary>
        /// Ticks the values of one option field. Like the option groups dialog, OK leaves the
        /// ticks pending until Done commits them; Cancel drops the field's pending ticks.
        /// </summary>
        private AlertDialog CreateFilterDialog_OptionValues(FilterableField field)
        {
            var builder = new DialogBuilder(_context);
            builder.SetTitle(field.DisplayName);

            var values = field.Items.ToList();
            var checkedValues = values.Select(field.ShouldCurrentlyShowAsSelected).ToArray();
            builder.SetMultiChoiceItems(values.Select(value => value.Description ?? string.Empty).ToArray(), checkedValues,
                (sender, args) => field.ToggleSelection(values[args.Which]));

            builder.SetPositiveButton("Ok", (sender, args) => { });
            builder.SetNegativeButton("Cancel", (sender, args) => { field.CancelPending(); });

            return builder.Create();
        }
        #endregion
    }
}
