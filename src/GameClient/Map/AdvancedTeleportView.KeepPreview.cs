using GameShared;
using GameShared.Map;
using Turbine.Threading.Deferrable;
using UnityEngine;

namespace GameClient.Map
{
  public partial class AdvancedTeleportView
  {
    /// <summary>
    /// Loads the prefab of the player's keep at its current castle level (the keep table names the
    /// prefab by level) and sets it up as the preview shown where the keep would land.
    /// </summary>
    private IPromise InstantiateKeepPreviewDeferred()
    {
      PlayerKeepInfo keepInfo = StaticDataProvider.Get<PlayerKeepTable>().GetKeepForLevel(BuildingModel.Current.CurrentCastleLevel);
      return AssetBundleUtils.FetchAssetDeferred<GameObject>(keepInfo.DID.Name)
        .Then((GameObject keepPrefab) => SetUpKeepPreview(keepPrefab));
    }
  }
}
