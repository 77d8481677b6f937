/*
 * Picks a one-line caption for a ScheduleListItem: a last-used line when the item has a last-used
 * date, otherwise a created-on line, otherwise an empty string. Both captions come from the
 * translation service, resolved on each call, with dates formatted by its TranslateDate.
 */
using System;
using System.Globalization;
using NodeV2.Language;
using NodeV2.Service.Interface;
using XLabs.Ioc;
using Xamarin.Forms;


namespace NodeV2.Converters
{
    /// <summary>
    /// Apply last used and date time created strings to ScheduleListItems.
    /// </summary>
    class GetScheduleListItemDisplayText: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var listItem = value as ScheduleListItem;
            if(listItem != null)
            {
                if (listItem.HasLastUsed)
                {
                    return GetLastUsedString(listItem);
                }
                else if(listItem.HasCreatedDate)
                {
                    return GetCreatedString(listItem);
                }
            }

            // Also reached when value is null or not a ScheduleListItem.
            return "";
        }

        private static string GetLastUsedString(ScheduleListItem listItem)
        {
            var translator = Resolver.Resolve<ITranslationService>();
            // The LastUsedOnDate key receives two arguments: the formatted date and the name of
            // the device most recently pushed to.
            return translator.Translate("LastUsedOnDate", translator.TranslateDate(listItem.LastUsed), listItem.NameOfDeviceJustPushedTo);
        }

        private static string GetCreatedString(ScheduleListItem listItem)
        {
            var translator = Resolver.Resolve<ITranslationService>();
            return translator.Translate("CreatedOnDate", translator.TranslateDate(listItem.CreatedDate));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
