using System.Linq;

using GameShared;

namespace GameClient
{
    /// <summary>
    /// List for the Avatar selection screen.
    /// </summary>
    public class AvatarListView : ListView
    {
        void Start()
        {
            var avatarTable = StaticDataProvider.Get<AvatarTable>();
            // Sorted by SortOrder when the component starts. The list is fixed after that and does
            // not follow later table changes.
            this.ItemsSource = avatarTable.Values.OrderBy(x => x.SortOrder).ToList();
        }
    }
}
