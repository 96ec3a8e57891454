/*
 * Turns a multi-binding's values into one command parameter by returning a shallow copy of the
 * array. ConvertBack wraps the value in a one-element array.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selmedex.CalMaster.Converters
{
	public class MultiElementCommandParameterConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return values.Clone();
		}

		object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return new[] { value };
		}
	}
}
