namespace GameClient
{
    /// <summary>
    /// An item that knows the ListView showing it; the ListView sets itself here when it adds the
    /// item's view.
    /// </summary>
    public interface IListViewItem
    {
        ListView ParentListView { get; set; }
    }
}
