// Stand-in for MvvmCross 3 (Cirrious.CrossCore.Converters): value converters used by bindings.
using System;
using System.Globalization;

namespace Cirrious.CrossCore.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter : IMvxValueConverter
    {
        /// <summary>
        /// MvvmCross's own base MvxValueConverter returns UnsetValue from Convert and ConvertBack.
        /// Here both throw NotSupportedException.
        /// </summary>
        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value == null ? default(TFrom) : (TFrom)value, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack(value == null ? default(TTo) : (TTo)value, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    public abstract class MvxValueConverter<TFrom> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value == null ? default(TFrom) : (TFrom)value, targetType, parameter, culture);

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        protected virtual object Convert(TFrom value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
