namespace GameShared.Error {
    /// <summary>
    /// Returning false leaves the error for other handlers.
    /// </summary>
    public interface IErrorHandler<T>
    {
        /// <summary>
        /// Handles the error
        /// </summary>
        /// <returns>True if handled, false if not.</returns>
        bool Handle( GameException<T> error );
    }
}
