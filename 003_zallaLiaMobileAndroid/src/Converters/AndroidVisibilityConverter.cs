/*
 * Maps a bool to an Android visibility name: true gives "visible", and false gives "gone", which
 * also frees the view's space.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace zallaLia.Mobile.Android.Converters
{
	public class AndroidVisibilityConverter : MvxValueConverter<bool, string>
	{
		protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return value ? "visible" : "gone";
		}
	}
}
