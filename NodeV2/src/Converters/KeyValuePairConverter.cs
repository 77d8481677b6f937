/*
 * Extracts the keys of a list of string-to-ProgrammingModeTypes pairs into a new list of strings
 * in their original order, for a binding that shows only the names.
 */
using NodeV2.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace NodeV2.Converters
{
	public class KeyValuePairConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value as List<KeyValuePair<string, ProgrammingModeTypes>>).Select(x => x.Key).ToList();
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
