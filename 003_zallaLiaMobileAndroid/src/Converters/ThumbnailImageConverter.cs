/*
 * Picks the thumbnail key of a record's first file, or a placeholder image resource when there is
 * no file.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Cirrious.CrossCore.Converters;
using zallaLia.Mobile.Core.ViewModels.Forms;

namespace zallaLia.Mobile.Android.Converters
{
    public class ThumbnailImageConverter : MvxValueConverter<ObservableCollection<RecordFileViewModel>, string>
    {
        protected override string Convert(ObservableCollection<RecordFileViewModel> value, Type targetType, object parameter, CultureInfo culture)
        {
            // An empty list, or a first element that is null, falls back to "res:thumb_nophoto".
            return value.FirstOrDefault() == null 
                ? "res:thumb_nophoto" 
                : value.First().ThumbnailKey;
        }
    }
}
