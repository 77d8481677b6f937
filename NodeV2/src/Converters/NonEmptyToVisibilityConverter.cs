using System;
using System.Globalization;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    /// <summary>
    /// Visible (true) only for text that is neither null nor empty.
    /// </summary>
    public class NonEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
