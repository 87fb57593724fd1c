/*
 * Shows a view only when the count is exactly 0; null, 2 and -1 all give "gone".
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace zallaLia.Mobile.Android.Converters
{
	public class IsVisibleFromInverseCountConverter : MvxValueConverter<int?, string>
	{
		protected override string Convert(int? value, Type targetType, object parameter, CultureInfo culture)
		{
			return value.HasValue && value == 0 ? 
				"visible": 
				"gone";
		}
	}
}
