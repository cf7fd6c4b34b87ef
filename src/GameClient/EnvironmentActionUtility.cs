/*
 * Runs at most one of the caller's actions, chosen by comparing the client bootstrapper's
 * environment ID, ignoring case, against mgp-in-a-box, dev, qa and prod, in that order. If the ID
 * matches an environment whose action is null, the later checks still run but cannot match, so the
 * method returns false. It returns true only when an action ran. Example: ID "QA" with only
 * prodAction supplied runs nothing and returns false.
 */
using System;
using Turbine;
using Turbine.Client;

namespace GameClient
{
    class EnvironmentActionUtility
    {
        static readonly String dev = "dev";
        static readonly String miab = "mgp-in-a-box";
        static readonly String qa = "qa";
        static readonly String prod = "prod";

        public static Boolean EnvironmentBasedAction(
            Action devAction = null,
            Action prodAction = null,
            Action miabAction = null,
            Action qaAction = null)
        {
            var bootstrapper = ServiceProvider.Current.GetService<ClientBootstrapper>();

            if (bootstrapper.Environment.Id.Equals(miab, StringComparison.InvariantCultureIgnoreCase) && miabAction != null)
            {
                miabAction();
                return true;
            }
            if (bootstrapper.Environment.Id.Equals(dev, StringComparison.InvariantCultureIgnoreCase) && devAction != null)
            {
                devAction();
                return true;
            }
            if (bootstrapper.Environment.Id.Equals(qa, StringComparison.InvariantCultureIgnoreCase) && qaAction != null)
            {
                qaAction();
                return true;
            }
            if (bootstrapper.Environment.Id.Equals(prod, StringComparison.InvariantCultureIgnoreCase) && prodAction != null)
            {
                prodAction();
                return true;
            }
            return false;
        }
    }
}
