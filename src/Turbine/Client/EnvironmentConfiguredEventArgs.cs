/*
 * Event data raised when the environment is configured, carrying the build map environment, its
 * version flags and whether the version is enabled. All values are fixed at construction.
 */
namespace Turbine.Client
{
    using System;

    public class EnvironmentConfiguredEventArgs : EventArgs
    {
        public bool IsVersionEnabled
        {
            get;
        }

        public BuildMapVersionFlags VersionFlags
        {
            get;
        }

        public BuildMapEnvironment Environment
        {
            get;
        }

        public EnvironmentConfiguredEventArgs(bool isVersionEnabled, BuildMapVersionFlags versionFlags, BuildMapEnvironment environment)
        {
            IsVersionEnabled = isVersionEnabled;
            VersionFlags = versionFlags;
            Environment = environment;
        }
    }
}
