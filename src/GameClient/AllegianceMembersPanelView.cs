/*
 * Panel view that shows an allegiance hierarchy as a tree rooted at the selected allegiance's
 * leader. On enable, at most once per configured timeout, it fetches the allegiance and, on the
 * Unity scheduler, rebuilds the root list only when the leader differs from the one already shown.
 * The root node is added after the leader's seats have loaded and is then toggled.
 */
using System;
using Assets.Scripts.Services;
using GameClient.Allegiance;
using GameShared;
using Turbine;
using Turbine.Collections;
using Turbine.Threading.Deferrable;
using Turbine.Threading.Tasks;

namespace GameClient
{
    public class AllegianceMembersPanelView : PanelView
    {
        public NotifyList<AbstractHierarchyNode> RootElements
        {
            get
            {
                return rootElements;
            }
            set
            {
                SetProperty(ref rootElements, value, "RootElements");
            }
        }

        private NotifyList<AbstractHierarchyNode> rootElements;
        private AllegiancePlayer allegianceLeader;
        private const int refreshTimeoutSeconds = 15;
        private DateTime nextRefreshTime;
        private IUnityTaskScheduler unityScheduler;

        private void Awake()
        {
            // Resolved in Awake so it is ready before OnEnable runs its first fetch.
            unityScheduler = ServiceProvider.Current.GetRequiredService<IUnityTaskScheduler>();
        }

        private void OnEnable()
        {
            DateTime now = DateTime.Now;
            if (nextRefreshTime < now)
            {
                nextRefreshTime = now.AddSeconds((double)StaticDataProvider.Get<GameConstantTable>().Get((long)ReservedDataID.AllegianceTimeoutRefresh).Value);
                AllegianceModel.Current.GetAllegianceDeferred(AllegianceModel.Current.SelectedAllegiance.AllegianceLeader.PlayerID).Then(unityScheduler, delegate (AllegiancePlayer allegiancePlayer)
                {
                    // The first load, when no leader is cached, or a change of leader replaces the
                    // list; the same leader keeps the existing tree and its expanded state.
                    if (allegianceLeader == null || allegianceLeader.PlayerID != allegiancePlayer.AllegianceLeader.PlayerID)
                    {
                        RootElements = new NotifyList<AbstractHierarchyNode>();
                        allegianceLeader = allegiancePlayer.AllegianceLeader;
                        PopulateFirstElement(allegianceLeader);
                    }
                });
            }
        }

        private void PopulateFirstElement(AllegiancePlayer topAllegiancePlayer)
        {
            // The seats result itself is not used; the node is created only once they have loaded.
            topAllegiancePlayer.GetSeatsDeferred().Then(delegate (AllegianceSeats allegianceSeats)
            {
                AllegianceHierarchyNode allegianceHierarchyNode = new AllegianceHierarchyNode(topAllegiancePlayer, null);
                RootElements.Add(allegianceHierarchyNode);
                allegianceHierarchyNode.Toggle();
            });
        }
    }
}
