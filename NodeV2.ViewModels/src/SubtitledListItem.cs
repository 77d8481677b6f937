/*
 * Text list row with an added bindable Subtitle value.
 */
namespace NodeV2.ViewModels
{
    public class SubtitledListItem : TextListItem
    {
        private string _subtitle;
        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }
    }
}
