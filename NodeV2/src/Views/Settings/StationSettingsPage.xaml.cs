/*
 * Hides or restores every table section after the first to match the view model's cycle soak
 * setting, parking hidden sections in _namedTableSections. The page starts hidden, then follows
 * the view model's value and its "CycleSoakSetting" messages while it is shown.
 */
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.Settings;
using NodeV2.Views.CustomControls;
using NodeV2.Views.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using XamForms.Controls;

namespace NodeV2.Views.Settings
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StationSettingsPage : BusyContentPage, IViewFor<StationSettingsPageViewModel>
    {
		private StationSettingsPageViewModel vm;
		/// <summary>
		/// Sections taken out of TableRoot, kept in their original order until restored.
		/// </summary>
		readonly List<TableSection> _namedTableSections = new List<TableSection>();

		public StationSettingsPage ()
		{
			InitializeComponent ();
            UpdateCycleSoakSection(false);
		}

		public StationSettingsPageViewModel ViewModel
        {
			get 
			{
				return vm;
			}
			set 
			{
				vm = value;
				BindingContext = vm;
			}
		}

        protected override void OnAppearing()
        {
            MessagingCenter.Subscribe<StationSettingsPageViewModel>(this, "CycleSoakSetting", (sender) =>
            {
                UpdateCycleSoakSection(sender.CycleSoakSetting);
            });

            Device.BeginInvokeOnMainThread(() =>
            {
                UpdateCycleSoakSection(vm.CycleSoakSetting);
            });
        }

        void UpdateCycleSoakSection(bool cycleSoakSetting)
        {
            if (cycleSoakSetting)
            {
                // Loops over a copy because the list shrinks inside; stored [B, C] turns TableRoot
                // [A] into [A, B, C].
                _namedTableSections.ToArray().ForEach(nts =>
                {
                    TableRoot.Add(nts);
                    _namedTableSections.Remove(nts);
                });
            }
            else
            {
                // Keeps the first section; the copy lets TableRoot change mid-loop, and repeat
                // calls find nothing more to move.
                foreach (var item in TableRoot.Skip(1).ToArray())
                {
                    _namedTableSections.Add(item);
                    TableRoot.Remove(item);
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Ends the OnAppearing subscription so a hidden page ignores further messages.
            MessagingCenter.Unsubscribe<StationSettingsPageViewModel>(this, "CycleSoakSetting");
        }
	}
}
