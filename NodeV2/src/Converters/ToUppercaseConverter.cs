using System;
using System.Globalization;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    /// <summary>
    /// Text in upper case, by the rules of the given culture; null stays null.
    /// </summary>
    public class ToUppercaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
