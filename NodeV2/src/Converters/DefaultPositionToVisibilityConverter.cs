/*
 * Three binding converters that turn a value into a bool for visibility: the first two test
 * whether a Position lies at the origin, where latitude and longitude are both exactly 0.0, and
 * the generic one tests a value against its type's default. None of them converts back.
 */
using System;
using System.Globalization;
using NodeV2.Service.Interface;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    public class DefaultPositionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var position = (Position) value;
            // True only when both coordinates are exactly zero, so latitude 0.0 with longitude
            // 12.5 gives false.
            return position.Latitude == 0.0 && position.Longitude == 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class NonDefaultPositionToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var position = (Position) value;
            // Exact negation of the test above, so every position makes exactly one of the two
            // converters true.
            return position.Latitude != 0.0 || position.Longitude != 0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class NonDefaultToVisibilityConverter<T> : IValueConverter where T : IEquatable<T>
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v =  (T) value;
            // For T as int, 0 gives false and 5 gives true; the bound value must be a T or the
            // cast throws.
            return !v.Equals(default(T));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
