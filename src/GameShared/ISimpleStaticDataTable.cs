namespace GameShared {
    /// <summary>
    /// A static data table that is loaded from exactly one file, populated in place.
    /// </summary>
    public interface ISimpleStaticDataTable : IStaticDataTable
    {
    }
}
