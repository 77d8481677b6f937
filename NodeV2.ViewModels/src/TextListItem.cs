/*
 * List row with a Title that derived rows may override.
 */
namespace NodeV2.ViewModels
{
    public class TextListItem : ListItem
    {
        private string _title;
        public virtual string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
    }
}
