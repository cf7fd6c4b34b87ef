namespace GameShared {
    #region IGameError

    /// <summary>
    /// Requirement that a type be usable as a status code string for a given game context
    /// </summary>
    public interface IGameError
    {
        /// <summary>
        /// The code string reported for this error.
        /// </summary>
        string StatusCode { get; }
    }

    #endregion
}
