/*
 * Looks up text assets in the static resource database. LoadTextFile resolves the entry to a
 * resident file path and reads its text. HasEntry only reports whether an entry exists.
 */
using Turbine;
using Turbine.Resources;
using Turbine.StaticResources;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

namespace GameClient
{
    public class ResourceUtils
    {

        public static IPromise<string> LoadTextFile(string assetName)
        {
            IResourceManager resourceManager = ServiceProvider.Current.GetRequiredService<IResourceManager>();
            IResourceInfo resourceInfo = resourceManager.GetResource<StaticResourceDatabaseEntry>((ResourceId)assetName);
            if (resourceInfo == null)
            {
                // An unknown name gives a rejected promise instead of a thrown exception.
                return Promise<string>.FromException(new System.ArgumentException(string.Format("Unable to get an entry for {0} from the resource database",assetName)));
            }
            // The whole file is read as text once the resident path is available.
            return resourceInfo.GetResidentPathDeferred().Then(File.ReadAllText);
        }

        public static bool HasEntry(string assetName)
        {   
            IResourceManager resourceManager = ServiceProvider.Current.GetRequiredService<IResourceManager>();
            IResourceInfo resourceInfo = resourceManager.GetResource<StaticResourceDatabaseEntry>((ResourceId)assetName);
            
            return resourceInfo != null;
        }
    }
}
