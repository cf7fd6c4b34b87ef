using Newtonsoft.Json;
using System;
using Turbine;
using Turbine.ComponentModel;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents an abstract class of all the account access info types.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class AccountAccessInfo : SealableObject
    {
        /// <summary>
        /// Gets a the account provider
        /// </summary>
        public IAccountProvider Provider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountAccessInfo"/> class
        /// </summary>
        /// <param name="provider">The provider used to authenticate.</param>
        /// <exception cref="ArgumentNullException"><paramref name="provider"/> is <see langword="null"/>.</exception>
        protected AccountAccessInfo(IAccountProvider provider)
        {
            // Every access info must name the provider that issued it, so a null provider is
            // rejected at construction.
            Guard.Argument.IsNotNull(provider, nameof(provider));
            // Set only here; the property has no setter, so the provider stays fixed for the life
            // of the instance.
            Provider = provider;
        }
    }
}
