using Newtonsoft.Json;

using Turbine.Mgp.Accounts.Anonymous;

namespace Turbine.Mgp.Accounts.Anonymous
{
    /// <summary>
    /// Represents an Anonymous Account recovery information.
    /// </summary>
    public class AnonymousAccountInfo : AccountInfo
    {
        /// <summary>
        /// Adds no fields, and the provider never returns an instance of it.
        /// </summary>
        internal AnonymousAccountInfo(AnonymousAccountProvider anonymousAccountProvider) : base(anonymousAccountProvider) { }
    }
}
