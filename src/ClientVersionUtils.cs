using UnityEngine;
using System;
using System.Security.Cryptography;
using Turbine;
using Turbine.Client;


/// <summary>
/// This utility class contains release checks based on the client version, and utilities for the client to parse its own version.
/// </summary>
public static class ClientVersionUtils
{
	#region Public methods

	/// <summary>
	/// Returns whether the provided build number is less than the current build's changelist number.
	/// This can be used to stall unreleased features that did not end up making the release.
	/// </summary>
	/// <param name="providedVersion">The changelist to check against</param>
	/// <returns>\c true if the provided build number is less than the current build's changelist number</returns>
	public static bool VersionExceedsChangelistNumber(int providedVersion)
    {
        // The version comes from the bootstrapper options; a null or empty value throws instead of
        // guessing.
        var currentVersion = ServiceProvider.Current.GetRequiredService<ClientBootstrapper>().Options.Version;
        if (string.IsNullOrEmpty(currentVersion))
        {
            throw new InvalidOperationException("Attempted to check maximum build number but it is not loaded.");
        }

		// Placeholder versions count as exceeding every changelist, so gated features stay enabled
		// in local builds.
		if (IsBuildNumberSpecial(currentVersion))
		{
			return true;
		}

        var splitVersion = currentVersion.Split('.');
        foreach (var part in splitVersion)
        {
            // The first dot-separated part with 6 or more characters is taken as the changelist.
            // For example, "1.2.2000123.4" gives 2000123; a non-numeric part here makes int.Parse
            // throw.
            if (part.Length >= 6) // The changelist number is the 20000*** part which is at least 6 digits long
            {
                return providedVersion < int.Parse(part);
            }
        }

        // Returns false when no part is long enough, whereas ParseChangelistFromClientVersion
        // throws in that case.
        return false;
    }

	/// <summary>
	/// Obtained from parsing the build number.
	/// </summary>
	/// <param name="buildVersion">The version string of the current build</param>
	/// <returns>The changelist from whence the client build was created</returns>
	public static int ParseChangelistFromClientVersion(string buildVersion)
	{
		if (IsBuildNumberSpecial(buildVersion))
		{
			// Placeholder versions map to LOCAL_BUILD, which is 0.
			return LOCAL_BUILD;
		}

		var splitVersion = buildVersion.Split('.');
		foreach (var part in splitVersion)
		{
			if (part.Length >= 6) // The changelist number is the 20000*** part which is at least 6 digits long
			{
				return int.Parse(part);
			}
		}

		throw new Exception(string.Format("Error: could not parse a changelist number from client build version {0}", buildVersion));
	}

	/// <summary>
	/// Check whether the build number is a special indicator and not a production build number.
	/// </summary>
	/// <param name="buildNumber">The version number of the build</param>
	/// <returns>\c true if the build number is a placeholder in lieu of a production build number</returns>
	public static bool IsBuildNumberSpecial(string buildNumber)
	{
		// Only these two exact strings count as placeholders; the comparison is exact and
		// case-sensitive.
		if (buildNumber == "*" || buildNumber == "1.0.0.0")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// LOCAL_BUILD is the basic assumption of the build version: if we can't parse it as a changelist number, we assume it's a local build.
	/// </summary>
	public static readonly int LOCAL_BUILD = 0;
	
	#endregion // Public methods
}
