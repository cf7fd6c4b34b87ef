namespace Turbine.Net
{
    /// <summary>
    /// Holds settings for <see cref="WWWRequestFactory"/>.
    /// </summary>
    /// <seealso cref="BaseWebRequestFactoryOptions" />
    public class WWWRequestFactoryOptions
        : BaseWebRequestFactoryOptions
    {
        /// <summary>
        /// Default options.
        /// </summary>
        public static readonly WWWRequestFactoryOptions Default
            = new WWWRequestFactoryOptions();
    }
}
