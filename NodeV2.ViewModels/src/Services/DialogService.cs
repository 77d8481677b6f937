/*
 * Turns translation resource ids into text and shows alerts, prompts and action sheets through
 * IDisplayModalService. The alert and prompt methods all route through ShowDialogInternalAsync.
 * That method translates the title, message and buttons, and lets optional callbacks reshape the
 * translated title and message. It also exposes the title in CurrentDialogTitle while the dialog
 * is awaited. ShowBasicDialogInternalAsync follows the same flow with text that is already final,
 * and ShowActionSheetAsync maps the chosen button text back to the caller's action.
 */
using NodeV2.Language;
using NodeV2.ViewModels.Dialogs;
using NodeV2.ViewModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NodeV2.ViewModels.Services
{
    public class DialogService : IDialogService
    {
        private readonly ITranslationService _translationService;
        private readonly IDisplayModalService _displayModalService;

        /// <summary>
        /// Holds the shown dialog's title only while a dialog is awaited and is reset to null
        /// afterwards; overlapping dialogs share this one field.
        /// </summary>
        public string CurrentDialogTitle { get; set; }

        public DialogService(ITranslationService translationService, IDisplayModalService displayModalService)
        {
            _translationService = translationService;
            _displayModalService = displayModalService;
        }

        /// <summary>
        /// Message arguments are applied with string.Format only when some are given, so a message
        /// with literal braces and no arguments is shown unformatted; no cancel id is passed, so
        /// the cancel text is null.
        /// </summary>
        public async Task ShowUntitledAlertAsync(string messageResourceId, string okResourceId, params object[] messageArgs)
        {
            await ShowDialogInternalAsync(messageResourceId, okResourceId, null
                , getMessage: msg => messageArgs.Length > 0
                ? string.Format(msg, messageArgs)
                : msg);
        }

        public async Task ShowAlertAsync(string titleResourceId, string messageResourceId, string okResourceId, params object[] messageArgs)
        {
            await ShowDialogInternalAsync(messageResourceId, okResourceId, null, titleResourceId: titleResourceId
                , getMessage: msg => messageArgs.Length > 0
                ? string.Format(msg, messageArgs)
                : msg);
        }

        /// <summary>
        /// The help id fills the cancel slot, so the returned bool tells the two buttons apart as
        /// the modal service reports them.
        /// </summary>
        public async Task<bool> ShowAlertWithHelpAsync(string titleResourceId, string messageResourceId, string okResourceId, string helpResourceId, params object[] messageArgs)
        {
            return await ShowDialogInternalAsync(messageResourceId, okResourceId,
                cancelResourceId: helpResourceId,
                titleResourceId: titleResourceId,
                getMessage: msg => messageArgs.Length > 0
                ? string.Format(msg, messageArgs)
                : msg);
        }

        /// <summary>
        /// getMessage receives the translated message and returns the text to show.
        /// </summary>
        public async Task<bool> ShowUntitledPromptAsync(string messageResourceId, string acceptResourceId, string cancelResourceId, Func<string, string> getMessage = null)
        {
            return await ShowDialogInternalAsync(messageResourceId, acceptResourceId, cancelResourceId, null, getMessage);
        }

        public async Task<bool> ShowPromptAsync(string titleResourceId, string messageResourceId, string acceptResourceId, string cancelResourceId, Func<string, string> getMessage = null, Func<string, string> getTitle = null)
        {
            return await ShowDialogInternalAsync(messageResourceId, acceptResourceId, cancelResourceId, titleResourceId, getMessage, getTitle);
        }

        /// <summary>
        /// A missing title id gives an empty title and a missing cancel id a null cancel text,
        /// while the accept id is always translated.
        /// </summary>
        private async Task<bool> ShowDialogInternalAsync(string messageResourceId, string acceptResourceId, string cancelResourceId, string titleResourceId = null, Func<string, string> getMessage = null, Func<string, string> getTitle = null)
        {
            var title = titleResourceId != null ? _translationService.Translate(titleResourceId) : string.Empty;
            var cancel = cancelResourceId is null ? null : _translationService.Translate(cancelResourceId);

            var message = _translationService.Translate(messageResourceId);

            // The stored title is the translated one, before getTitle reshapes what is displayed.
            CurrentDialogTitle = title;

            var response = await _displayModalService.DisplayMessageAsync(
                getTitle != null ? getTitle(title) : title,
                getMessage != null ? getMessage(message) : message,
                _translationService.Translate(acceptResourceId),
                cancel);

            CurrentDialogTitle = null;

            return response;
        }

        /// <summary>
        /// Uses the same title tracking without translation, showing every text exactly as passed.
        /// </summary>
        public async Task<bool> ShowBasicDialogInternalAsync(string title, string message, string acceptButtonText, string cancelButtonText)
        {
            CurrentDialogTitle = title;

            var response = await _displayModalService.DisplayMessageAsync(
                title,
                message,
                acceptButtonText,
                cancelButtonText);

            CurrentDialogTitle = null;

            return response;
        }

        /// <summary>
        /// Shows a translated label for each action plus an optional destructive one, then runs the
        /// action whose label matches the returned text.
        /// </summary>
        public async Task ShowActionSheetAsync(string titleResourceId, string cancelResourceId, Dictionary<string, Action> resourceIdActionPair, (string resourceId, Action action)? destroyResourceIdActionPair =  default)
        {
            var title = _translationService.Translate(titleResourceId);
            var cancel = _translationService.Translate(cancelResourceId);
            
            string destroyActionText = destroyResourceIdActionPair is null ? null : _translationService.Translate(destroyResourceIdActionPair.Value.resourceId);

            // Labels become dictionary keys, so two resource ids that translate to the same text
            // make ToDictionary throw.
            var actionNameActionPair = resourceIdActionPair.ToDictionary(pair => _translationService.Translate(pair.Key), pair => pair.Value);

            var actionText = await _displayModalService.DisplayActionSheetAsync(title,
                cancel,
                destroyActionText, 
                actionNameActionPair.Select( pair => pair.Key).ToArray());

            // The destroy label is checked first and wins over an action with the same text; with
            // no destroy pair and a null result, both sides are null and the ?. call does nothing.
            if (actionText == destroyActionText)
            {
                destroyResourceIdActionPair?.action();
            }
            else
            {
                var actionPair = actionNameActionPair.FirstOrDefault(kvp => kvp.Key == actionText);
                // FirstOrDefault yields a default pair with null key and action when nothing
                // matches, which this comparison rejects, so a cancel or unmatched result runs
                // nothing.
                if (!actionPair.Equals(default(KeyValuePair<string, Action>)))
                {
                    actionPair.Value();
                }
            }
        }
    }
}
