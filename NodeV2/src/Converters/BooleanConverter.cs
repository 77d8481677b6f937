/*
 * Maps bound boolean values to a pair of typed values and back for Xamarin.Forms bindings. The
 * generic base holds the true and false values, and the two subclasses fix them for colours and
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter()
        {
        }

        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a boxed true gives False, including null and non-bool values.
            return value is bool && (bool)value ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Gives true only when the value is a T equal to True under the default comparer, so
            // null or any other value gives false.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }

    public class BooleanToColorConverter : BooleanConverter<Color>
    {
        public BooleanToColorConverter() : base(Color.Red, Color.Black)
        { }
    }

    public class BooleanToStringConverter : BooleanConverter<string>
    {
        public BooleanToStringConverter() : base("A", "B")
        { }
    }
}
