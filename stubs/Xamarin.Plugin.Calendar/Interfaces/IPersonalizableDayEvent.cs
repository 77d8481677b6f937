// Stands in for Xamarin.Plugin.Calendar.Interfaces.IPersonalizableDayEvent (Xamarin.Plugin.Calendar package): the
// per-day indicator colours a day's event collection can carry.
using Xamarin.Forms;

namespace Xamarin.Plugin.Calendar.Interfaces
{
    public interface IPersonalizableDayEvent
    {
        Color? EventIndicatorColor { get; set; }

        Color? EventIndicatorSelectedColor { get; set; }

        Color? EventIndicatorTextColor { get; set; }

        Color? EventIndicatorSelectedTextColor { get; set; }
    }
}
