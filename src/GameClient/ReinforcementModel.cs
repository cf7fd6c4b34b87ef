/*
 * Keeps MyReinforcements, the list of reinforce marches whose destination is the local player's
 * home, in step with the march map object cache. Initialize subscribes to the cache's Updated
 * event, then adds the marches already cached. Each update removes marches that vanished or turned
 * away from home, refreshes the data of those still coming, and adds new arrivals.
 * GetMarchDataDeferred can also add a march fetched from the march service.
 * OnReinforcementsUpdated is invoked after list changes.
 */
using System;
using System.Collections.Generic;
using Turbine.Logging;
using Turbine.Collections;
using MarchServiceClient;
using Turbine.ComponentModel;
using Turbine;
using Turbine.Threading;
using Turbine.Threading.Deferrable;
using GameShared.Map;


namespace GameClient
{
    [Service]
    class ReinforcementModel : NotificationObject, IInitializeService
    {
        MarchMapObjectCache marchMapObjectCache;
        MarchServiceClient.IMarchService marchService;

        ILogger log;

        /// <summary>
        /// A plain delegate field rather than an event, so it is null-checked before each
        /// invocation.
        /// </summary>
        public Action OnReinforcementsUpdated;
        List<ReinforcementMarch> myReinforcements = new List<ReinforcementMarch>();
        public List<ReinforcementMarch> MyReinforcements
        {
            get { return myReinforcements; }
            set { this.SetProperty(ref this.myReinforcements, value); }
        }

       public ReinforcementModel(MarchMapObjectCache marchMapObjectCache, MarchServiceClient.IMarchService marchService, ILogManager logManager)
        {
            this.marchMapObjectCache = marchMapObjectCache;
            this.marchService = marchService;
            log = logManager.GetLogger<ReinforcementModel>();

        }

        /// <summary>
        /// Subscribing before the loop means marches that arrive later come through
        /// MarchCache_Updated, while marches already cached are handled here.
        /// </summary>
        public void Initialize()
        {
            marchMapObjectCache.Updated += MarchCache_Updated;

            foreach (var march in marchMapObjectCache.CachedMarches)
            {
                HandleMarchAdded(march.Value);
            }
        }

        /// <summary>
        /// Linear search by march id that returns the first match or null.
        /// </summary>
        ReinforcementMarch GetReinforcements( long marchId)
        {
            foreach (var reinforcement in MyReinforcements)
            {
                if (reinforcement.March.id == marchId)
                {
                    return reinforcement;
                }
            }

            return null;
        }

        void RemoveReinforcements(long marchId)
        {
            ReinforcementMarch toRemove = GetReinforcements(marchId);
            if (toRemove == null)
                return;

            // Listeners are notified only when an entry was actually removed.
            if (MyReinforcements.Remove(toRemove))
            {
                if (OnReinforcementsUpdated != null)
                    OnReinforcementsUpdated();
            }

        }

        void MarchCache_Updated(object sender, MapObjectsUpdatedEventArgs e)
        {
            // handle removed marches
            foreach (MarchMapObject march in e.Removed)
            {
                // Only reinforce marches bound for the local home can be in the list, so other
                // removals are ignored.
                if (march.MarchData.marchDef == MarchServiceClient.Constants.MARCH_REINFORCE 
                    && march.MarchData.destination == PlayerModel.Current.MapHome.location)
                {
                    RemoveReinforcements(march.MarchData.id);
                }
            }

            //handle updated marches
            foreach (MarchMapObject march in e.Updated)
            {
                // Updates are matched only against marches already in the list.
                foreach (var reinforcement in MyReinforcements)
                {
                    if (reinforcement.March.id == march.MarchData.id)
                    {
                        if (march.MarchData.destination != PlayerModel.Current.MapHome.location)
                        {
                            // This call removes from MyReinforcements while the loop is
                            // enumerating it, so the loop breaks right afterwards; continuing
                            // would make the List enumerator throw.
                            RemoveReinforcements(march.MarchData.id);

                            if (OnReinforcementsUpdated != null)
                                OnReinforcementsUpdated();

                            break;
                        }
                        else
                        {
                            // A march still headed home keeps its wrapper; only its march data is
                            // replaced, through the wrapper's notifying setter.
                            reinforcement.March = march.MarchData;
                        }
                        break;
                    }
                }
            }

            // handle added marches
            foreach (MarchMapObject march in e.Added)
            {
                HandleMarchAdded(march);
            }
        }


        /// <summary>
        /// Uses the same reinforce-and-home test as removal, and other marches are ignored without
        /// notifying listeners.
        /// </summary>
        void HandleMarchAdded(MarchMapObject added)
        {
            if (added.MarchData.marchDef == MarchServiceClient.Constants.MARCH_REINFORCE 
                && added.MarchData.destination == PlayerModel.Current.MapHome.location)
            {
                this.MyReinforcements.Add(new ReinforcementMarch(added));

                if (OnReinforcementsUpdated != null)
                    OnReinforcementsUpdated();
            }
        }

        /// <summary>
        /// Requests one march by id, adds a wrapper built from the response and notifies listeners.
        /// Failures are logged in Catch.
        /// </summary>
        public IPromise GetMarchDataDeferred(long marchID)
        {
            var request = new GetMarchRequest();
            request.marchId = marchID;

            return this.marchService.GetMarchDeferred(request)

                 .Then(response =>
                     {
                         this.MyReinforcements.Add(new ReinforcementMarch(response));

                         if (OnReinforcementsUpdated != null)
                             OnReinforcementsUpdated();
                     })

                .Catch(exc =>
                    {
                        this.log.Error("{0}", exc);
                    });
        }
    }
}
