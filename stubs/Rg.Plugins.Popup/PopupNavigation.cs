// Stands in for Rg.Plugins.Popup.Services.PopupNavigation and Rg.Plugins.Popup.Extensions (Rg.Plugins.Popup
// package): the stack of popups shown above the pages, and closing all of them.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> _popupStack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack => _popupStack;

            public Task PopAllAsync(bool animate = true)
            {
                // Only the list is emptied and animate is ignored, whereas Rg.Plugins.Popup
                // removes each popup from the screen, animated on request.
                _popupStack.Clear();
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAllAsync(animate);
        }
    }
}
