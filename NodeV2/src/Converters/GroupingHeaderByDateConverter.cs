/*
 * Chooses a group header text from a date. A date whose year is before 2000 gets the
 * FirmwareUpdateTitle translation, and any later date gets the SettingsBatteryChangeReminderLabel
 * translation.
 */
using System;
using System.Globalization;
using NodeV2.Language;
using NodeV2.Service.Interface;
using Xamarin.Forms;
using XLabs.Ioc;

namespace NodeV2.Converters
{
    public class GroupingHeaderByDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var translationService = Resolver.Resolve<ITranslationService>();
            // The value must be a boxed DateTime; year 1999 maps to the first text and year 2000
            // to the second.
            return ((DateTime) value).Year < 2000
                ? translationService.Translate("FirmwareUpdateTitle")
                : translationService.Translate("SettingsBatteryChangeReminderLabel");

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
