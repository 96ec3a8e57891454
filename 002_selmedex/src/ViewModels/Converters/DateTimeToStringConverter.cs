/*
 * Formats a nullable DateTime with the full date and time pattern "F". In the multi-value form,
 * values[0] is the date and values[1] the culture, and a null date gives an empty string.
 * Converting back from several values is not supported, so a multi-binding using this converter
 * works one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

// https://stackoverflow.com/questions/3808979/wpf-binding-to-nullable-datetime

namespace Selmedex.ViewModels.Converters
{
    public class DateTimeToStringConverter : IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws here, because Value is read without a HasValue check.
            String result = (value as Nullable<DateTime>).Value.ToString("F", culture);

            return result;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Nullable<DateTime> date = values[0] as Nullable<DateTime>;
            String result = date.HasValue ? date.Value.ToString("F", values[1] as CultureInfo) : String.Empty;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.ParseExact(value as string, "F", culture);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
