using GameClient;
using Turbine;
using Turbine.Logging;
using Turbine.Resources;
using Turbine.StaticResources;
using Turbine.Threading.Deferrable;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using GameShared;

public class StaticDataLoader
{
    static Turbine.Logging.ILogger Log => LogManager.GetLogger("StaticDataLoader");
    
    /// <summary>
    /// Applies environment logging first so that static data loading logs under the updated
    /// configuration.
    /// </summary>
    public static IPromise LoadAllStaticDataDeferred(bool automaticallyStartBackgroundLoading = false)
    {
        var staticDataProvider = ServiceProvider.Current.GetRequiredService<GameStaticDataProvider>();
        var resourceDatabase = ServiceProvider.Current.GetRequiredService<IResourceDatabase>();
        var staticResourceGroupEntries = resourceDatabase.GetEntries<StaticResourceDatabaseGroupEntry>();
        return LoadLogging()
            .Then(() =>
            {
                var typeToFilenames = new Dictionary<Type, string[]>();
                // Higher priority groups are registered first; a GroupType that appears again in a
                // lower priority group is skipped, so the higher priority files are kept.
                foreach (var groupEntry in staticResourceGroupEntries.OrderByDescending(groupEntry => groupEntry.Priority))
                {
                    if (groupEntry.GroupType == null)
                    {
                        Log.Debug("Static Data Loading: No type listed for {0}", groupEntry.ResourceId);
                        continue;
                    }

                    if (groupEntry.Files == null || groupEntry.Files.Length == 0)
                    {
                        Log.Info("Static Data Loading: No file entries found for type {0}", groupEntry.GroupType);
                        continue;
                    }
                    
                    if (!typeToFilenames.ContainsKey(groupEntry.GroupType))
                    {
                        typeToFilenames.Add(groupEntry.GroupType, groupEntry.Files);
                    }
                }

                staticDataProvider.BeginLoading(typeToFilenames, automaticallyStartBackgroundLoading);
            }).Catch((exc) =>
            {
                // Failure is logged and swallowed, so the returned promise still succeeds.
                Log.Error("Failed to initialize resolve paths for static data. {0}", exc);
            });
    }

    private static IPromise LoadLogging()
    {
        //Note: because we currently don't have a way to update logging without releasing a new game client. We have added
        //a way for the client to connect to the environment and check when the logging config resource's hash has changed.
        //If the hash has changed we copy the new logging config to the configuration folder and apply it.
        //This will not deal with cached file issues since the resource will be downloaded.
        //Be aware that some errors and logs may occur before the environment logging config is applied.
        var roninGame = ServiceProvider.Current.GetService<RoninGame>();

        // Without the game service there is no configuration path, so logging is left as is.
        if(roninGame == null)
        {
            return Promise.Success;
        }

        var resourceDatabase = ServiceProvider.Current.GetRequiredService<IResourceDatabase>();
        var resourceManager = ServiceProvider.Current.GetRequiredService<IResourceManager>();
        var clientBootstrapper = ServiceProvider.Current.GetService<Turbine.Client.ClientBootstrapper>();
        // "dev" and "mgp-in-a-box" share the dev config; every other environment but "prod" uses
        // the generic one.
        var envName = clientBootstrapper.Environment.Id;
        var logConfigResourceId = "logging";
        var envLogFilename = "NLog-Environment.config";

        if (envName.Equals("dev") || envName.Equals("mgp-in-a-box"))
        {
            logConfigResourceId = "logging_dev";
            envLogFilename = "NLog-Dev.config";
        }
        else if(envName.Equals("prod"))
        {
            logConfigResourceId = "logging_prod";
            envLogFilename = "NLog-Prod.config";
        }

        var logConfigResource = resourceDatabase.GetEntry<StaticResourceDatabaseGroupEntry>(logConfigResourceId);
        // A missing resource, file entry or file resource skips the update quietly and keeps the
        // current config.
        if(logConfigResource == null)
        {
            return Promise.FromSuccess();
        }

        var loggingFileResourceId = logConfigResource.Files?.FirstOrDefault();
        if(loggingFileResourceId == null)
        {
            return Promise.FromSuccess();
        }

        var loggingFileResource = resourceManager.GetResource<StaticResourceDatabaseEntry>(loggingFileResourceId);
        if (loggingFileResource == null)
        {
            return Promise.FromSuccess();
        }

        var environmentLogPath = Path.Combine(roninGame.ConfigurationPath, envLogFilename);
        // Version file sits beside the config, for example NLog-Prod.config.version, and holds the
        // resource version last copied.
        var environmentLogVersionFile = $"{environmentLogPath}.version";
        var resourceVersionString = loggingFileResource.Metadata.Version.ToString();

        // Copying happens only when the stored version differs or is absent, so an unchanged
        // config is not reapplied at each startup.
        if (!File.Exists(environmentLogVersionFile) || File.ReadAllText(environmentLogVersionFile) != resourceVersionString)
        {
            // This path resolves only after the copy and reload, so static data loading waits for
            // it.
            return loggingFileResource.GetResidentPathDeferred()
            .Then(residentPath => {
                try 
                {
                    //copy the new log file from the resource path to replace the previous one
                    Turbine.IO.FileUtils.Copy(residentPath, environmentLogPath, true, true);
                    // The version is written only after the copy succeeds, so a failed copy is
                    // retried at the next startup.
                    File.WriteAllText(environmentLogVersionFile, resourceVersionString);
                    Log.Info("Environment log configuration updated. Reconfiguring loggers.");
                    
                    //grabbing a new configuration, which will pick up the new environment log file that 
                    //we have updated and copied to the config path above.
                    NLog.LogManager.Configuration = NLog.LogManager.Configuration.Reload();

                    // Existing logger instances keep their old targets until reconfigured.
                    NLog.LogManager.ReconfigExistingLoggers();
                }
                catch(Exception exc)
                {
                    // Uses the Unity log because NLog may be the thing that failed; the error is
                    // not rethrown, so startup continues.
                    Debug.LogErrorFormat("Failed to load environment logging configuration for file {0}\n{1}", environmentLogPath, exc);
                }
            });
        }

        return Promise.FromSuccess();
    }
}
