/*
 * Maps a bool to an Android visibility name in reverse: true hides the view with "gone", and false
 * shows it.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace zallaLia.Mobile.Android.Converters
{
	public class AndroidInvertedVisibilityConverter : MvxValueConverter<bool, string>
	{
		protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
		{
			return value ? "gone" : "visible";
		}
	}
}
