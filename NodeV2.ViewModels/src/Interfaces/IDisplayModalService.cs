/*
 * Shows a message box, where the cancel button is optional and a bool comes back, and an action
 * sheet over an array of action names, which returns a string.
 */
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Interfaces
{
    public interface IDisplayModalService
    {
        Task<bool> DisplayMessageAsync(string title, string message, string ok,string cancel=null);
        Task<string> DisplayActionSheetAsync(string title, string cancelText, string destroyActionText, string[] actionNames);
    }
}
