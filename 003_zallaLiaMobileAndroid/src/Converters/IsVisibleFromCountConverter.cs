/*
 * Shows a view only for a positive count: 3 gives "visible", while 0, negative counts and null all
 * give "gone".
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace zallaLia.Mobile.Android.Converters
{
	public class IsVisibleFromCountConverter : MvxValueConverter<int?, string>
	{
		protected override string Convert(int? value, Type targetType, object parameter, CultureInfo culture)
		{
			return value.HasValue && value > 0 ?
				"visible" :
				"gone";
		}
	}
}
