/*
 * Navigation row with main text, a title and a subtitle. ShowSubtitle is true only for a non-empty
 * title that differs from the subtitle.
 */
namespace NodeV2.ViewModels
{
    public class SubtitledNavListItem : NavListItem
    {
        private string _mainText;
        public string MainText
        {
            get { return _mainText; }
            set { SetProperty(ref _mainText, value); }
        }

        private string _title;
        /// <summary>
        /// Overrides the base title with its own field so that setting it also refreshes
        /// ShowSubtitle; for example, Title "Zone" with Subtitle "Zone" hides the subtitle.
        /// </summary>
        public override string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
                RaisePropertyChanged(nameof(ShowSubtitle));
            }
        }

        private string _subtitle;
        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value);}
        }

        public bool ShowSubtitle => !string.IsNullOrEmpty(Title) && Title != Subtitle;
    }
}
