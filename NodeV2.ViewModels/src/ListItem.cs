/*
 * Base list row carrying the Section value that every derived row type inherits.
 */
namespace NodeV2.ViewModels
{
    public class ListItem : ViewModelBase
    {
        private string _section;
        public string Section
        {
            get { return _section; }
            set { SetProperty(ref _section, value); }
        }
    }
}
