/*
 * Code-behind for a Xamarin.Forms schedules page that forwards row taps, image-button clicks and
 * context-menu deletes to the view model's copy and delete commands. Setting ViewModel also sets
 * BindingContext. The handlers dereference the stored view model, so it must be assigned before
 * the page takes input.
 */
using System;
using NodeV2.ViewModels.Infrastructure;
using NodeV2.ViewModels.More;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NodeV2.Views.More
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulesPage : IViewFor<SchedulesPageViewModel>
    {
        private SchedulesPageViewModel vm;

        public SchedulesPage()
        {
            InitializeComponent();
        }

        public SchedulesPageViewModel ViewModel
        {
            get { return vm; }
            set
            {
                vm = value;
                // This is what lets the XAML bindings resolve against the view model, while the
                // field serves the handlers.
                BindingContext = vm;
            }
        }

        #region Event Handlers

        private void Schedules_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A row tap copies the tapped item, the same command the image button runs.
            vm.CopyScheduleCommand.Execute(e.Item);
        }

        private void DeleteItem_Clicked(object sender, EventArgs e)
        {
            // The cast assumes only a MenuItem raises this event, and its CommandParameter names
            // the schedule to delete.
            var mi = (MenuItem)sender;
            vm.DeleteScheduleCommand.Execute(mi.CommandParameter);
        }

        private void ImageButton_OnClicked(object sender, EventArgs e)
        {
            var image = (ImageButton)sender;
            vm.CopyScheduleCommand.Execute(image.CommandParameter);
        }

        private void Schedules_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ClearSelectedItemToReduceUserConfusion((ListView) sender);
        }

        #endregion

        private void ClearSelectedItemToReduceUserConfusion(ListView list)
        {
            // Resetting to null leaves no row highlighted after a tap.
            list.SelectedItem = null;
        }
    }
}
