/*
 * Holds account service settings as backing fields with defaults, each exposed through a property
 * whose setter passes the new value through the inherited SetProperty instead of assigning the
 * field directly.
 */
namespace Turbine.Mgp.Accounts
{
    public class AccountServiceOptions : MgpServiceOptions
    {
        private string keyName = "RalratiaAuthentication";
        /// <summary>
        /// 16777216 equals 16 × 1024 × 1024.
        /// </summary>
        private int maxTokenSize = 16777216;
        /// <summary>
        /// Held as a fraction of 1 (0.85), not as a whole-number percentage such as 85.
        /// </summary>
        private float renewTicketLifetimePercentage = 0.85f;
        private int maximumRequestCount = 20;
        private int requestWindowInMinutes = 5;

        public string KeyName
        {
            get { return keyName; }
            set { SetProperty(ref keyName, value); }
        }
        public int MaxTokenSize
        {
            get { return maxTokenSize; }
            set { SetProperty(ref maxTokenSize, value); }
        }
        public float RenewTicketLifetimePercentage
        {
            get { return renewTicketLifetimePercentage; }
            set { SetProperty(ref renewTicketLifetimePercentage, value); }
        }
        public int MaximumRequestCount
        {
            get { return maximumRequestCount; }
            set { SetProperty(ref maximumRequestCount, value); }
        }
        public int RequestWindowInMinutes
        {
            get { return requestWindowInMinutes; }
            set { SetProperty(ref requestWindowInMinutes, value); }
        }

        /// <summary>
        /// Unlike the fields above, this one has no default and stays null until it is set.
        /// </summary>
        private string friendCode;
        public string FriendCode
        {
            get { return friendCode; }
            set { SetProperty(ref friendCode, value); }
        }
    }
}
