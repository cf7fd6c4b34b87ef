using Newtonsoft.Json;
using Turbine;
using Turbine.Json;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents an abstract class of all the account info types
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class AccountInfo
    {
        /// <summary>
        /// Gets the account provider
        /// </summary>
        public IAccountProvider AccountProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountInfo"/> class
        /// </summary>
        /// <param name="accountProvider">The account provider that created this info.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="accountProvider"/> is <see langword="null"/>.</exception>
        protected AccountInfo(IAccountProvider accountProvider)
        {
            // Every account info must name the provider that created it, so a null provider is
            // rejected at construction.
            Guard.Argument.IsNotNull(accountProvider, nameof(accountProvider));
            // Set only here; the property has no setter, so the provider cannot change afterwards.
            AccountProvider = accountProvider;
        }
    }
}
