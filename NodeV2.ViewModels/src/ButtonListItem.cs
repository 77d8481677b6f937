/*
 * List row holding a button's text, a flag marking it as dangerous, and the command and parameter
 * to run. Each setter goes through SetProperty, so bound views get change notifications.
 */
using Xamarin.Forms;
namespace NodeV2.ViewModels
{
    public class ButtonListItem : ListItem
    {
        private string _text;
        private bool _isDangerous;
        private Command _command;
        private object _commandParameter;

        public virtual string Text
        {
            get { return _text; }
            set { SetProperty(ref _text, value); }
        }

        public bool IsDangerous
        {
            get { return _isDangerous; }
            set { SetProperty(ref _isDangerous, value); }
        }

        public Command Command
        {
            get { return _command; }
            set { SetProperty(ref _command, value); }
        }

        public object CommandParameter
        {
            get { return _commandParameter; }
            set { SetProperty(ref _commandParameter, value); }
        }
    }

}
