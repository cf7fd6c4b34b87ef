/*
 * Opens the bannermaker panel, unless the castle is below the minimum keep level stored in the
 * game constants. In that case it shows a localized locked dialog naming the required level
 * instead.
 */
using GameShared;
using UnityEngine;

namespace GameClient
{
    public class BannermakerButton : MonoBehaviour
    {
        private const string BannermakerMinKeepLevel = "BannermakerMinKeepLevel";

        [SerializeField]
        private PanelOptions panelOptions;

        public void Open()
        {
            // When this comes back null, the check below applies no level lock.
            var keepLevelLockData = StaticDataProvider.Get<GameConstantTable>().Get((long)DataID.GetOrCreate(BannermakerMinKeepLevel));
            var castleBuildingEntry = BuildingModel.Current.GetOrCreateBuildingEntryFromDataID(ReservedDataID.Castle);

            //if has some amount of level lock and keep level hasn't reached it
            //display message
            if (keepLevelLockData != null && castleBuildingEntry.Level < keepLevelLockData.Value)
            {
                // The required level is cast to int so it prints as a whole number.
                var meaasge = string.Format(LocalizationService.Current.Get("BANNERMAKER_LOCKED_BODY", true), (int) keepLevelLockData.Value);
                DialogUtils.InfoDialog(meaasge, null, null, null, LocalizationService.Current.Get("BANNERMAKER_LOCKED_HEADER", true));
                return;
            }

            PanelViewService.Current.PanelViewStack.PushPanelDeferred(panelOptions);
        }
    }
}
