/*
 * Shows a slider step as a translated percentage: the bound int is multiplied by ten and passed to
 * the Percentage key, so step 7 becomes 70.
 */
using NodeV2.Language;
using System;
using System.Globalization;
using XLabs.Ioc;
using Xamarin.Forms;

namespace NodeV2.Converters
{
    public class SeasonalAdjustSliderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var translator = Resolver.Resolve<ITranslationService>();
			return translator.Translate("Percentage", (int) value * 10);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
