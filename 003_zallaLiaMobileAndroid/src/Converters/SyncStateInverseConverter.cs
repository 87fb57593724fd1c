/*
 * Hides a view when a record is in the Normal sync state and shows it for every other
 * RecordSyncState value.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Converters
{
	public class SyncStateInverseConverter : MvxValueConverter<RecordSyncState, string>
	{
		protected override string Convert(RecordSyncState value, Type targetType, object parameter, CultureInfo culture)
		{
			return value == RecordSyncState.Normal ? "gone" : "visible";
		}
	}
}
