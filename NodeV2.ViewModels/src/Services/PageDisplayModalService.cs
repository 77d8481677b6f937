/*
 * Shows alerts and action sheets on the application's current main page through Xamarin.Forms and
 * returns the user's answer.
 */
using System.Threading.Tasks;
using NodeV2.ViewModels.Interfaces;
using Xamarin.Forms;

namespace NodeV2.ViewModels.Services
{
	public class PageDisplayModalService : IDisplayModalService
	{
		public async Task<bool> DisplayMessageAsync(
			string title,
			string message,
			string ok,
			string cancel = null)
		{
			// With a cancel label the alert has two buttons and returns the user's choice; without
			// one it has a single button and the method returns true once it is dismissed.
			if (cancel != null)
			{
				return await Application.Current.MainPage
				                         .DisplayAlert(title, message, ok, cancel).ConfigureAwait(false);
			}

			await Application.Current.MainPage
			                 .DisplayAlert(title, message, ok).ConfigureAwait(false);

			return true;
		}

		public async Task<string> DisplayActionSheetAsync(string title, string cancelText, string destroyActionText, string[] actionNames)
		{
            var returnValue = await Application.Current.MainPage
                .DisplayActionSheet(title, cancelText, destroyActionText, actionNames);

			return returnValue;

        }

	}
}
