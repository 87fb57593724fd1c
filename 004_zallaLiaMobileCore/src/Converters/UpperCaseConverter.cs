/*
 * Binding value converter that shows a string in upper case.
 */
using System;
using System.Globalization;
using Cirrious.CrossCore.Converters;

namespace zallaLia.Mobile.Core.Converters
{
    public class UpperCaseConverter : MvxValueConverter<string, string>
    {
        /// <summary>
        /// The parameterless ToUpper() uses the thread's current culture, not the culture argument
        /// passed in.
        /// </summary>
        protected override string Convert(string value, Type targetType, object parameter, CultureInfo culture)
            => value.ToUpper();
    }
}
