/*
 * Turns a connection state into translated text. If the value's string parses as a
 * DisplayedConnectionState name, the translation key is that name prefixed with
 * "DisplayedConnectionState"; otherwise the raw string is shown.
 */
using System;
using System.Globalization;
using NodeV2.Language;
using NodeV2.ViewModels;
using XLabs.Ioc;
using Xamarin.Forms;
namespace NodeV2.Converters
{
    public class DisplayedConnectionStateTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Enum.TryParse(value.ToString(), out DisplayedConnectionState displayedConnectionState))
            {
                // A state named X looks up the key DisplayedConnectionStateX.
                return Resolver.Resolve<ITranslationService>().Translate("DisplayedConnectionState" + displayedConnectionState);
            }

            return value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
