/*
 * A menu entry that holds only a display name and is typed by a page view model. The interface
 * adds no members.
 */
namespace NodeV2.ViewModels.Infrastructure
{
    public interface IMasterListItem<T> where T : class, IPageViewModel
    {
    }

    public class MasterListItem<T> : IMasterListItem<T>
        where T : class, IPageViewModel
    {
        public string DisplayName { get; set; }

        public MasterListItem(string displayName)
        {
            DisplayName = displayName;
        }
    }
}
