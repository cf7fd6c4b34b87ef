using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Turbine;
using Turbine.Collections;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Represents an account providers metadata
    /// </summary>
    public class AccountMetadata
    {
        /// <summary>
        /// Gets a readonly collection of account providers.
        /// </summary>
        public IList<IAccountProvider> AccountProviders { get; }

        /// <summary>
        /// Gets the metadata
        /// </summary>
        public JToken MetadataJson { get; }

        /// <summary>
        /// Initializes a new instance of <see cref="AccountMetadata"/>.
        /// </summary>
        /// <param name="accountProviders">A collection of account providers.</param>
        /// <param name="metadataJson">Metadata specific to a collection of account providers.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="accountProviders"/> is <see langword="null"/>.</exception>
        public AccountMetadata(IList<IAccountProvider> accountProviders, JToken metadataJson)
        {
            // A null provider list is rejected, but an empty list is accepted.
            Guard.Argument.IsNotNull(accountProviders, nameof(accountProviders));
            // Wrapped as read-only so holders of this metadata cannot add or remove providers
            // through it.
            AccountProviders = ReadOnlyCollectionUtils.Create(accountProviders);
            // Not checked for null, so metadata may be absent and readers must allow for that.
            MetadataJson = metadataJson;
        }
    }
}
