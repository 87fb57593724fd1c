/*
 * Reduces a collection of record-to-association pairs to the record view models alone, dropping
 * each pair's association list, for a binding that needs only the records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Cirrious.CrossCore.Converters;
using zallaLia.Mobile.Core.Services;
using zallaLia.Mobile.Core.Data.Records;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Converters
{
    public class SyncViewModelToReviewViewModelConverter : MvxValueConverter<ObservableCollection<KeyValuePair<RecordViewModel, List<RecordAssiciationViewModel>>>>
    {
        protected override object Convert(ObservableCollection<KeyValuePair<RecordViewModel, List<RecordAssiciationViewModel>>> value, Type targetType, object parameter, CultureInfo culture)
        {
            // Select is lazy, so the keys are read only when the binding enumerates the result; a
            // null collection throws here.
            return value.Select(pair => pair.Key);
        }
    }
}
