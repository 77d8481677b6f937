/*
 * Navigation list row with an extra bindable StateText value.
 */
namespace NodeV2.ViewModels
{
    public class StateNavListItem : NavListItem
    {
        private string _stateText;
        public string StateText
        {
            get { return _stateText; }
            set { SetProperty(ref _stateText, value); }
        }
    }
}
