namespace Turbine.Mgp.Accounts
{
    /// <summary>
    /// Handles the login and connection for a specific account provider.
    /// </summary>
    public interface IAccountProvider
    {
        /// <summary>
        /// Returns the name of the authentication provider supported by this WebConnection.
        /// </summary>
        /// <value>The name of the authentication provider supported by this WebConnection.</value>
        string Name { get; }
        /// <summary>
        /// Gets the Recovery provider endpoint name for the account provider.
        /// </summary>
        /// <value>The Recovery endpoint.</value>
        string RecoveryEndpoint { get; }

        /// <summary>
        /// Create a new AccountAccessInfo usable with this AccountProvider.
        /// </summary>
        /// <returns>A new AccountAccessInfo.</returns>
        AccountAccessInfo CreateAccountAccessInfo();
    }
}
