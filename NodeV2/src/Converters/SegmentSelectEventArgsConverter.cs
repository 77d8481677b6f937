/*
 * Reads the selected segment from a SegmentedControl passed as the binding value. Any other value,
 * including null, raises ArgumentException instead of returning a default, and there is no
 * conversion back.
 */
using Plugin.Segmented.Control;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    public class SegmentSelectEventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var controller = value as SegmentedControl;
            if(controller != null)
            {
                return controller.SelectedSegment;
            }
            throw new ArgumentException("SegmentSelectEventArgs");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
