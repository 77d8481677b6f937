/*
 * Text list row that adds a navigation command and its parameter; both raise change notifications
 * when replaced.
 */
using Xamarin.Forms;

namespace NodeV2.ViewModels
{
    public class NavListItem : TextListItem
    {
        private Command _navigateCommand;
        private object _navigateCommandParameter;
        public Command NavigateCommand
        {
            get { return _navigateCommand; }
            set { SetProperty(ref _navigateCommand, value); }
        }

        public object NavigateCommandParameter
        {
            get { return _navigateCommandParameter; }
            set { SetProperty(ref _navigateCommandParameter, value); }
        }
    }
}
