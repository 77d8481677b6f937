/*
 * Turns a DateTime binding value into localized date text through the resolved translation
 * service, and shows an empty string for years before 2000; converting back is not supported.
 */
using System;
using System.Globalization;
using NodeV2.Language;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NodeV2.Converters
{
    public class DateOnlyTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var translationService = Resolver.Resolve<ITranslationService>();
            // The cast throws if the binding value is not a DateTime, such as null.
            var date = (DateTime)value;
            if (date.Year < 2000)
            {
                return "";
            }
            return translationService.TranslateDate(date);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
