/*
 * Shows alerts, prompts and action sheets whose text comes from resource ids, with optional format
 * arguments or callbacks that build the message or title. The alert with help and the prompts
 * return a bool result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Dialogs
{
    public interface IDialogService
    {
        Task ShowUntitledAlertAsync(string messageResourceId, string okResourceId,
            params object[] messageArgs);

        Task ShowAlertAsync(string titleResourceId,
            string bodyResourceId,
            string okResourceId, params object[] messageArgs);

        Task<bool> ShowAlertWithHelpAsync(string titleResourceId,
            string bodyResourceId,
            string okResourceId, string helpResourceId,
            params object[] messageArgs);

        Task<bool> ShowUntitledPromptAsync(string messageResourceId, string yesResourceId,
            string noResourceId, Func<string, string> getMessage = null);

        Task<bool> ShowPromptAsync(string titleResourceId, string bodyResourceId,
            string yesResourceId, string noResourceId,
            Func<string, string> getMessage = null, Func<string, string> getTitle = null);

        /// <summary>
        /// Each dictionary entry pairs a button's resource id with the action it runs; an optional
        /// separate pair supplies the destructive button.
        /// </summary>
        Task ShowActionSheetAsync(string titleResourceId,
            string cancelResourceId,
            Dictionary<string, Action> resourceIdActionPair,
            (string resourceId, Action action)? destroyResourceIdActionPair = null);
        
        string CurrentDialogTitle { get; set; }
        /// <summary>
        /// Takes title, message and button text directly rather than resource ids.
        /// </summary>
        Task<bool> ShowBasicDialogInternalAsync(string title, string message, string acceptButtonText,
            string cancelButtonText);
    }
}
