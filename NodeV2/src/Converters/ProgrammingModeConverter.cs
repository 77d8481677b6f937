/*
 * Reports whether the bound value and the converter parameter name the same ProgrammingModeTypes
 * member, parsing both case-insensitively.
 */
using NodeV2.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NodeV2.Converters
{
	public class ProgrammingModeConverter : IValueConverter
	{		
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{			
			// The single & runs both parses; the result is true only if both succeed and the modes
			// are equal.
			return Enum.TryParse(value.ToString(), true, out ProgrammingModeTypes modeType) &
				Enum.TryParse(parameter.ToString(), true, out ProgrammingModeTypes paramModeType) &&
				modeType == paramModeType;
							  
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
