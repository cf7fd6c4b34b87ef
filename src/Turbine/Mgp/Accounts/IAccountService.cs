using System;
using System.Collections.Generic;

using Turbine.Threading.Deferrable;

namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Provides MGP authentication-related services.
    /// </summary>
    public interface IAccountService
    {
        /// <summary>
        /// Gets the player id associated with the current session token.
        /// </summary>
        /// <value>The player id associated with the current session token.</value>
        Guid? PlayerId { get; }

        /// <summary>
        /// Occurs when <see cref="PlayerId"/> changes.
        /// </summary>
        event EventHandler<EventArgs> PlayerIdChanged;

        /// <summary>
        /// Gets the latest session token, renewing it if necessary.
        /// </summary>
        /// <returns>The latest session token.</returns>
        IPromise<ISessionToken> GetSessionTokenDeferred();

        /// <summary>
        /// Instantiates the player's account on the game server and sets the instantiated 
        /// flag on its session token.
        /// </summary>
        /// <returns>A deferred object.</returns>
        IPromise InstantiatePlayerDeferred();

        /// <summary>
        /// Returns all the accounts associated with the current account, if any. 
        /// </summary>
        /// <returns>A list of AccountInfo objects, providing details about the associated services.</returns>
        IPromise<IList<AccountInfo>> GetAssociatedAccountsDeferred();

        /// <summary>
        /// Associates a new service account to the current account.
        /// </summary>
        /// <param name="options">The service credentials to use when associating the new service account.</param>
        /// <returns>A deferred object.</returns>
        IPromise AssociateAccountDeferred(AccountAccessInfo options);

        /// <summary>
        /// Gets the player id of the Ralratia account associated with the specified account access information.
        /// </summary>
        /// <param name="accountAccessInfo">Account access information.</param>
        /// <returns>The player id.</returns>
        IPromise<Guid?> GetPlayerId(AccountAccessInfo accountAccessInfo);

        /// <summary>
        /// Retrieves the publicly visible accounts associated with the service account ids,
        /// if any. 
        /// </summary>
        /// <param name="request">The search criteria.</param>
        /// <returns>A Promise to be fulfilled with a IDictionary with the keys as the player ids
        /// and values as the metadata of the associated accounts.</returns>
        IPromise<IDictionary<Guid, AccountMetadata>> FindAssociatedPlayers(FindAssociatedPlayersRequest request);

        /// <summary>
        /// Logs out the fore-mentioned ticket and switches the ticket to the next ticket
        /// provided by the server. If the player authenticates on another device, something
        /// must trigger the current device to switch to the new account.
        /// </summary>
        /// <param name="options">Account identificaton information.</param>
        /// <returns>A deferred object.</returns>
        IPromise SwitchAccountDeferred(AccountAccessInfo options);
    }
}
