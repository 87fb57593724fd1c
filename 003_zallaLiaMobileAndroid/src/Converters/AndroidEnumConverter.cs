/*
 * Wraps one view model in a sequence holding only that item, so a single value can bind where a
 * list is expected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cirrious.CrossCore.Converters;
using zallaLia.Mobile.Core.ViewModels;

namespace zallaLia.Mobile.Android.Converters
{
	public class AndroidEnumConverter : MvxValueConverter<ViewModel, IEnumerable<ViewModel>>
	{
		protected override IEnumerable<ViewModel> Convert(ViewModel value, Type targetType, object parameter,
			CultureInfo culture)
		{
			// Because yield makes the sequence lazy, a null value still gives a one-item sequence
			// holding null.
			yield return value;
		}
	}
}
